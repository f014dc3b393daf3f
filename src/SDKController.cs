/*
 * Keeps the launcher's signed-in session and talks to the account service. Registration, login,
 * real-name binding and the platform-account lookup each build a parameter dictionary from the
 * caller's data plus ServerController state. Each then stops if Command.GetErrorStr flags the
 * query, appends an MD5 sign of the query plus Define.secret_key, posts it, and copies fields from
 * the first element of the JSON reply into the public session fields. When _sdkID is the norvefen
 * id, phone codes, third-party URLs, forgot-password, agreement and quick registration go to
 * NorveFenSDK instead. Third-party results arrive as a URL that CheckThirdLoginParams loads into
 * the same fields, and Logout clears the identity part again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Management;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace VelleLio
{
    /// <summary>
    /// Used through the static Instance, and its public fields are the shared session state that
    /// other code reads and writes directly. The constructor captures ServerController.Instance, so
    /// every request here reads the game, channel and id values currently selected there.
    /// </summary>
    public class SDKController
    {
        // Session相关
        public string _sessionid;
        public string _uid;
        public string _uname;
        /// <summary>
        /// A non-empty token is what CheckToken treats as logged in. Register, login and
        /// third-party parsing set it, and Logout clears it.
        /// </summary>
        public string _token;
        /// <summary>
        /// Set from the submitted credentials after a successful register or login, or from the
        /// server reply in RequestPlaceAccount. Logout leaves both _account and _password
        /// unchanged.
        /// </summary>
        public string _account;
        public string _password;

        // 实名制开关
        public bool _realname;

        // 第三方登录
        public string _openid;

        // 版号
        public string _nowTime;
        public string _regTime;
        /// <summary>
        /// Holds the reply's is_adult value as a string. It is separate from the boolean _realname
        /// that CheckRealName reads, which this class only ever sets to false, in Logout.
        /// </summary>
        public string _realName;

        // 防沉迷
        public string _age;
        public string _bindPhone;
        /// <summary>
        /// Anti-addiction value copied from the register, login, third-party and bind-card replies.
        /// The bind-card call updates only this field.
        /// </summary>
        public string _fcm;

        private ServerController _serverInstance;
        /// <summary>
        /// A configured SDK_ID equal to the test id is mapped to the norvefen id, so a test build
        /// takes every NorveFenSDK branch below. Other ids pass through unchanged.
        /// </summary>
        private int _sdkID = Define.SDK_ID == (int)SDK_ID_ENUM.test ? (int)SDK_ID_ENUM.norvefen : Define.SDK_ID;

        // 启动器背景图
        public string bgUrl = "http://www.launcher-bg.example/torvilix/wd_bg.json";
        public string bgVersion = "v1";

        // 第三方登录
        public string _thirdUrl = "https://login.partner.example/client/thirdLogin/";

        // 全局模块
        private static SDKController instance = new SDKController();
		public static SDKController Instance
		{
			get{ return instance; }
		}

        // 3方登录方式
        enum THIRD_TYPE 
        {
            QQ = 0,
            WX = 1
        }

        /// <summary>
        /// After construction _sdkID is never the test id, because both the field initializer and
        /// the check here map it to norvefen.
        /// </summary>
        public SDKController()
        {
            _serverInstance = ServerController.Instance;

            if (_sdkID == (int)SDK_ID_ENUM.test)
            {
                _sdkID = (int)SDK_ID_ENUM.norvefen;
            }
        }

        /// <summary>
        /// Clears only the identity and token fields; _account, _password, _realName, _age,
        /// _bindPhone and _fcm keep their values. It also points ServerController back at the first
        /// game in the model list and resets its stored registration time to 0.
        /// </summary>
        public void Logout()
        {
            _sessionid = "";
            _uid = "";
            _uname = "";
            _token = "";
            _realname = false;
            _openid = "";

            _serverInstance.ResetSelectGame();
            _serverInstance.SaveRegTime(0);
        }

        public bool CheckToken()
        {
            // A null token and an empty token both count as not logged in.
            if (_token != null && _token.Length > 0)
            {
                return true;
            }

            return false;
        }

        public void GetPhoneCode(string phone)
        {
            // Does nothing unless the norvefen SDK is active; no code is requested for other SDK
            // ids.
            if (_sdkID == (int)SDK_ID_ENUM.norvefen)
            {
                NorveFenSDK.Instance.GetPhoneCode(phone);
            }
        }

        public string GetQQLoginUrl()
        {
            if (_sdkID == (int)SDK_ID_ENUM.norvefen)
            {
                return NorveFenSDK.Instance.GetQQLoginUrl();
            }

            // A null UUID becomes an empty string, so the pid parameter is still present, just
            // empty.
            string uuid = Utils.GetUUID();
            uuid = (uuid == null ? "" : uuid);
            // These three parameters form the signed query of the name_verify return URL that the
            // third-party page receives as prevUrl.
            string query = Utils.BuildQuery(new Dictionary<string, string>(){
                { "platform", _serverInstance._channelId },
                { "cpgameid", _serverInstance.GetOperid(_serverInstance._selectGame) },
                { "subject", Command.GetSDKSubject() }
            });

            string preUrl = string.Format("{0}name_verify?{1}", Command.GetSDKUrl(), query);
            // The sign is computed over the query string with Define.secret_key appended, not over
            // the base URL, and is then added as the last parameter.
            var sign = Utils.Md5(query + Define.secret_key, true);
            preUrl += "&sign=" + sign;
            // The whole return URL, including its own ? and & characters, is URL-encoded so that
            // it stays a single prevUrl value inside the outer query.
            preUrl = Utils.UrlEncode(preUrl);

            // Argument order matters: from carries place_id and pid carries the UUID. The result
            // is _thirdUrl followed by
            // qq?gid=wczbpc&channel=<agent_id>&extend=qq&from=<place_id>&pid=<uuid>&prevUrl=<encoded
            // return URL>.
            return string.Format("{0}qq?gid={1}&channel={2}&extend={3}&from={4}&pid={5}&prevUrl={6}",
                _thirdUrl, "wczbpc", _serverInstance.agent_id, "qq", _serverInstance.place_id, uuid, preUrl);
        }

        public bool CheckQQLoginParams(string url)
        {
            // QQ results are parsed exactly like every other third-party login.
            return CheckThirdLoginParams(url);
        }

        /// <summary>
        /// Builds the same signed return URL as GetQQLoginUrl. Only the path segment and the extend
        /// value differ, both being weixin.
        /// </summary>
        public string GetWXLoginUrl()
        {
            if (_sdkID == (int)SDK_ID_ENUM.norvefen)
            {
                return NorveFenSDK.Instance.GetWXLoginUrl();
            }

            string uuid = Utils.GetUUID();
            uuid = (uuid == null ? "" : uuid);
            string query = Utils.BuildQuery(new Dictionary<string, string>(){
                { "platform", _serverInstance._channelId },
                { "cpgameid", _serverInstance.GetOperid(_serverInstance._selectGame) },
                { "subject", Command.GetSDKSubject() }
            });

            string preUrl = string.Format("{0}name_verify?{1}", Command.GetSDKUrl(), query);
            var sign = Utils.Md5(query + Define.secret_key, true);
            preUrl += "&sign=" + sign;
            preUrl = Utils.UrlEncode(preUrl);

            return string.Format("{0}weixin?gid={1}&channel={2}&extend={3}&from={4}&pid={5}&prevUrl={6}",
                _thirdUrl, "wczbpc", _serverInstance.agent_id, "weixin", _serverInstance.place_id, uuid, preUrl);
        }

        public string GetForgetUrl()
        {
            // For other SDKs the URL is the pwd field of the selected game's model entry, or null
            // when no entry matches _selectGame.
            if (_sdkID == (int)SDK_ID_ENUM.norvefen)
            {
                return NorveFenSDK.Instance.GetForgetUrl();
            }
            return _serverInstance.GetFrogetUrl(_serverInstance._selectGame);
        }

        // 获取平台账号
        public bool GetPlaceAccount()
        {
            // True only when the login_verify call succeeds, which also overwrites _account and
            // _password.
            return RequestPlaceAccount();
        }

        public void ReportData(int type)
        {
            // 上报数据
            string mac = Utils.GetMacAddressByNetworkInformation(false);
            // The values are inserted as they are, with no URL encoding, and type is the caller's
            // numeric event code. For example, type 2 produces
            // type=2&platform=<channel>&mac=<mac>... in that fixed key order.
            string postData = string.Format("type={0}&platform={1}&mac={2}&serverid={3}&ip={4}&agentId={5}&placeId={6}",
                type.ToString(),
                _serverInstance._channelId,
                mac,
                _serverInstance._selectServerId,
                _serverInstance._selfIp,
                _serverInstance.agent_id,
                _serverInstance.place_id);

            // GetMacUrl returns null when no server list has been loaded, and this null is passed
            // to Utils.reportData as is.
            Utils.reportData(_serverInstance.GetMacUrl(), postData);
        }

        public void SDKReportData(string type)
        {
            // Only the norvefen SDK reports these string-typed events; for other SDK ids the call
            // does nothing.
            if (_sdkID == (int)SDK_ID_ENUM.norvefen)
            {
                NorveFenSDK.Instance.ReportData(type);
            }
        }

        // 是否实名制
        public bool CheckRealName()
        {
            if (_realname)
            {
                return true;
            }

            return false;
        }

        public void GoToRealName()
        {
        }

        public void GoAgreement()              // 协议
        {
            if (_sdkID == (int)SDK_ID_ENUM.norvefen)
            {
                // The norvefen agreement URL is a field of that SDK. Otherwise the selected game's
                // agreement entry is used, which is null when no entry matches.
                Utils.OpenUrl(NorveFenSDK.Instance.agreementUrl);
            }
            else
            {
                Utils.OpenUrl(_serverInstance.GetAgreementUrl(_serverInstance._selectGame));
            }
        }

        public void SetInstallNameToken(string nameToken)
        {
        }

        public bool RequestQuickRegist(Window window, Delegate del)              // 一键注册
        {
            // The && short-circuits, so NorveFenSDK.RequestQuickRegist is called only when that
            // SDK is active, and the result can be true only then. window and del are passed
            // through unchanged.
            return (_sdkID == (int)SDK_ID_ENUM.norvefen && NorveFenSDK.Instance.RequestQuickRegist(window, del));
        }

        public string GetGid()
        {
            // Null when _selectGame matches no model entry; the request builders below then leave
            // game_id out.
            return _serverInstance.GetGid(_serverInstance._selectGame);
        }

        public string GetBgUrl()
        {
            // A timestamp is appended as the v parameter, so successive calls produce different
            // URLs for the same background JSON.
            return (bgUrl + "?v=" + Utils.GetTimestamp());
        }

        public string GetBgVersion()
        {
            return bgVersion;
        }

        /// <summary>
        /// Returns true only when the reg call answers with status "0", after filling the session
        /// fields. Every failure path shows a message box and returns false, and no session field
        /// changes on failure.
        /// </summary>
        public bool RequestRegist(JObject data)                // 注册
        {
            // 数据获取
            string account = (string)data.GetValue("account");
            string password = (string)data.GetValue("password");
            string phoneNumber = (string)data.GetValue("phone");
            string realName = (string)data.GetValue("name");
            string id_card = (string)data.GetValue("idCard");
            string phoneCode = (string)data.GetValue("phoneCode");
            string serverId = (string)data.GetValue("serverId");

            // 传参
            var comData = new Dictionary<string, string>();
            comData.Add("platform", _serverInstance._channelId);
            comData.Add("cpgameid", _serverInstance.GetOperid(_serverInstance._selectGame));
            comData.Add("subject", Command.GetSDKSubject());
            comData.Add("uname", account);
            comData.Add("pwd", password);
            // Optional ids are added only when non-empty, so a missing value drops the key
            // entirely rather than sending an empty parameter.
            if (GetGid() != null && GetGid().Length > 0)
            {
                comData.Add("game_id", GetGid());
            }
            if (serverId != null && serverId.Length > 0)
            {
                comData.Add("server_id", serverId);
            }
            if (_serverInstance.agent_id != null && _serverInstance.agent_id.Length > 0)
            {
                comData.Add("agent_id", _serverInstance.agent_id);
            }
            if (_serverInstance.place_id != null && _serverInstance.place_id.Length > 0)
            {
                comData.Add("place_id", _serverInstance.place_id);
            }
            // Real-name fields are sent only when ServerController.RefreshRealName set
            // _needRealName. That requires the game's realName flag "1" and anti-addiction
            // switched on.
            if (_serverInstance._needRealName)
            {
                comData.Add("truename", realName);
                comData.Add("id_card", id_card);
            }
            // needPhone is true only for the norvefen SDK with real name required, so the phone
            // session id is then read from NorveFenSDK and not null.
            if (needPhone())
            {
                comData.Add("phone", phoneNumber);
                comData.Add("phpsessid", GetPhoneSessionId());
            }

            string uuid = Utils.GetUUID();
            if (uuid != null && uuid.Length > 0)
            {
                comData.Add("uuid", uuid);
            }

            string query = Utils.BuildQuery(comData);

            // 防止SQL注入的敏感词检测
            string errStr = Command.GetErrorStr(query);
            // The check runs on the full query before the sign is added. Any non-empty result
            // stops here, shows the returned text as a special-character message, and sends
            // nothing.
            if (errStr != null && errStr.Length > 0)
            {
                MessageBox.Show(errStr + "是特殊字符", "提示");
                return false;
            }

            // The sign covers the exact query string built above, so the query must not change
            // after this point except for appending the sign itself.
            var sign = Utils.Md5(query + Define.secret_key, true);
            query += "&sign=" + sign;

            // The body is the same form-style string, UTF-8 encoded.
            byte[] postData = System.Text.Encoding.UTF8.GetBytes(query);

            try
            {
                bool returnData;
                string returnMsg;

                // HttpPost reports transport success in returnData and puts the reply body or the
                // error text in returnMsg.
                Command.HttpPost(Command.GetSDKUrl() + "reg", postData, out returnData, out returnMsg);
                if (returnData)
                {
                    JArray httpJson = Utils.GetHttpJson(returnMsg);
                    // The reply is read as a JSON array whose first element carries status, msg
                    // and data. Status "0" means success; any other status shows msg.
                    if (httpJson[0]["status"].ToString() == "0")
                    {
                        // data is re-parsed from its string form, which works whether the server
                        // sends an object or a JSON string containing one.
                        JObject infoData = JObject.Parse(httpJson[0]["data"].ToString());

                        _account = account;
                        _password = password;
                        // Registration reads the name from uname, while login below reads
                        // username. nowtime, reg_time and bind_phone are not set by registration.
                        _token = infoData.Value<string>("token");
                        _uid = infoData.Value<string>("uid");
                        _uname = infoData.Value<string>("uname");
                        _openid = infoData.Value<string>("openid");
                        _realName = infoData.Value<string>("is_adult");
                        _age = infoData.Value<string>("age");
                        _fcm = infoData.Value<string>("fcm");
                        _sessionid = infoData.Value<string>("sessionid");

                        return true;
                    }
                    else
                    {
                        MessageBox.Show(string.Format("错误 {0}", httpJson[0]["msg"].ToString()), "提示");
                        return false;
                    }
                }
                else
                {
                    MessageBox.Show(returnMsg, "提示");
                    return false;
                }
            }
            catch (Exception webEx)
            {
                // Parse failures also end up here, for example a reply that is not an array or
                // lacks status, and show the exception text.
                MessageBox.Show(webEx.Message, "提示");
                return false;
            }
        }

        /// <summary>
        /// Same signing and reply handling as RequestRegist, but it posts to login and sends only
        /// credentials and ids. Real-name and phone fields are never sent.
        /// </summary>
        public bool RequestLogin(JObject data)                 // 登录
        {
            // 数据获取
            string account = (string)data.GetValue("account");
            string password = (string)data.GetValue("password");
            string server_id = (string)data.GetValue("serverId");

            // 传参
            var comData = new Dictionary<string, string>();
            comData.Add("platform", _serverInstance._channelId);
            comData.Add("cpgameid", _serverInstance.GetOperid(_serverInstance._selectGame));
            comData.Add("subject", Command.GetSDKSubject());
            comData.Add("uname", account);
            comData.Add("pwd", password);
            if (GetGid() != null && GetGid().Length > 0)
            {
                comData.Add("game_id", GetGid());
            }
            if (server_id != null && server_id.Length > 0)
            {
                comData.Add("server_id", server_id);
            }
            if (_serverInstance.agent_id != null && _serverInstance.agent_id.Length > 0)
            {
                comData.Add("agent_id", _serverInstance.agent_id);
            }
            if (_serverInstance.place_id != null && _serverInstance.place_id.Length > 0)
            {
                comData.Add("place_id", _serverInstance.place_id);
            }

            string uuid = Utils.GetUUID();
            if (uuid != null && uuid.Length > 0)
            {
                comData.Add("uuid", uuid);
            }

            string query = Utils.BuildQuery(comData);

            // 防止SQL注入的敏感词检测
            string errStr = Command.GetErrorStr(query);
            if (errStr != null && errStr.Length > 0)
            {
                MessageBox.Show(errStr + "是特殊字符", "提示");
                return false;
            }

            var sign = Utils.Md5(query + Define.secret_key, true);
            query += "&sign=" + sign;

            byte[] postData = System.Text.Encoding.UTF8.GetBytes(query);

            try
            {
                bool returnData;
                string returnMsg;

                Command.HttpPost(Command.GetSDKUrl() + "login", postData, out returnData, out returnMsg);
                if (returnData)
                {
                    JArray httpJson = Utils.GetHttpJson(returnMsg);
                    if (httpJson[0]["status"].ToString() == "0")
                    {
                        JObject infoData = JObject.Parse(httpJson[0]["data"].ToString());

                        _account = account;
                        _password = password;
                        _token = infoData.Value<string>("token");
                        _uid = infoData.Value<string>("uid");
                        _uname = infoData.Value<string>("username");
                        _openid = infoData.Value<string>("openid");
                        // nowtime and reg_time are filled only by this login path.
                        _nowTime = infoData.Value<string>("nowtime");
                        _regTime = infoData.Value<string>("reg_time");
                        _realName = infoData.Value<string>("is_adult");
                        _age = infoData.Value<string>("age");
                        _bindPhone = infoData.Value<string>("bind_phone");
                        _fcm = infoData.Value<string>("fcm");
                        _sessionid = infoData.Value<string>("sessionid");

                        return true;
                    }
                    else
                    {
                        MessageBox.Show(string.Format("错误 {0}", httpJson[0]["msg"].ToString()), "提示");
                        return false;
                    }
                }
                else
                {
                    MessageBox.Show(returnMsg, "提示");
                    return false;
                }
            }
            catch (Exception webEx)
            {
                MessageBox.Show(webEx.Message, "提示");
                return false;
            }
        }

        // 绑定实名制
        public bool RequestBindCard(JObject data)
        {
            // 数据获取
            string userid = (string)data.GetValue("userid");
            string truename = (string)data.GetValue("truename");
            string id_card = (string)data.GetValue("id_card");
            string sessionid = (string)data.GetValue("sessionid");

            // 传参
            var comData = new Dictionary<string, string>();
            // All four user values come from the caller's JObject. Unlike register and login,
            // agent_id, place_id, server_id and uuid are not sent.
            comData.Add("platform", _serverInstance._channelId);
            comData.Add("cpgameid", _serverInstance.GetOperid(_serverInstance._selectGame));
            comData.Add("subject", Command.GetSDKSubject());
            comData.Add("userid", userid);
            comData.Add("truename", truename);
            comData.Add("id_card", id_card);
            comData.Add("sessionid", sessionid);
            if (GetGid() != null && GetGid().Length > 0)
            {
                comData.Add("game_id", GetGid());
            }

            string query = Utils.BuildQuery(comData);

            // 防止SQL注入的敏感词检测
            string errStr = Command.GetErrorStr(query);
            if (errStr != null && errStr.Length > 0)
            {
                MessageBox.Show(errStr + "是特殊字符", "提示");
                return false;
            }

            var sign = Utils.Md5(query + Define.secret_key, true);
            query += "&sign=" + sign;

            byte[] postData = System.Text.Encoding.UTF8.GetBytes(query);

            try
            {
                bool returnData;
                string returnMsg;

                Command.HttpPost(Command.GetSDKUrl() + "bind_name", postData, out returnData, out returnMsg);
                if (returnData)
                {
                    JArray httpJson = Utils.GetHttpJson(returnMsg);
                    if (httpJson[0]["status"].ToString() == "0")
                    {
                        JObject infoData = JObject.Parse(httpJson[0]["data"].ToString());

                        // Only _fcm changes on success; the real-name state fields stay as they
                        // were.
                        _fcm = infoData.Value<string>("fcm");
 
                        return true;
                    }
                    else
                    {
                        MessageBox.Show(string.Format("错误 {0}", httpJson[0]["msg"].ToString()), "提示");
                        return false;
                    }
                }
                else
                {
                    MessageBox.Show(returnMsg, "提示");
                    return false;
                }
            }
            catch (Exception webEx)
            {
                MessageBox.Show(webEx.Message, "提示");
                return false;
            }
        }

        public bool needPhone()     // 显示电话号码
        {
            // Both conditions must hold: norvefen is active and the selected game requires real
            // name.
            return (_sdkID == (int)SDK_ID_ENUM.norvefen && _serverInstance._needRealName);
        }

        public string GetPhoneSessionId()
        {
            // Null for other SDKs. RequestRegist reads it only when needPhone is true, which
            // already implies norvefen.
            if (_sdkID == (int)SDK_ID_ENUM.norvefen)
            {
                return NorveFenSDK.Instance._phoneSessionid;
            }
            return null;
        }

        // 验证第三方返回参数
        public bool CheckThirdLoginParams(string url)
        {
            // Accepts two reply shapes: parameters directly in the URL when it contains code=, or
            // a json_data parameter holding a JSON object. Success in both needs code equal to
            // "200". Anything else, including a missing code, returns false, and exceptions show a
            // message box.
            try
            {
                if (url == null || url.Length < 1)
                {
                    return false;
                }

                // IndexOf > 0, so a string that starts with code= is not taken as this shape.
                // Example: "...?code=200&id=7&token=abc" is parsed by Utils.ParseParam into a
                // JObject, and 7 becomes _uid.
                if (url.IndexOf("code=") > 0)
                {
                    JObject dicList = Utils.ParseParam(url);

                    if (url.IndexOf("&code=") < 0)
                    {
                        url = url.Replace("code=", "&code=");
                    }

                    if (dicList == null || dicList.Count < 1)
                    {
                        return false;
                    }

                    string code = (string)dicList.GetValue("code");

                    if (code != null && code == "200")
                    {
                        _uid = dicList.Value<string>("id");
                        _openid = dicList.Value<string>("openid");
                        _uname = dicList.Value<string>("username");
                        _token = dicList.Value<string>("token");
                        _realName = dicList.Value<string>("is_adult");
                        _age = dicList.Value<string>("age");
                        _bindPhone = dicList.Value<string>("bind_phone");
                        _sessionid = dicList.Value<string>("sessionid");
                        _fcm = dicList.Value<string>("fcm");

                        return true;
                    }
                }
                else if (url.IndexOf("json_data") > 0)
                {
                    // This branch is reached only when code= is absent from the URL.
                    string jsonData = (string)Utils.ParseParam(url).GetValue("json_data");
                    if (jsonData == null || jsonData.Length < 1)
                    {
                        return false;
                    }

                    JObject userData = JObject.Parse(jsonData);
                    if (userData == null || userData.Count < 1)
                    {
                        return false;
                    }

                    string code = userData.Value<string>("code");
                    if (code != null && code == "200")
                    {
                        _uid = userData.Value<string>("id");
                        _openid = userData.Value<string>("openid");
                        _uname = userData.Value<string>("username");
                        // No token is read from this shape; a fixed literal is stored instead, so
                        // CheckToken returns true afterwards.
                        _token = "666666";
                        _realName = userData.Value<string>("is_adult");
                        _age = userData.Value<string>("age");
                        _bindPhone = userData.Value<string>("bind_phone");
                        _sessionid = userData.Value<string>("sessionid");
                        _fcm = userData.Value<string>("fcm");

                        return true;
                    }
                }

                return false;
            }
            catch (Exception webEx)
            {
                MessageBox.Show(webEx.Message, "提示");
                return false;
            }
        }

        // 获取平台账号信息
        public bool RequestPlaceAccount()
        {
            // 传参
            var comData = new Dictionary<string, string>();
            // Builds the same signed request without user credentials. Here place_id is sent under
            // the key site_id, unlike in register and login.
            comData.Add("platform", _serverInstance._channelId);
            comData.Add("cpgameid", _serverInstance.GetOperid(_serverInstance._selectGame));
            comData.Add("subject", Command.GetSDKSubject());
            if (_serverInstance.agent_id != null && _serverInstance.agent_id.Length > 0)
            {
                comData.Add("agent_id", _serverInstance.agent_id);
            }
            if (_serverInstance.place_id != null && _serverInstance.place_id.Length > 0)
            {
                comData.Add("site_id", _serverInstance.place_id);
            }
            if (GetGid() != null && GetGid().Length > 0)
            {
                comData.Add("game_id", GetGid());
            }

            string query = Utils.BuildQuery(comData);

            // 防止SQL注入的敏感词检测
            string errStr = Command.GetErrorStr(query);
            // Every failure in this method returns false silently, with no message box, unlike the
            // other requests.
            if (errStr != null && errStr.Length > 0)
            {
                return false;
            }

            var sign = Utils.Md5(query + Define.secret_key, true);
            query += "&sign=" + sign;

            byte[] postData = System.Text.Encoding.UTF8.GetBytes(query);

            try
            {
                bool returnData;
                string returnMsg;

                Command.HttpPost(Command.GetSDKUrl() + "login_verify", postData, out returnData, out returnMsg);
                if (returnData)
                {
                    JArray httpJson = Utils.GetHttpJson(returnMsg);
                    if (httpJson[0]["status"].ToString() == "0")
                    {
                        JObject infoData = JObject.Parse(httpJson[0]["data"].ToString());

                        // Account and password come from the server's reply and replace any
                        // credentials kept from an earlier login.
                        _account = infoData.Value<string>("username");
                        _password = infoData.Value<string>("password");

                        return true;
                    }
                    else
                    {
                        return false;
                    }
                }
                else
                {
                    return false;
                }
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
