/*
 * Static helpers shared across the client: blocking and callback-based HTTP wrappers, server-list
 * shaping, file download and extraction, and module visibility checks. HttpRequest backs
 * RequestImage, RequestNotice, RequestSelfIP and RequestBgUrl, HttpPost backs RequestRoleInfo and
 * checkMultiGameModData, and HttpAsyncRequest passes its result through HttpCallback to the
 * caller's delegate. Server lists flow from GetRecommentServer, whose recommendation outputs feed
 * IsRecomment and GetShowServerList, and a list of shown servers is then grouped by GetGroupData.
 * Downloads fetch the response on the calling thread, copy data on the thread pool and reach the
 * UI through the window's Dispatcher; DownloadHttpFile's completion delegate receives the same
 * leading arguments UnzipFile takes. Most state is read from and written to the ServerController
 * and SDKController singletons.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using VelleLio.Controls;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using System.Windows.Threading;

namespace VelleLio
{
    public static class Command
    {
        /// <summary>
        /// Both accessors return process-wide singletons, so state written through one method here
        /// is seen by every other method that reads the same instance.
        /// </summary>
        public static ServerController GetServerInstance()
        {
            return ServerController.Instance;
        }

        public static SDKController GetSDKController()
        {
            return SDKController.Instance;
        }

        /// <summary>
        /// Blocking GET. state is true only when a response body was read. On a WebException, state
        /// stays false and retString holds the exception message, so callers must check state
        /// before treating retString as content. A null or empty url returns at once with state
        /// false and an empty string.
        /// </summary>
        public static void HttpRequest(string url, out bool state, out string retString)
        {
            state = false;
            retString = "";
            if (url == null || url.Length < 1)
            {
                return;
            }
            try
            {
                // This setting is process-wide and applies to connections opened afterwards, not
                // only to this request.
                ServicePointManager.DefaultConnectionLimit = 200;
                HttpWebRequest httpWebRequest = (HttpWebRequest)WebRequest.Create(url);
                httpWebRequest.Method = "GET";
                httpWebRequest.ContentType = "application/json";
                using (Stream responseStream = ((HttpWebResponse)httpWebRequest.GetResponse()).GetResponseStream())
                {
                    using (StreamReader streamReader = new StreamReader(responseStream, Encoding.GetEncoding("utf-8")))
                    {
                        state = true;
                        retString = streamReader.ReadToEnd();
                    }
                }
            }
            catch (WebException ex)
            {
                // Closing the error response releases its connection. The error body is never
                // read; only the exception message is returned.
                if (ex.Response != null)
                {
                    ex.Response.Close();
                }
                retString = ex.Message;
            }
        }

        /// <summary>
        /// Starts a request and returns without waiting. The result arrives through callback,
        /// normally from HttpCallback on a thread-pool thread, so callback must marshal to the UI
        /// itself before touching controls. For POST, postData is UTF-8 encoded and written as the
        /// form body before BeginGetResponse; other methods send no body.
        /// </summary>
        public static void HttpAsyncRequest(string url, string reqMethod, AsyRequetCallback callback, object ob = null, string postData = "")
        {
            Stream stream = null;
            try
            {
                HttpWebRequest httpWebRequest = (HttpWebRequest)WebRequest.Create(url);
                httpWebRequest.ContentType = "application/x-www-form-urlencoded";
                httpWebRequest.Method = reqMethod;
                if (reqMethod.ToUpper() == "POST")
                {
                    byte[] bytes = Encoding.UTF8.GetBytes(postData);
                    httpWebRequest.ContentLength = bytes.Length;
                    stream = httpWebRequest.GetRequestStream();
                    stream.Write(bytes, 0, bytes.Length);
                }
                // The tag carries the caller's object, the callback and the request, so
                // HttpCallback can end this request and report back without any shared state.
                httpWebRequest.BeginGetResponse(new AsyncCallback(HttpCallback), new AsyResultTag
                {
                    obj = ob,
                    callback = callback,
                    req = httpWebRequest
                });
            }
            catch (Exception ex)
            {
                // A failure before the request starts invokes callback synchronously on the
                // calling thread, with an empty body and status 0. A non-web exception is wrapped,
                // so callback always receives a WebException.
                callback(ob, "", 0, ex as WebException ?? new WebException(ex.Message, ex));
            }
            finally
            {
                if (stream != null)
                {
                    stream.Close();
                }
            }
        }

        /// <summary>
        /// Completes a request started by HttpAsyncRequest and ends with one callback call. On
        /// success it passes the body and HTTP status. On a WebException it passes the error
        /// response's status, or 0 when there was none, plus the exception. On an IOException it
        /// passes status 0 and a wrapping WebException. Other exception types are not caught.
        /// </summary>
        private static void HttpCallback(IAsyncResult asynchronousResult)
        {
            int statusCode = 0;
            string respStr = "";
            AsyResultTag asyResultTag = new AsyResultTag();
            WebException webEx = null;
            try
            {
                asyResultTag = asynchronousResult.AsyncState as AsyResultTag;
                HttpWebResponse httpWebResponse = asyResultTag.req.EndGetResponse(asynchronousResult) as HttpWebResponse;
                Stream responseStream = httpWebResponse.GetResponseStream();
                StreamReader streamReader = new StreamReader(responseStream, Encoding.GetEncoding("utf-8"));
                respStr = streamReader.ReadToEnd();
                streamReader.Close();
                responseStream.Close();
                statusCode = (int)httpWebResponse.StatusCode;
            }
            catch (WebException ex)
            {
                if (ex.Response != null)
                {
                    // HTTP errors such as 404 arrive as a WebException with Response set, so the
                    // status code is read from it; respStr stays empty in this case.
                    statusCode = (int)((HttpWebResponse)ex.Response).StatusCode;
                    ex.Response.Close();
                }
                webEx = ex;
            }
            catch (IOException ex)
            {
                webEx = new WebException(ex.Message, ex);
            }
            asyResultTag.callback(asyResultTag.obj, respStr, statusCode, webEx);
        }

        /// <summary>
        /// args are joined with single spaces and no quoting, so an element containing a space must
        /// already carry its own quotes. Returns true once Start succeeds; any failure shows a
        /// message box with the exception text and returns false.
        /// </summary>
        public static bool StartProcess(string filename, string[] args)
        {
            try
            {
                string arguments = "";
                foreach (string arg in args)
                {
                    arguments = arguments + arg + " ";
                }
                arguments = arguments.Trim();
                ProcessStartInfo processStartInfo = new ProcessStartInfo(filename, arguments);
                Process process = new Process();
                process.StartInfo = processStartInfo;
                // The working directory is the part of filename before its last backslash, so
                // filename must be a path containing one; without it Substring throws and the
                // catch reports the error.
                processStartInfo.WorkingDirectory = filename.Substring(0, filename.LastIndexOf("\\"));
                processStartInfo.UseShellExecute = false;
                process.Start();
                return true;
            }
            catch (Exception ex)
            {
                MessageBox.Show("启动应用程序时出错！原因：" + ex.Message);
            }
            return false;
        }

        /// <summary>
        /// Picks one recommended server id. With a non-empty referArr, every id becomes a key in
        /// recommentlist and a random one becomes recommentId; for example ["7","9","12"] with
        /// randomIndex 2 gives "12" and keys 7, 9 and 12. Otherwise recommentlist stays empty and
        /// the single refer string is used when it is non-empty, else recommentId stays "".
        /// </summary>
        public static void GetRecommentServer(SrvList srvlist, out string recommentId, out JObject recommentlist)
        {
            recommentId = "";
            recommentlist = new JObject();
            if (srvlist.referArr != null && srvlist.referArr.Count > 0)
            {
                // Next excludes its upper bound, so randomIndex is always a valid position in
                // referArr.
                int randomIndex = new Random(Utils.GetNewSeed()).Next(0, srvlist.referArr.Count);
                for (int i = 0; i < srvlist.referArr.Count; i++)
                {
                    string serverId = srvlist.referArr[i];
                    recommentlist[serverId] = true;
                    if (i == randomIndex)
                    {
                        recommentId = serverId;
                    }
                }
                return;
            }
            if (srvlist.refer != null && srvlist.refer.Length > 0)
            {
                recommentId = srvlist.refer;
            }
        }

        /// <summary>
        /// A server counts as recommended when it is the chosen id or any key of recommentlist,
        /// since a missing key gives null. A null recommentlist throws inside the try and yields
        /// false unless the ids already matched.
        /// </summary>
        public static bool IsRecomment(string serverId, string recommentId, JObject recommentlist)
        {
            try
            {
                if (recommentId == serverId || recommentlist[serverId] != null)
                {
                    return true;
                }
            }
            catch
            {
            }
            return false;
        }

        /// <summary>
        /// Walks serverData once, rewriting each entry's state from the recommendation, and fills
        /// three outputs. _allSrvList gets every entry, _filterSrvList gets entries whose state is
        /// not "5", and _recommentSrvInfo gets the entry whose srvid equals recommentId, if any.
        /// Both lists keep serverData order.
        /// </summary>
        public static void GetShowServerList(SrvList _srvList, bool newPlayer, string recommentId, JObject recommentlist, out SrvInfo _recommentSrvInfo, out List<SrvInfo> _allSrvList, out List<SrvInfo> _filterSrvList)
        {
            _recommentSrvInfo = null;
            _allSrvList = new List<SrvInfo>();
            _filterSrvList = new List<SrvInfo>();
            for (int i = 0; i < _srvList.serverData.Count; i++)
            {
                SrvInfo srvInfo = _srvList.serverData[i];
                string srvid = srvInfo.srvid;
                // For a new player, every non-recommended server is set to "5", so _filterSrvList
                // ends up holding only recommended servers whose state was not already "5".
                if (newPlayer)
                {
                    if (!IsRecomment(srvid, recommentId, recommentlist))
                    {
                        srvInfo.state = "5";
                    }
                }
                else if (srvInfo.state != "5" && srvInfo.state != "4" && !IsRecomment(srvid, recommentId, recommentlist))
                {
                    // For other players, a non-recommended server not in state "5" or "4" becomes
                    // "3". It still enters _filterSrvList, because only "5" is excluded.
                    srvInfo.state = "3";
                }
                if (srvInfo.state != "5")
                {
                    _filterSrvList.Add(srvInfo);
                }
                _allSrvList.Add(srvInfo);
                if (recommentId.Length > 0 && recommentId == srvid)
                {
                    _recommentSrvInfo = srvInfo;
                }
            }
        }
        
        /// <summary>
        /// Builds display groups: first one group per serverGroup entry, filled with shown servers
        /// whose tag matches, then numbered pages of untagged servers, _serverShowCount per page.
        /// _serverShowCount must be positive for the page arithmetic. A null _showSrvList returns
        /// an empty list.
        /// </summary>
        public static List<GroupData> GetGroupData(List<SrvInfo> _showSrvList, SrvList _srvList, int _serverShowCount)
        {
            List<GroupData> groupList = new List<GroupData>();
            List<SrvInfo> untaggedList = new List<SrvInfo>();
            if (_showSrvList == null)
            {
                return groupList;
            }
            if (_srvList.serverGroup != null && _srvList.serverGroup.Count > 0)
            {
                foreach (SrvGroup srvGroup in _srvList.serverGroup)
                {
                    GroupData groupData = new GroupData();
                    groupData.name = srvGroup.name;
                    groupData.serverList = new List<SrvInfo>();
                    groupData.tag = srvGroup.tag;
                    groupList.Add(groupData);
                }
            }
            for (int i = 0; i < _showSrvList.Count; i++)
            {
                SrvInfo srvInfo = _showSrvList[i];
                if (srvInfo != null)
                {
                    string tag = srvInfo.tag;
                    // A tagged server goes into the first group with the same tag and is never
                    // paged; when no group has its tag, it appears in no group at all.
                    if (tag != null && tag.Length > 0)
                    {
                        foreach (GroupData groupData in groupList)
                        {
                            if (groupData.tag == tag)
                            {
                                groupData.serverList.Add(srvInfo);
                                break;
                            }
                        }
                        continue;
                    }
                    untaggedList.Add(srvInfo);
                }
            }
            int count = groupList.Count;
            int pageCount = (int)Math.Ceiling(untaggedList.Count * 1.0f / _serverShowCount);
            // Guarantees at least one group overall. With no tagged groups and no untagged
            // servers, one empty page group is still added; with tagged groups and no untagged
            // servers, none is added. Example: 2 tagged groups, 25 untagged servers and a page
            // size of 10 give pageCount 3 and newGroupCount 3.
            int newGroupCount = Math.Max(1, count + pageCount) - count;
            if (newGroupCount > 0)
            {
                for (int j = 0; j < newGroupCount; j++)
                {
                    GroupData groupData = new GroupData();
                    // Names show the page's nominal range, such as "1-10", "11-20" and "21-30".
                    // The last page keeps its full range name even when it holds only five
                    // servers.
                    groupData.name = string.Format("{0}-{1}", j * _serverShowCount + 1, j * _serverShowCount + _serverShowCount);
                    groupData.serverList = new List<SrvInfo>();
                    groupList.Add(groupData);
                }
            }
            if (untaggedList.Count > 0)
            {
                for (int k = 0; k < untaggedList.Count; k++)
                {
                    // Maps the k-th untagged server to its page after the tagged groups. With
                    // count 2 and page size 10, k 0..9 go to index 2, k 10..19 to index 3 and k
                    // 20..24 to index 4.
                    int index = count - 1 + (int)Math.Ceiling((k + 1) * 1f / _serverShowCount);
                    GroupData groupData = groupList[index];
                    if (groupData != null)
                    {
                        groupData.serverList.Add(untaggedList[k]);
                    }
                }
            }
            return groupList;
        }

        /// <summary>
        /// Returns the parsed list, or null when the request fails or the body does not
        /// deserialize.
        /// </summary>
        public static ImageList RequestImage(string url)
        {
            bool state;
            string retString;
            Command.HttpRequest(url, out state, out retString);
            if (state)
            {
                try
                {
                    return JsonConvert.DeserializeObject<ImageList>(retString);
                }
                catch
                {
                }
            }
            return null;
        }

        /// <summary>
        /// Works like RequestImage but for NoticeList: null on request or parse failure.
        /// </summary>
        public static NoticeList RequestNotice(string url)
        {
            bool state;
            string retString;
            Command.HttpRequest(url, out state, out retString);
            if (state)
            {
                try
                {
                    return JsonConvert.DeserializeObject<NoticeList>(retString);
                }
                catch
                {
                }
            }
            return null;
        }

        /// <summary>
        /// Returns the raw response body unchanged, or an empty string when the request fails.
        /// </summary>
        public static string RequestSelfIP(string url)
        {
            bool state;
            string retString;
            Command.HttpRequest(url, out state, out retString);
            if (state)
            {
                return retString;
            }
            return "";
        }

        /// <summary>
        /// True when there is no local version or Utils.cmpVersion returns 1 for the pair; any
        /// other comparison result means no update.
        /// </summary>
        public static bool CheckUpdate(string localVersion, string serverVersion)
        {
            return localVersion == null || Utils.cmpVersion(localVersion, serverVersion) == 1;
        }

        /// <summary>
        /// A download is needed when no local game version is recorded or the start file is
        /// missing. The start path combines the controller's _selectGame with the game name
        /// resolved from selectGame.
        /// </summary>
        public static bool CheckDownload(string selectGame)
        {
            string gameName = GetServerInstance().GetGameName(selectGame);
            return GetServerInstance()._localGameVersion == null || !File.Exists(Utils.getGameStartPath(GetServerInstance()._selectGame, gameName));
        }

        /// <summary>
        /// Writes the controller's _gameVersion as JSON to the game's version file, replacing any
        /// existing content. The parent directory and an empty file are created first when absent.
        /// </summary>
        public static void WriteLocalVersion(string gameId)
        {
            string gameVersionPath = Utils.getGameVersionPath(gameId);
            if (!File.Exists(gameVersionPath))
            {
                string directoryName = Path.GetDirectoryName(gameVersionPath);
                if (!Directory.Exists(directoryName))
                {
                    Directory.CreateDirectory(directoryName);
                }
                FileStream fileStream = new FileStream(gameVersionPath, FileMode.Create, FileAccess.ReadWrite);
                fileStream.Close();
            }
            File.WriteAllText(gameVersionPath, JsonConvert.SerializeObject(GetServerInstance()._gameVersion));
        }

        /// <summary>
        /// Downloads url to path and then shows the file in img. The response is fetched on the
        /// calling thread, which blocks until headers arrive, and the body is copied on a
        /// thread-pool thread in reads of up to 1 KB. Any failure, before or during copying, is
        /// swallowed and leaves img unchanged.
        /// </summary>
        public static void DownloadImage(string url, string path, System.Windows.Controls.Image img, Window window)
        {
            WebResponse webResponse = null;
            WebRequest webRequest = WebRequest.Create(url);
            try
            {
                webResponse = webRequest.GetResponse();
                if (webResponse == null)
                {
                    return;
                }
                ThreadPool.QueueUserWorkItem(delegate(object obj)
                {
                    Stream stream = null;
                    try
                    {
                        Stream responseStream = webResponse.GetResponseStream();
                        stream = new FileStream(path, FileMode.Create);
                        byte[] buffer = new byte[1024];
                        int count = responseStream.Read(buffer, 0, buffer.Length);
                        while (count > 0)
                        {
                            stream.Write(buffer, 0, count);
                            count = responseStream.Read(buffer, 0, buffer.Length);
                        }
                        responseStream.Close();
                        stream.Close();
                    }
                    catch
                    {
                        // A partial file is closed and deleted, so a later load never finds a
                        // truncated image. The finally still closes the response after this
                        // return.
                        if (stream != null)
                        {
                            stream.Close();
                            File.Delete(path);
                        }
                        return;
                    }
                    finally
                    {
                        webResponse.Close();
                    }
                    // Image.Source belongs to the UI thread, so the handler runs through the
                    // window's dispatcher. Invoke blocks the worker until the handler finishes.
                    window.Dispatcher.Invoke(new DownloadImageAction(DownloadImageHandle), new object[]
                    {
                        img,
                        path
                    });
                }, null);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Loads the file at path as a bitmap. It must run on img's UI thread, and path must be
        /// absolute for the Uri constructor to accept it.
        /// </summary>
        public static void DownloadImageHandle(System.Windows.Controls.Image img, string path)
        {
            img.Source = new BitmapImage(new Uri(path));
        }

        /// <summary>
        /// Linear search returning the first entry with a matching srvid, or null when none matches
        /// or the list is null.
        /// </summary>
        public static SrvInfo GetSrvInfoById(string srvId, List<SrvInfo> srvList)
        {
            if (srvList == null)
            {
                return null;
            }
            for (int i = 0; i < srvList.Count; i++)
            {
                SrvInfo srvInfo = srvList[i];
                if (srvInfo.srvid == srvId)
                {
                    return srvInfo;
                }
            }
            return null;
        }

        /// <summary>
        /// Downloads url to filePath and reports through three delegates run on the window's UI
        /// thread. downloadBegin gets the response's ContentLength. downloadUpdate gets the
        /// cumulative byte count after each chunk. downloadCompleted gets filePath, gamePath and
        /// gameId. A WebException while getting the response is shown in a message box.
        /// </summary>
        public static void DownloadHttpFile(string url, bool _firstInstall, ProgressControl2 UpdateProgress, string filePath, string gamePath, string gameId, Window window, Delegate downloadBegin, Delegate downloadUpdate, Delegate downloadCompleted)
        {
            WebRequest webRequest = WebRequest.Create(url);
            try
            {
                ServicePointManager.DefaultConnectionLimit = 200;
                WebResponse response = webRequest.GetResponse();
                if (response == null)
                {
                    return;
                }
                // ContentLength is -1 when the server sends no length, so downloadBegin must cope
                // with an unknown total.
                window.Dispatcher.Invoke(downloadBegin, new object[]
                {
                    response.ContentLength
                });
                ThreadPool.QueueUserWorkItem(delegate (object obj)
                {
                    Stream stream = null;
                    try
                    {
                        Stream responseStream = response.GetResponseStream();
                        stream = new FileStream(filePath, FileMode.Create);
                        byte[] buffer = new byte[1024];
                        long received = 0;
                        int count = responseStream.Read(buffer, 0, buffer.Length);
                        while (count > 0)
                        {
                            stream.Write(buffer, 0, count);
                            received += count;
                            // Progress is reported synchronously once per chunk; a 10 KB body read
                            // in full 1 KB chunks gives ten calls, with 1024, 2048 and so on up to
                            // 10240.
                            window.Dispatcher.Invoke(downloadUpdate, new object[] {
                                received
                            });
                            count = responseStream.Read(buffer, 0, buffer.Length);
                        }
                        responseStream.Close();
                        stream.Close();
                    }
                    catch (Exception ex)
                    {
                        // On a read or write failure, the file is closed, the error is shown and
                        // downloadCompleted is skipped. The finally still closes the response.
                        if (stream != null)
                        {
                            stream.Close();
                        }
                        MessageBox.Show(ex.Message, "提示DownLoad");
                        return;
                    }
                    finally
                    {
                        response.Close();
                    }
                    window.Dispatcher.Invoke(downloadCompleted, new object[] {
                        filePath,
                        gamePath,
                        gameId
                    });
                }, null);
            }
            catch (WebException ex)
            {
                MessageBox.Show(ex.Message, "提示DownLoad");
            }
        }

        /// <summary>
        /// On a thread-pool thread, renames the downloaded file by removing every ".tmp" from its
        /// path, so "pkg.zip.tmp" becomes "pkg.zip", then extracts it into gamePath. uzipSuccess
        /// runs on the UI thread with gameId before the archive is deleted.
        /// </summary>
        public static void UnzipFile(string filePath, string gamePath, string gameId, Window window, Delegate uzipSuccess)
        {
            Console.WriteLine("下载完成 正在解压");
            ThreadPool.QueueUserWorkItem(delegate (object obj) {
                string zipPath = filePath.Replace(".tmp", "");
                // MoveTo fails when the target exists, so an older archive with the same name is
                // removed first.
                if (File.Exists(zipPath))
                {
                    File.Delete(zipPath);
                }
                var st = new FileInfo(filePath);
                st.MoveTo(zipPath);
                new ICSharpCode.SharpZipLib.Zip.FastZip().ExtractZip(zipPath, gamePath, "");
                window.Dispatcher.Invoke(uzipSuccess, new object[]
                {
                    gameId
                });
                Console.WriteLine("解压完成");
                File.Delete(zipPath);
            }, null);
        }

        /// <summary>
        /// Fetches the background list from the SDK's URL and returns the img of the first entry
        /// whose version equals the SDK's background version. Returns null when the request fails,
        /// parsing fails or nothing matches.
        /// </summary>
        public static string RequestBgUrl()
        {
            SDKController instance = GetSDKController();
            string bgUrl = instance.GetBgUrl();
            bool state;
            string retString;
            Command.HttpRequest(bgUrl, out state, out retString);
            if (state)
            {
                try
                {
                    LauncherBgList launcherBgList = JsonConvert.DeserializeObject<LauncherBgList>(retString);
                    string bgVersion = instance.GetBgVersion();
                    for (int i = 0; i < launcherBgList.bg.Count; i++)
                    {
                        LauncherBg launcherBg = launcherBgList.bg[i];
                        if (launcherBg.version == bgVersion)
                        {
                            return launcherBg.img;
                        }
                    }
                }
                catch
                {
                }
            }
            return null;
        }

        /// <summary>
        /// Queries the role server list for the current user and stores it in the controller's
        /// _realRoleServerList. The field is cleared first, so it stays null when the selected game
        /// has no model data, the request fails or any exception occurs.
        /// </summary>
        public static void RequestRoleInfo(string url)
        {
            ServerController instance = ServerController.Instance;
            SDKController sdkController = SDKController.Instance;
            instance._realRoleServerList = null;
            try
            {
                string selectGame = instance._selectGame;
                ModelData modelDataByGame = instance.GetModelDataByGame(selectGame);
                if (modelDataByGame == null)
                {
                    return;
                }
                string client = modelDataByGame.operid;
                // Form fields: platform from the channel id, operid from the selected game's model
                // data, loginname from the SDK uid, and the fixed type "query".
                string query = Utils.BuildQuery(new Dictionary<string, string>
                {
                    {
                        "platform",
                        instance._channelId
                    },
                    {
                        "operid",
                        client
                    },
                    {
                        "loginname",
                        sdkController._uid
                    },
                    {
                        "type",
                        "query"
                    }
                });
                byte[] bytes = Encoding.UTF8.GetBytes(query);
                bool state;
                string retString;
                Command.HttpPost(url, bytes, out state, out retString);
                if (state)
                {
                    JArray httpJson = Utils.GetHttpJson(retString);
                    instance._realRoleServerList = httpJson;
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Blocking form POST of postData that returns the same value it puts in retString. state
        /// becomes true only after the whole body is read. A WebException leaves state false with
        /// retString holding its message, while other exceptions reach the caller.
        /// </summary>
        public static string HttpPost(string url, byte[] postData, out bool state, out string retString)
        {
            state = false;
            retString = "";
            try
            {
                ServicePointManager.DefaultConnectionLimit = 200;
                HttpWebRequest httpWebRequest = (HttpWebRequest)WebRequest.Create(url);
                httpWebRequest.Method = "POST";
                httpWebRequest.ContentType = "application/x-www-form-urlencoded;charset=utf-8";
                httpWebRequest.KeepAlive = false;
                using (Stream requestStream = httpWebRequest.GetRequestStream())
                {
                    requestStream.Write(postData, 0, postData.Length);
                }
                Utils.SetCertificatePolicy();
                HttpWebResponse httpWebResponse = (HttpWebResponse)httpWebRequest.GetResponse();
                using (Stream responseStream = httpWebResponse.GetResponseStream())
                {
                    using (StreamReader streamReader = new StreamReader(responseStream, Encoding.GetEncoding("UTF-8")))
                    {
                        retString = streamReader.ReadToEnd();
                        httpWebRequest.Abort();
                        httpWebResponse.Close();
                        state = true;
                    }
                }
            }
            catch (WebException ex)
            {
                if (ex.Response != null)
                {
                    ex.Response.Close();
                }
                retString = ex.Message;
            }
            return retString;
        }

        /// <summary>
        /// Indexes sdk_url by Define.SDK_ID; an index outside the array is caught and gives an
        /// empty string.
        /// </summary>
        public static string GetSDKUrl()
        {
            try
            {
                return Define.sdk_url[Define.SDK_ID];
            }
            catch
            {
            }
            return string.Empty;
        }

        /// <summary>
        /// Same lookup as GetSDKUrl, but on sdk_subject.
        /// </summary>
        public static string GetSDKSubject()
        {
            try
            {
                return Define.sdk_subject[Define.SDK_ID];
            }
            catch
            {
            }
            return string.Empty;
        }

        /// <summary>
        /// Moves the game's font.ttf aside under a timestamp name in the same folder, leaving no
        /// font.ttf at that path. Does nothing when the file is absent, and ignores every error.
        /// </summary>
        public static void RenameFontFile(string gameId)
        {
            try
            {
                string gameFilePath = Utils.getGameFilePath(gameId);
                // gameFilePath is joined without a separator, so the result lies inside the game
                // folder only when getGameFilePath returns a path ending in a backslash.
                string fontPath = gameFilePath + "mod_launcher\\stab\\fonts\\font.ttf";
                if (File.Exists(fontPath))
                {
                    FileInfo fileInfo = new FileInfo(fontPath);
                    string destFileName = gameFilePath + "mod_launcher\\stab\\fonts\\" + Utils.GetTimestamp();
                    fileInfo.MoveTo(destFileName);
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Returns the first disallowed character found, with the backslash checked before the
        /// space, so "a b\c" yields "\". A space yields a text label instead of the character
        /// itself. Null or clean input yields null.
        /// </summary>
        public static string GetErrorStr(string str)
        {
            if (str != null)
            {
                if (str.IndexOf("\\") >= 0)
                {
                    return "\\";
                }
                if (str.IndexOf(" ") >= 0)
                {
                    return "空格";
                }
            }
            return null;
        }

        /// <summary>
        /// POSTs "uid=" plus the SDK uid to the model list's GetRegtimeUrl and passes the returned
        /// reg_time to SaveRegTime. Nothing is sent when the model list, URL or uid is missing, and
        /// every failure, including a malformed reply, is swallowed.
        /// </summary>
        public static void checkMultiGameModData()
        {
            ServerController instance = GetServerInstance();
            SDKController sdkController = GetSDKController();

            try
            {
                if (instance._modelList != null)
                {
                    string getRegtimeUrl = instance._modelList.GetRegtimeUrl;
                    string uid = sdkController._uid;
                    if (getRegtimeUrl != null && getRegtimeUrl.Length > 0 && uid != null && uid.Length > 0)
                    {
                        bool state;
                        string retString;
                        string postString = "uid=" + uid;
                        byte[] postData = Encoding.UTF8.GetBytes(postString);
                        HttpPost(getRegtimeUrl, postData, out state, out retString);
                        if (state)
                        {
                            JArray httpJson = Utils.GetHttpJson(retString);
                            if (httpJson[0]["status"].ToString() == "0")
                            {
                                // data is read through ToString and parsed again, so it works
                                // whether data is a nested object or a JSON string. For example,
                                // [{"status":"0","data":"{\"reg_time\":172800}"}] saves 172800.
                                int regtime = int.Parse(JObject.Parse(httpJson[0]["data"].ToString())["reg_time"].ToString());
                                instance.SaveRegTime(regtime);
                            }
                        }
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// The referenced module is always visible. Any other module needs a positive _reg_time,
        /// and its open day decides: -1 hides it, 0 shows it, and any other value shows it once the
        /// rounded day count reaches that value.
        /// </summary>
        public static bool checkModuleVisible(string modID)
        {
            ServerController instance = GetServerInstance();

            int regtime = instance._reg_time;
            string refID = instance.GetReferModuleID();
            try
            {
                if (modID == refID)
                {
                    return true;
                }
                if (regtime > 0)
                {
                    int openDay = instance.GetOpenDay(modID);
                    // _reg_time is treated as seconds and rounded to whole days: 172800 gives 2,
                    // so openDay 2 shows and openDay 3 hides. 216000, which is 2.5 days, also
                    // gives 2, because Math.Round rounds halves to even.
                    int days = (int)Math.Round(regtime * 1.0f / (60 * 60 * 24));
                    if (openDay == -1)
                    {
                        return false;
                    }
                    else if (openDay == 0)
                    {
                        return true;
                    }
                    else if (days >= openDay)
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
        /// Carries the caller's object, the request and the callback through BeginGetResponse's
        /// state argument to HttpCallback.
        /// </summary>
        private class AsyResultTag
        {
            public object obj { get; set; }

            public HttpWebRequest req { get; set; }

            public AsyRequetCallback callback { get; set; }
        }

        /// <summary>
        /// Receives the caller's object, the body (empty on failure), the HTTP status (0 when none)
        /// and the exception, which is null on success.
        /// </summary>
        public delegate void AsyRequetCallback(object asyObj, string respStr, int statusCode, WebException webEx);

        /// <summary>
        /// Matches DownloadImageHandle, so that method can be passed to Dispatcher.Invoke.
        /// </summary>
        public delegate void DownloadImageAction(System.Windows.Controls.Image img, string path);
    }
}
