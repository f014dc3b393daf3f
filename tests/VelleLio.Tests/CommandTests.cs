/*
 * Tests for the Command helpers and the ServerController and SDKController singletons they read.
 * Each test writes the singleton fields it relies on directly; SelectGame installs a one-game mod
 * list and selects that game. The network tests point URLs at a LoopbackServer that returns a
 * fixed answer per path and records the requests it gets. Because all state sits in shared
 * singletons, anything one test sets stays in place for the tests after it.
 */
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Threading;
using Newtonsoft.Json.Linq;
using Xunit;

namespace VelleLio.Tests
{
    public class CommandTests
    {
        /// <summary>
        /// Returns the singleton itself, so the mod list and selection set here stay in place for
        /// the rest of the run.
        /// </summary>
        internal static ServerController SelectGame(ModelData game)
        {
            ServerController sc = ServerController.Instance;
            sc._modelList = new ModelList { modData = new List<ModelData> { game } };
            sc._selectGame = game.id;
            return sc;
        }

        /// <summary>
        /// Three servers, where only srvid 2 is recommended and srvid 3 has state 4. The list is
        /// rebuilt for each use because GetShowServerList can rewrite states.
        /// </summary>
        private static SrvList ServerList()
        {
            return new SrvList
            {
                referArr = new List<string> { "2" },
                serverData = new List<SrvInfo>
                {
                    new SrvInfo { srvid = "1", state = "0" },
                    new SrvInfo { srvid = "2", state = "0" },
                    new SrvInfo { srvid = "3", state = "4" },
                },
            };
        }

        [Fact]
        public void GroupDataPutsTaggedServersInTheirGroupAndPagesTheRest()
        {
            List<SrvInfo> servers = new List<SrvInfo> { new SrvInfo { srvid = "0", tag = "new" } };
            for (int i = 1; i <= 5; i++)
            {
                servers.Add(new SrvInfo { srvid = i.ToString() });
            }
            SrvList list = new SrvList { serverGroup = new List<SrvGroup> { new SrvGroup { name = "新区", tag = "new" } } };
            List<GroupData> groups = Command.GetGroupData(servers, list, 2);
            // The tagged server goes to the 新区 group. The five others are paged by 2 into 1-2, 3-4
            // and 5-6, and the last page is named for its full width even though it holds only
            // server 5.
            Assert.Equal(new[] { "新区", "1-2", "3-4", "5-6" }, groups.ConvertAll(g => g.name));
            Assert.Equal(new[] { 1, 2, 2, 1 }, groups.ConvertAll(g => g.serverList.Count));
            Assert.Equal("5", groups[3].serverList[0].srvid);
            // With no servers at all, a single group named 1-2 still comes back.
            Assert.Equal(new[] { "1-2" }, Command.GetGroupData(new List<SrvInfo>(), new SrvList(), 2).ConvertAll(g => g.name));
        }

        [Fact]
        public void NewPlayerSeesOnlyRecommendedServersOthersKeepMaintenance()
        {
            SrvList list = ServerList();
            string recommendId;
            JObject recommended;
            // referArr holds only 2, so 2 must be the pick.
            Command.GetRecommentServer(list, out recommendId, out recommended);
            Assert.Equal("2", recommendId);

            SrvInfo recommend;
            List<SrvInfo> all, shown;
            // A new player (true) is shown only the recommended server, while all still holds
            // every server.
            Command.GetShowServerList(list, true, recommendId, recommended, out recommend, out all, out shown);
            Assert.Same(list.serverData[1], recommend);
            Assert.Equal(3, all.Count);
            Assert.Equal(new[] { "2" }, shown.ConvertAll(s => s.srvid));

            list = ServerList();
            Command.GetShowServerList(list, false, recommendId, recommended, out recommend, out all, out shown);
            // An existing player gets all three servers back, with states 3, 0 and 4 where the
            // input had 0, 0 and 4.
            Assert.Equal(new[] { "3", "0", "4" }, shown.ConvertAll(s => s.state));

            list = new SrvList { refer = "1", serverData = new List<SrvInfo>() };
            // Without referArr, the single refer value is the one used.
            Command.GetRecommentServer(list, out recommendId, out recommended);
            Assert.Equal("1", recommendId);

            // Every recommended server is in the list, whichever one is picked.
            list = new SrvList { referArr = new List<string> { "1", "2", "3" }, serverData = new List<SrvInfo>() };
            // This is repeated because the pick may differ between calls; recommended holds three
            // entries every time.
            for (int i = 0; i < 10; i++)
            {
                Command.GetRecommentServer(list, out recommendId, out recommended);
                Assert.Equal(3, recommended.Count);
                Assert.Contains(recommendId, list.referArr);
            }
        }

