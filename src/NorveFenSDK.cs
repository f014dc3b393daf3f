/*
 * Game account client covering registration, login, phone-code checks, QQ and wx login addresses,
 * server-issued accounts and usage reports, each sent as a form query over HTTP POST. Most
 * requests follow one path: fill a parameter dictionary, sign the built query with MD5 over query
 * plus secret key, POST it through Command.HttpPost, then read code, msg and data from the first
 * element of the JSON array reply. Successful logins and registrations write account, password,
 * token, uid and uname into the shared SDKController, while agent, place and server values come
 * from ServerController. Registration and login must call CheckToken first, because it fills the
 * token and user name their requests send.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows;

namespace VelleLio
{
    class NorveFenSDK
    {
        /// <summary>
        /// Token stored by CheckToken for the current flow. RequestRegist and RequestLogin send it,
        /// so CheckToken must run first in the same call.
        /// </summary>
        private string _token { get; set; }
        /// <summary>
        /// User name as returned by CheckToken. The login and register requests send this as uname
        /// instead of the typed account.
        /// </summary>
        private string _userName { get; set; }
        /// <summary>
        /// Session id stored by a successful GetPhoneCode. In real-name mode RequestRegist refuses
        /// to go on while it is null or empty, and passes it both to the code check and to the
        /// register request.
        /// </summary>
        public string _phoneSessionid { get; set; }

        /// <summary>
        /// Created once when the class is initialised. The constructor then reads the
        /// ServerController and SDKController singletons at that moment.
        /// </summary>
        private static NorveFenSDK instance = new NorveFenSDK();
        public static NorveFenSDK Instance
        {
            get { return instance; }
        }

        /// <summary>
        /// Shared endpoint for the token, register, login, phone-code and quick-register requests,
        /// which are told apart by their do parameter.
        /// </summary>
        private string tokenUrl = "https://www.portal.example/api/web/passport.php";
        /// <summary>
        /// Appended to the built query before hashing to make the sign parameter of the signed
        /// requests. ReportData builds its own key instead.
        /// </summary>
        private string secret_key = "YOUR_SECRET_KEY";
        public string game_id = "YOUR_GAME_ID";
        private string qqUrl = "https://www.portal.example/api/qqlogin/cp_index.php";
        private string wxUrl = "https://www.portal.example/api/wxlogin/cp_index.php";
        private string forgetUrl = "http://www.portal.example/help.php?act=getpwd";
        private string place_accountUrl = "https://www.portal.example/api/web/ad_reg_info.php";
        private string reportUrl = "http://msdk.portal.example/web/installLog.php";
        public string agreementUrl = "https://www.portal.example/news/pages/?id=24226";

        private SDKController _SDKController;
        private ServerController _serverInstance;

        public NorveFenSDK()
        {
            _serverInstance = ServerController.Instance;
            _SDKController = SDKController.Instance;
        }
        public string GetForgetUrl()
        {
            return forgetUrl;
        }
        /// <summary>
        /// Registers an account from the dialog fields in data. When ServerController requires real
        /// names, the order is: phone session present, phone code confirmed by CheckPhoneCode, then
        /// CheckToken, and any failure stops before the register request. On code 200 it stores the
        /// typed account and password plus the returned token, uid and uname in SDKController.
        /// Failures show a message and return false.
        /// </summary>
        public bool RequestRegist(JObject data)
        {
            if (_serverInstance._needRealName)
            {
                if (_phoneSessionid == null || _phoneSessionid.Length < 1)
                {
                    MessageBox.Show("请输入手机号发送验证码", "提示");
                    return false;
                }
            }
            // GetValue yields null for a missing key. A null or empty serverId only leaves
            // server_id out.
            string account = (string)data.GetValue("account");
            string password = (string)data.GetValue("password");
            string phone = (string)data.GetValue("phone");
            string name = (string)data.GetValue("name");
            string idCard = (string)data.GetValue("idCard");
            string phoneCode = (string)data.GetValue("phoneCode");
            string serverId = (string)data.GetValue("serverId");

            // A rejected code returns false here without a second message, since CheckPhoneCode
            // has already shown one.
            if (_serverInstance._needRealName && !CheckPhoneCode(phoneCode, _phoneSessionid))
            {
                return false;
            }

            // An empty string means success, and CheckToken has just refreshed _token and
            // _userName, which the dictionary below reads.
            string error = CheckToken(account);
            if (error.Length > 0)
            {
                MessageBox.Show(error, "提示");
                return false;
            }
            Dictionary<string, string> paramsDic = new Dictionary<string, string>();
            paramsDic.Add("do", "reg");
            paramsDic.Add("uname", _userName);
            paramsDic.Add("pwd", password);
            paramsDic.Add("game_id", game_id);
            paramsDic.Add("token", _token);
            // Optional values are added only when non-empty, so empty keys never reach the signed
            // query.
            if (serverId != null && serverId.Length > 0)
            {
                paramsDic.Add("server_id", serverId);
            }
            if (_serverInstance.agent_id != null && _serverInstance.agent_id.Length > 0)
            {
                paramsDic.Add("agent_id", _serverInstance.agent_id);
            }
            if (_serverInstance.place_id != null && _serverInstance.place_id.Length > 0)
            {
                paramsDic.Add("place_id", _serverInstance.place_id);
            }
            // Real-name fields are sent only in that mode. phpsessid repeats the session that was
            // used for the phone-code check.
            if (_serverInstance._needRealName)
            {
                paramsDic.Add("phone", phone);
                paramsDic.Add("phpsessid", _phoneSessionid);
                paramsDic.Add("truename", name);
                paramsDic.Add("id_card", idCard);
            }
            // The sign is MD5 of the finished query with secret_key appended, then added as the
            // last parameter. Anything added to paramsDic after this point would not be covered by
            // it.
            string query = Utils.BuildQuery(paramsDic);
            string sign = Utils.Md5(query + secret_key, true);
            query = query + "&sign=" + sign;
            byte[] postData = Encoding.UTF8.GetBytes(query);
            try
            {
                bool success;
                string resText;
                Command.HttpPost(tokenUrl, postData, out success, out resText);
                if (success)
                {
                    // The reply is read as an array whose first element carries code, msg and
                    // data. An empty array or a missing code or msg field throws and is reported
                    // by the catch below.
                    JArray jarr = Utils.GetHttpJson(resText);
                    if (jarr[0]["code"].ToString() == "200")
                    {
                        // data is parsed again from its text. This works whether it arrives as a
                        // nested object or as a JSON-encoded string.
                        JObject obj = JObject.Parse(jarr[0]["data"].ToString());
                        _SDKController._account = account;
                        _SDKController._password = password;
                        _SDKController._token = obj["token"].ToString();
                        _SDKController._uid = obj["uid"].ToString();
                        _SDKController._uname = obj["uname"].ToString();

                        return true;
                    }
                    else
                    {
                        MessageBox.Show(string.Format("错误 {0}", jarr[0]["msg"].ToString()), "提示");
                        return false;
                    }
                }
                else
                {
                    // On a transport failure, resText holds the text to display, and control falls
                    // through to return false.
                    MessageBox.Show(resText, "提示");
                }
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message, "提示");
            }
            return false;
        }

        /// <summary>
        /// Asks for a login token for userName, signed with the current timestamp. On success it
        /// stores the token and the server's uname and returns an empty string. Otherwise it
        /// returns the server msg, transport text or exception message for the caller to show, and
        /// leaves the earlier _token and _userName as they were.
        /// </summary>
        public string CheckToken(string userName)
        {
            string timestamp = Utils.GetTimestamp();
            Dictionary<string, string> paramsDic = new Dictionary<string, string>();
            paramsDic.Add("do", "get_user_token");
            paramsDic.Add("uname", userName);
            paramsDic.Add("time", timestamp);
            string query = Utils.BuildQuery(paramsDic);
            string sign = Utils.Md5(query + secret_key, true);
            query = query + "&sign=" + sign;
            byte[] data = Encoding.UTF8.GetBytes(query);
            try
            {
                bool success;
                string resText;
                Command.HttpPost(tokenUrl, data, out success, out resText);
                if (success)
                {
                    JArray jarr = Utils.GetHttpJson(resText);
                    if (jarr[0]["code"].ToString() == "200")
                    {
                        JObject obj = JObject.Parse(jarr[0]["data"].ToString());
                        _token = obj["token"].ToString();
                        _userName = obj["uname"].ToString();
                        return "";
                    }
                    else
                    {
                        return string.Format("错误：{0}", jarr[0]["msg"].ToString());
                    }
                }
                else
                {
                    return resText;
                }
            }
            catch (Exception e)
            {
                return e.Message;
            }
        }

        /// <summary>
        /// Asks the server to send a registration code to phone. On code 200 it shows the server's
        /// message and stores the returned sessionid, which is read from the first reply element
        /// itself rather than from data. RequestRegist needs that value later.
        /// </summary>
        public bool GetPhoneCode(string phone)
        {
            Dictionary<string, string> paramsDic = new Dictionary<string, string>();
            paramsDic.Add("do", "get_reg_phone_code");
            paramsDic.Add("phone", phone);
            string query = Utils.BuildQuery(paramsDic);
            string sign = Utils.Md5(query + secret_key, true);
            query = query + "&sign=" + sign;
            byte[] data = Encoding.UTF8.GetBytes(query);
            try
            {
                bool success;
                string resText;
                Command.HttpPost(tokenUrl, data, out success, out resText);
                if (success)
                {
                    JArray jarr = Utils.GetHttpJson(resText);
                    if (jarr[0]["code"].ToString() == "200")
                    {
                        MessageBox.Show(string.Format(jarr[0]["msg"].ToString()), "提示");
                        _phoneSessionid = string.Format(jarr[0]["sessionid"].ToString());
                        return true;
                    }
                    else
                    {
                        MessageBox.Show(string.Format("错误：{0}", jarr[0]["msg"].ToString()), "提示");
                        return false;
                    }
                }
                else
                {
                    MessageBox.Show(resText, "提示");
                }
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message, "提示");
            }
            return false;
        }

        /// <summary>
        /// Checks phoneCode against the session from GetPhoneCode. It returns true only for code
        /// 200; any other outcome shows a message and returns false.
        /// </summary>
        public bool CheckPhoneCode(string phoneCode, string sessionid)
        {
            Dictionary<string, string> paramsDic = new Dictionary<string, string>();
            paramsDic.Add("do", "check_reg_phone_code");
            paramsDic.Add("code", phoneCode);
            paramsDic.Add("phpsessid", sessionid);
            string query = Utils.BuildQuery(paramsDic);
            string sign = Utils.Md5(query + secret_key, true);
            query = query + "&sign=" + sign;
            byte[] data = Encoding.UTF8.GetBytes(query);
            try
            {
                bool success;
                string resText;
                Command.HttpPost(tokenUrl, data, out success, out resText);
                if (success)
                {
                    JArray jarr = Utils.GetHttpJson(resText);
                    if (jarr[0]["code"].ToString() == "200")
                    {
                        return true;
                    }
                    else
                    {
                        MessageBox.Show(string.Format("错误：{0}", jarr[0]["msg"].ToString()), "提示");
                        return false;
                    }
                }
                else
                {
                    MessageBox.Show(resText, "提示");
                }
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message, "提示");
            }
            return false;
        }

        /// <summary>
        /// Builds the QQ login page address from game and ServerController values, placed into the
        /// query unescaped, with null values coming out empty through string.Format. The place
        /// value is sent under the key placeid here, not place_id.
        /// </summary>
        public string GetQQLoginUrl()
        {
            return string.Format("{0}?game_id={1}&agent_id={2}&placeid={3}&server_id={4}", qqUrl, game_id, _serverInstance.agent_id, _serverInstance.place_id, _serverInstance._selectServerId);
        }

        /**
         * 解析URL参数
         */
        public bool CheckQQLoginParams(string url)
        {
            // Splits the whole string on '&', so the first piece still holds anything before it.
            // For "cb?x=1&code=200&uid=7&uname=bob&token=ab==" the pieces give code 200, uid 7,
            // uname bob and token ab==. Values are not URL-decoded, a later duplicate key
            // overwrites an earlier one, and keys not found stay empty.
            try
            {
                if (url == null || url.Length < 1)
                {
                    return false;
                }
                string[] keys = url.Split('&');
                string code = "";
                string sessionid = "";
                string uid = "";
                string uname = "";
                string token = "";
                foreach (string key in keys)
                {
                    if (key.IndexOf("=") >= 0)
                    {
                        // Limiting the split to two parts keeps any '=' inside a value, such as
                        // trailing padding in a token.
                        string[] kvs = key.Split(new char[] { '=' }, 2);
                        if (kvs[0] == "code")
                        {
                            code = kvs[1];
                        }
                        else if (kvs[0] == "sessionid")
                        {
                            sessionid = kvs[1];
                        }
                        else if (kvs[0] == "uid")
                        {
                            uid = kvs[1];
                        }
                        else if (kvs[0] == "uname")
                        {
                            uname = kvs[1];
                        }
                        else if (kvs[0] == "token")
                        {
                            token = kvs[1];
                        }
                    }
                }
                // Only a code of exactly 200 stores session, uid, uname and token in
                // SDKController. Otherwise nothing is stored and false returns without a message.
                if (code == "200")
                {
                    _SDKController._sessionid = sessionid;
                    _SDKController._uid = uid;
                    _SDKController._uname = uname;
                    _SDKController._token = token;
                    return true;
                }
                else
                {
                    return false;
                }
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message, "提示");
            }
            return false;
        }

        /// <summary>
        /// Same layout as GetQQLoginUrl, but aimed at wxUrl.
        /// </summary>
        public string GetWXLoginUrl()
        {
            return string.Format("{0}?game_id={1}&agent_id={2}&placeid={3}&server_id={4}", wxUrl, game_id, _serverInstance.agent_id, _serverInstance.place_id, _serverInstance._selectServerId);
        }

        /// <summary>
        /// Fetches a server-generated account for the current game, signed with time and game_id
        /// and posted to place_accountUrl. On code 200 the uname becomes the SDKController account,
        /// and pwd, Base64-decoded with the system default encoding, becomes its password. Every
        /// failure, including exceptions, returns false with no message.
        /// </summary>
        public bool RequestPlaceAccount()
        {
            Dictionary<string, string> paramsDic = new Dictionary<string, string>();
            string timestamp = Utils.GetTimestamp();
            paramsDic.Add("time", timestamp);
            paramsDic.Add("game_id", game_id);
            string query = Utils.BuildQuery(paramsDic);
            string sign = Utils.Md5(query + secret_key, true);
            query = query + "&sign=" + sign;
            byte[] postData = Encoding.UTF8.GetBytes(query);

            try
            {
                bool success;
                string resText;
                Command.HttpPost(place_accountUrl, postData, out success, out resText);
                if (success)
                {
                    JArray jarr = Utils.GetHttpJson(resText);
                    if (jarr[0]["code"].ToString() == "200")
                    {
                        JObject obj = JObject.Parse(jarr[0]["data"].ToString());
                        _SDKController._account = obj["uname"].ToString();
                        byte[] outstring = Convert.FromBase64String(obj["pwd"].ToString());
                        _SDKController._password = Encoding.Default.GetString(outstring);
                        return true;
                    }
                }
            }
            catch
            {
            }
            return false;
        }

        /// <summary>
        /// Logs in with account, password and optional serverId from data, using the same steps as
        /// RequestRegist without the real-name checks. It runs CheckToken, sends the signed login
        /// request, then on code 200 stores the typed credentials and the returned token, uid and
        /// uname in SDKController.
        /// </summary>
        public bool RequestLogin(JObject data)
        {
            string account = (string)data.GetValue("account");
            string password = (string)data.GetValue("password");
            string serverId = (string)data.GetValue("serverId");

            string error = CheckToken(account);
            if (error.Length > 0)
            {
                MessageBox.Show(error, "提示");
                return false;
            }
            Dictionary<string, string> paramsDic = new Dictionary<string, string>();
            paramsDic.Add("do", "login");
            paramsDic.Add("uname", _userName);
            paramsDic.Add("pwd", password);
            paramsDic.Add("game_id", game_id);
            paramsDic.Add("token", _token);
            if (serverId != null && serverId.Length > 0)
            {
                paramsDic.Add("server_id", serverId);
            }
            if (_serverInstance.agent_id != null && _serverInstance.agent_id.Length > 0)
            {
                paramsDic.Add("agent_id", _serverInstance.agent_id);
            }
            if (_serverInstance.place_id != null && _serverInstance.place_id.Length > 0)
            {
                paramsDic.Add("place_id", _serverInstance.place_id);
            }
            string query = Utils.BuildQuery(paramsDic);
            string sign = Utils.Md5(query + secret_key, true);
            query = query + "&sign=" + sign;
            byte[] postData = Encoding.UTF8.GetBytes(query);
            try
            {
                bool success;
                string resText;
                Command.HttpPost(tokenUrl, postData, out success, out resText);
                if (success)
                {
                    JArray jarr = Utils.GetHttpJson(resText);
                    if (jarr[0]["code"].ToString() == "200")
                    {
                        JObject obj = JObject.Parse(jarr[0]["data"].ToString());
                        _SDKController._account = account;
                        _SDKController._password = password;
                        _SDKController._token = obj["token"].ToString();
                        _SDKController._uid = obj["uid"].ToString();
                        _SDKController._uname = obj["uname"].ToString();

                        return true;
                    }
                    else
                    {
                        MessageBox.Show(string.Format("错误 {0}", jarr[0]["msg"].ToString()), "提示");
                        return false;
                    }
                }
                else
                {
                    MessageBox.Show(resText, "提示");
                }
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message, "提示");
            }
            return false;
        }

        /// <summary>
        /// Posts a usage record of the given type with device, screen and network details. The
        /// response is ignored and exceptions are swallowed, so callers never learn whether it
        /// arrived.
        /// </summary>
        public void ReportData(string type)
        {
            string timestamp = Utils.GetTimestamp();
            string mac = Utils.GetMacAddressByNetworkInformation(true);
            int screenWidth = System.Windows.Forms.Screen.PrimaryScreen.Bounds.Width;
            int screenHeight = System.Windows.Forms.Screen.PrimaryScreen.Bounds.Height;
            string selfIp = _serverInstance._selfIp;
            string windows = Utils.GetWindowsVersion();
            string browser = Utils.GetMajorVersion();
            // "100" is used when ServerController has no agent or place value, and the place value
            // is sent under site_id.
            string agent_id = "100";
            string place_id = "100";
            if (_serverInstance.agent_id != null && _serverInstance.agent_id.Length > 0)
            {
                agent_id = _serverInstance.agent_id;
            }
            if (_serverInstance.place_id != null && _serverInstance.place_id.Length > 0)
            {
                place_id = _serverInstance.place_id;
            }
            // Unlike the other requests, the sign here is MD5 of the timestamp plus a key built
            // around game_id, not of the query. It is sent as an ordinary parameter, so the other
            // fields are not covered by it.
            string key = "YOUR_REPORT_KEY_PREFIX#" + game_id + "#YOUR_REPORT_KEY_SUFFIX";
            string signKey = timestamp + key;
            string sign = Utils.Md5(signKey, false);
            Dictionary<string, string> paramsDic = new Dictionary<string, string>();
            paramsDic.Add("game_id", game_id);
            paramsDic.Add("time", timestamp);
            paramsDic.Add("sign", sign);
            paramsDic.Add("agent_id", agent_id);
            paramsDic.Add("site_id", place_id);
            paramsDic.Add("data_type", type);
            paramsDic.Add("is_first", "1");
            paramsDic.Add("ip", selfIp);
            paramsDic.Add("log_time", timestamp);
            // uid and user name are whatever SDKController holds at call time. A report sent
            // before any login therefore carries those earlier values.
            paramsDic.Add("uid", _SDKController._uid);
            paramsDic.Add("user_name", _SDKController._uname);
            paramsDic.Add("uuid", mac);
            paramsDic.Add("system_version", windows);
            paramsDic.Add("browser_version", browser);
            paramsDic.Add("resolution", string.Format("{0}x{1}", screenWidth, screenHeight));
            string query = Utils.BuildQuery(paramsDic);
            byte[] postData = Encoding.UTF8.GetBytes(query);
            try
            {
                bool success;
                string resText;
                Command.HttpPost(reportUrl, postData, out success, out resText);
            }
            catch
            {

            }
        }

        /// <summary>
        /// Requests a fresh account name and password for quick registration. On code 200 it passes
        /// them as two arguments to del, run on the window's dispatcher, so del must accept
        /// (account, password). Nothing is stored in SDKController here. Errors show a message and
        /// return false.
        /// </summary>
        public bool RequestQuickRegist(Window window, Delegate del)
        {
            Dictionary<string, string> paramsDic = new Dictionary<string, string>();
            paramsDic.Add("do", "checkAccount");
            string query = Utils.BuildQuery(paramsDic);
            string sign = Utils.Md5(query + secret_key, true);
            query = query + "&sign=" + sign;
            byte[] data = Encoding.UTF8.GetBytes(query);
            try
            {
                bool success;
                string resText;
                Command.HttpPost(tokenUrl, data, out success, out resText);
                if (success)
                {
                    JArray jarr = Utils.GetHttpJson(resText);
                    if (jarr[0]["code"].ToString() == "200")
                    {
                        JObject obj = JObject.Parse(jarr[0]["data"].ToString());
                        string account = obj["uname"].ToString();
                        string password = obj["pwd"].ToString();
                        // Dispatcher.Invoke waits until del has run on the window's thread, so
                        // true is returned only after the callback finishes. An argument mismatch
                        // throws and is reported by the catch.
                        window.Dispatcher.Invoke(del, account, password);
                        return true;
                    }
                    else
                    {
                        MessageBox.Show(string.Format("错误 {0}", jarr[0]["msg"].ToString()), "提示");
                        return false;
                    }
                }
                else
                {
                    MessageBox.Show(resText, "提示");
                }
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message, "提示");
            }
            return false;
        }
    }
}
