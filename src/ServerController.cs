/*
 * Holds launcher-wide state as a static singleton: the downloaded game model list, the selected
 * game's server list, version info, the selected game and server, channel and tracking ids, and
 * role and real-name flags. Most getters find a game's ModelData by id and return one of its
 * fields, or null, an empty string or -1 when nothing matches, so they are useful only after
 * _modelList is assigned. Download URLs join a game's winURL, its directory name and _modResVer.
 * GetCustom exposes the server list's custom block for the role, MAC and client-IP URLs.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;

namespace VelleLio
{
    public class ServerController
    {
        public string _url_modInfo { get; set; }
        public string _channelId { get; set; }
        /// <summary>
        /// Server ids where the account has a role. IsHaveRole and ServerHaveRole compare against
        /// it by exact string match.
        /// </summary>
        public List<string> _roleServerList = new List<string>();

        // Model 列表
        public ModelList _modelList { set; get; }
        // 服务器列表
        public SrvList _srvList { set; get; }

        // 游戏版本
        public GameVersion _gameVersion { set; get; }
        // 本地游戏版本
        public GameVersion _localGameVersion { set; get; }
        // 选择游戏
        public string _selectGame { set; get; }
        // 选择服务器
        public string _selectServerId { set; get; }
        // 选择服务器index
        public int _selectServerIndex { set; get; }
        // 分辨率
        public int _resolutionIndex { set; get; }
        // 外网IP
        public string _selfIp { set; get; }
        // 资源版本
        public string _modResVer { set; get; }

        // 渠道账号
        public string _account { set; get; }
        // 渠道密码
        public string _password { set; get; }
        // 是否需要实名
        public bool _needRealName { set; get; }
        // 代理ID
        public string agent_id { set; get; }
        // 来源ID
        public string place_id { set; get; }
        // 实名制服务器角色列表
        public JArray _realRoleServerList { set; get; }

        public bool _isWhiteIp { set; get; }
        /// <summary>
        /// Written only through SaveRegTime in the code shown, which Logout calls with 0.
        /// </summary>
        public int _reg_time { set; get; }
        public bool _isNetbar { set; get; }
        public bool _isOpenFcm { set; get; }

        private static ServerController instance = new ServerController();
        public static ServerController Instance
        {
            get { return instance; }
        }

        public ServerController()
        {
            // Both tables are indexed by Define.SDK_ID, so the lookup fails unless each holds an
            // entry for that id. Unlike SDKController, the test id is not remapped here.
            _url_modInfo = Define.url_mod[Define.SDK_ID];
            _channelId = Define.channelId[Define.SDK_ID];
            _selectServerIndex = 0;
            _selectServerId = "";
        }

        public string GetModelURL()
        {
            // Every %s in the configured template is replaced by the channel id; for example, a
            // template ending in /%s/mod.json ends in /<channelId>/mod.json.
            return _url_modInfo.Replace("%s", _channelId);
        }

        public string GetServerListURL(string gameId)
        {
            ModelData data = GetModelDataByGame(gameId);
            if (data != null)
            {
                // The per-game srvlist template uses the same %s substitution. An unknown game
                // gives an empty string, not null.
                return data.srvlist.Replace("%s", _channelId);
            }
            return "";
        }

        public ModelData GetModelDataByGame(string gameId)
        {
            if (_modelList == null || _modelList.modData == null)
            {
                return null;
            }
            // Linear scan that returns the first entry whose id equals gameId, so with duplicate
            // ids the earlier entry wins.
            for (int i = 0; i < _modelList.modData.Count; i++)
            {
                ModelData data = _modelList.modData[i];
                if (data.id == gameId)
                {
                    return data;
                }
            }
            return null;
        }

        public string GetImageURL(string gameId)
        {
            ModelData data = GetModelDataByGame(gameId);
            if (data != null)
            {
                if (data.imageURL != null && data.imageURL.Length > 0)
                {
                    // Appends a timestamp as v, so each call yields a distinct URL. A missing or
                    // empty imageURL gives "".
                    return data.imageURL + "?v=" + Utils.GetTimestamp();
                }
            }
            return "";
        }

        public string GetNoticeURL(string gameId)
        {
            ModelData data = GetModelDataByGame(gameId);
            if (data != null)
            {
                if (data.noticeRUL != null && data.noticeRUL.Length > 0)
                {
                    return data.noticeRUL + "?v=" + Utils.GetTimestamp();
                }
            }
            return "";
        }

        public string GetGameName(string gameId)
        {
            ModelData data = GetModelDataByGame(gameId);
            if (data != null)
            {
                return data.gameName;
            }
            return "";
        }

        public string GetGameVersionUrl(string gameId)
        {
            ModelData data = GetModelDataByGame(gameId);
            if (data == null || data.winURL.Length < 1)
            {
                return null;
            }
            // The result is winURL + directory name + _version.txt, with _modResVer appended as it
            // is; GetGameUrl and GetUpdateUrl use the same pattern with .zip and _patch.zip.
            return data.winURL + Utils.GetGameDirectoryName(gameId) + "_version.txt" + _modResVer;
        }

        public string GetGameUrl(string gameId)
        {
            ModelData data = GetModelDataByGame(gameId);
            if (data == null || data.winURL.Length < 1)
            {
                return null;
            }
            return data.winURL + Utils.GetGameDirectoryName(gameId) + ".zip" + _modResVer;
        }

        /// <summary>
        /// True means the game still needs downloading: its name is null, or the start file built
        /// from id and name does not exist. An unknown game gives "" as its name, so it falls
        /// through to the file check.
        /// </summary>
        public bool CheckGameDownload(string gameId)
        {
            string gameName = GetGameName(gameId);
            if (gameName == null)
            {
                return true;
            }
            else
            {
                string path = Utils.getGameStartPath(gameId, gameName);
                if (System.IO.File.Exists(path))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// True means an update is needed. It is false only when the game is installed, the local
        /// version file exists, and both version objects are set with equal version strings. A
        /// missing version object on either side counts as needing an update.
        /// </summary>
        public bool CheckGameUpdate(string gameId)
        {
            if (CheckGameDownload(gameId))
            {
                return true;
            }
            if (!System.IO.File.Exists(Utils.getGameVersionPath(gameId)))
            {
                return true;
            }
            if (_gameVersion != null && _localGameVersion != null)
            {
                if (_gameVersion.version == _localGameVersion.version)
                {
                    return false;
                }
            }
            return true;
        }

        public string GetUpdateUrl(string gameId)
        {
            ModelData data = GetModelDataByGame(gameId);
            if (data == null)
            {
                return null;
            }
            return data.winURL + Utils.GetGameDirectoryName(gameId) + "_patch.zip" + _modResVer;
        }

        public string GetUpdatePath(string gameId)
        {
            // Local download target inside the game folder: the patch file name with .tmp
            // appended.
            return Utils.getGamePath() + Utils.GetGameDirectoryName(gameId) + "_patch.zip.tmp";
        }
       
        public JObject GetCustom()
        {
            if (_srvList == null)
            {
                return null;
            }
            return _srvList.custom;
        }

        public string GetRoleInfoUrl()
        {
            JObject custom = GetCustom();
            if (custom == null)
            {
                return null;
            }
            // The custom block must contain roleinfoUrl; for a missing key the indexer returns
            // null and ToString throws.
            return custom["roleinfoUrl"].ToString();
        }

        public bool IsHaveRole()
        {
            if (_roleServerList != null && _roleServerList.Count > 0)
            {
                return true;
            }
            return false;
        }

        public bool ServerHaveRole(string srvId)
        {
            if (_roleServerList != null && _roleServerList.Count > 0)
            {
                foreach (string s in _roleServerList)
                {
                    if (s == srvId)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Looks only at the first element of _realRoleServerList, and any value other than the
        /// string "0" counts as a role. Errors while reading are swallowed and give false.
        /// </summary>
        public bool IsRealHaveRole()
        {
            try
            {
                if (_realRoleServerList != null && _realRoleServerList.Count > 0)
                {
                    foreach (string role in _realRoleServerList[0])
                    {
                        if (role != "0")
                        {
                            return true;
                        }
                    }
                }
            }
            catch
            {
            }
            return false;
        }

        public bool ServerHaveRealRole(string srvId)
        {
            try
            {
                // The first element is used as a map from server id to role value. A missing id or
                // a value of "0" means no role.
                if (_realRoleServerList != null && _realRoleServerList.Count > 0 && _realRoleServerList[0][srvId] != null)
                {
                    if ((string)_realRoleServerList[0][srvId] != "0")
                    {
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
        /// Real name is required only when the game's realName is "1" and _isOpenFcm is set. Every
        /// other case, including an unknown game, resets _needRealName to false, so this must run
        /// again after either input changes.
        /// </summary>
        public void RefreshRealName(string gameId)
        {
            // 启用实名要 服务器列表包含true 并且 开启防沉迷
            ModelData data = GetModelDataByGame(gameId);
            if (data != null)
            {
                if (data.realName != null && data.realName == "1")
                {
                    if (_isOpenFcm)
                    {
                        _needRealName = true;
                        return;
                    }
                } 
            }
            _needRealName = false;
        }

        /// <summary>
        /// Both account and password must be non-empty; either one null or empty means not
        /// registered.
        /// </summary>
        public bool IsRegistered()
        {
            if(_account != null && _account.Length>0 && _password!=null && _password.Length>0)
            {
                return true;
            }
            return false;
        }

        public string GetMacUrl()
        {
            JObject custom = GetCustom();
            if (custom == null)
            {
                return null;
            }
            return custom["Mac"].ToString();
        }

        public string GetClientIpUrl()
        {
            JObject custom = GetCustom();
            if (custom == null)
            {
                return null;
            }
            return custom["clientIPUrl"].ToString();
        }

        public bool CheckQuickRegist(string gameId)
        {
            ModelData data = GetModelDataByGame(gameId);
            if (data == null)
            {
                return false;
            }
            // Only the exact string "1" enables quick registration; an unknown game gives false.
            return (data.register == "1") ? true : false;
        }

        public string GetOperid(string gameId)
        {
            ModelData data = GetModelDataByGame(gameId);
            if (data == null)
            {
                return null;
            }
            return data.operid;
        }

        public string GetGid(string gameId)
        {
            ModelData data = GetModelDataByGame(gameId);
            if (data == null)
            {
                return null;
            }
            return data.gid;
        }

        public string GetFrogetUrl(string gameId)
        {
            ModelData data = GetModelDataByGame(gameId);
            if (data == null)
            {
                return null;
            }
            return data.pwd;
        }

        public string GetAgreementUrl(string gameId)
        {
            ModelData data = GetModelDataByGame(gameId);
            if (data == null)
            {
                return null;
            }
            return data.agreement;
        }

        public int GetOpenDay(string gameId)
        {
            ModelData data = GetModelDataByGame(gameId);
            if (data == null)
            {
                // -1 marks an unknown game, so it cannot be told apart from a stored openday of
                // -1.
                return -1;
            }
            return data.openday;
        }

        public void SaveRegTime(int reg_time)
        {
            _reg_time = reg_time;
        }

        public string GetReferModuleID()
        {
            if (_modelList != null && _modelList.refer != null)
            {
                return _modelList.refer;
            }
            return null;
        }

        /// <summary>
        /// Does nothing when the model list is missing or empty, so _selectGame then keeps its
        /// previous value.
        /// </summary>
        public void ResetSelectGame()
        {
            if (_modelList != null && _modelList.modData != null && _modelList.modData.Count > 0)
            {
                _selectGame = _modelList.modData[0].id;
            }
        }
    }
}