        [Fact]
        public void ServerListRequestCallsBackWithTheAnswerOrTheError()
        {
            using (LoopbackServer server = new LoopbackServer())
            {
                // The %s in srvlist becomes 3201 when the URL is built, as the answered path
                // /srv_3201.txt shows.
                ServerController sc = SelectGame(new ModelData { id = "mod_a", srvlist = server.Url + "srv_%s.txt" });
                server.Answer("/srv_3201.txt", "list");
                string answer = null;
                WebException error = null;
                ManualResetEvent done = new ManualResetEvent(false);
                Command.AsyRequetCallback callback = (obj, text, status, ex) =>
                {
                    // The status and text are joined, so a successful answer reads as 200 list.
                    answer = status + " " + text;
                    error = ex;
                    done.Set();
                };

                Command.HttpAsyncRequest(sc.GetServerListURL("mod_a"), "GET", callback);
                // The callback runs on another thread, so the test waits up to 5 seconds for it.
                Assert.True(done.WaitOne(5000));
                Assert.Equal("200 list", answer);

                done.Reset();
                // An unknown mod id yields a request that fails; the callback still runs, with
                // status 0, no text and the WebException.
                Command.HttpAsyncRequest(sc.GetServerListURL("mod_none"), "GET", callback);
                Assert.True(done.WaitOne(5000));
                Assert.Equal("0 ", answer);
                Assert.NotNull(error);
            }
        }

        [Fact]
        public void RoleInfoIsQueriedAndReadPerServer()
        {
            using (LoopbackServer server = new LoopbackServer())
            {
                ServerController sc = SelectGame(new ModelData { id = "mod_a", operid = "op1" });
                sc._srvList = new SrvList { custom = new JObject { { "roleinfoUrl", server.Url + "role" } } };
                SDKController.Instance._uid = "u9";
                server.Answer("/role", "{\"101\":\"2\",\"102\":\"0\"}");

                Command.RequestRoleInfo(sc.GetRoleInfoUrl());
                // The query carries loginname from SDKController._uid, operid from the selected
                // game, platform 3201 and type=query.
                Assert.Equal("loginname=u9&operid=op1&platform=3201&type=query", server.Requests[0].Value);
                // With the answer {101: 2, 102: 0}, only 101 counts as having a role; a value of 0
                // and an absent server both count as none.
                Assert.True(sc.ServerHaveRealRole("101"));
                Assert.False(sc.ServerHaveRealRole("102"));
                Assert.False(sc.ServerHaveRealRole("103"));
                Assert.True(sc.IsRealHaveRole());

                server.Answer("/role", "{\"102\":\"0\"}");
                // The second answer replaces the first, so no server has a role any more.
                Command.RequestRoleInfo(sc.GetRoleInfoUrl());
                Assert.False(sc.IsRealHaveRole());
            }
        }

        [Fact]
        public void UpdateIsNeededUntilTheLocalVersionMatches()
        {
            ServerController sc = SelectGame(new ModelData { id = "mod_a", gameName = "game" });
            sc._gameVersion = new GameVersion { version = "1.0.2" };
            // The exe and version files are deleted in finally, so later runs start without them.
            string exe = Utils.getGameStartPath("mod_a", "game");
            try
            {
                Command.WriteLocalVersion("mod_a");
                sc._localGameVersion = Utils.getLocalGameVersion("mod_a");
                Assert.Equal("1.0.2", sc._localGameVersion.version);
                // The local version already matches 1.0.2, but an update is still needed while the
                // game exe is missing; once the exe exists, none is needed.
                Assert.True(sc.CheckGameUpdate("mod_a"));
                Directory.CreateDirectory(Path.GetDirectoryName(exe));
                File.WriteAllText(exe, "");
                Assert.False(sc.CheckGameUpdate("mod_a"));
            }
            finally
            {
                File.Delete(exe);
                File.Delete(Utils.getGameVersionPath("mod_a"));
            }

            // The first argument is the installed version and the second the offered one, and a
            // null installed version always needs an update. Parts compare as numbers (1.2 is
            // older than 1.10), and 1.0 against 1.0.0 still counts as needing an update.
            Assert.True(Command.CheckUpdate(null, "1.0.0"));
            Assert.True(Command.CheckUpdate("1.0.1", "1.0.2"));
            Assert.True(Command.CheckUpdate("1.2", "1.10"));
            Assert.False(Command.CheckUpdate("1.0.2", "1.0.2"));
            Assert.False(Command.CheckUpdate("1.1.0", "1.0.9"));
            Assert.True(Command.CheckUpdate("1.0", "1.0.0"));
        }

        [Fact]
        public void NoticesAndPicturesParseAndOtherAnswersGiveNull()
        {
            using (LoopbackServer server = new LoopbackServer())
            {
                ServerController sc = SelectGame(new ModelData { id = "mod_a", noticeRUL = server.Url + "notice", imageURL = server.Url + "image" });
                server.Answer("/notice", "{\"news\":[{\"title\":\"维护公告\",\"url\":\"n1\"}]}");
                server.Answer("/image", "{\"flash\":[{\"img\":\"a.png\",\"url\":\"i1\"}]}");
                server.Answer("/bad", "<html></html>");

                Assert.Equal("维护公告", Command.RequestNotice(sc.GetNoticeURL("mod_a")).news[0].title);
                Assert.Equal("a.png", Command.RequestImage(sc.GetImageURL("mod_a")).flash[0].img);
                // Both an HTML answer and a path the server does not answer give null rather than
                // throwing.
                Assert.Null(Command.RequestNotice(server.Url + "bad"));
                Assert.Null(Command.RequestImage(server.Url + "missing"));
            }
        }

        [Fact]
        public void BackgroundIsTheEntryOfTheLauncherVersion()
        {
            using (LoopbackServer server = new LoopbackServer())
            {
                SDKController.Instance.bgUrl = server.Url + "bg.json";
                server.Answer("/bg.json", "{\"bg\":[{\"img\":\"old.png\",\"version\":\"v0\"},{\"img\":\"new.png\",\"version\":\"" + SDKController.Instance.GetBgVersion() + "\"}]}");
                // The entry whose version equals GetBgVersion is picked, not the first one in the
                // list.
                Assert.Equal("new.png", Command.RequestBgUrl());
            }
        }

        [Fact]
        public void ModulesOpenByDaysSinceRegistration()
        {
            using (LoopbackServer server = new LoopbackServer())
            {
                ServerController sc = ServerController.Instance;
                sc._modelList = new ModelList
                {
                    refer = "mod_r",
                    GetRegtimeUrl = server.Url + "regtime",
                    modData = new List<ModelData>
                    {
                        new ModelData { id = "mod_r", openday = -1 },
                        new ModelData { id = "mod_closed", openday = -1 },
                        new ModelData { id = "mod_open", openday = 0 },
                        new ModelData { id = "mod_reached", openday = 2 },
                        new ModelData { id = "mod_later", openday = 3 },
                    },
                };
                SDKController.Instance._uid = "u9";
                // After SaveRegTime(0), even the openday 0 module is hidden.
                sc.SaveRegTime(0);
                Assert.False(Command.checkModuleVisible("mod_open"));

                // 172800 seconds is 2 days, so openday 2 opens and openday 3 does not. openday -1
                // stays closed except for the refer module mod_r.
                server.Answer("/regtime", "{\"status\":0,\"data\":{\"reg_time\":172800}}");
                Command.checkMultiGameModData();
                // checkMultiGameModData sends the uid from SDKController and stores the returned
                // reg_time in _reg_time.
                Assert.Equal("uid=u9", server.Requests[0].Value);
                Assert.Equal(172800, sc._reg_time);
                Assert.True(Command.checkModuleVisible("mod_r"));
                Assert.False(Command.checkModuleVisible("mod_closed"));
                Assert.True(Command.checkModuleVisible("mod_open"));
                Assert.True(Command.checkModuleVisible("mod_reached"));
                Assert.False(Command.checkModuleVisible("mod_later"));
            }
        }
    }
}
