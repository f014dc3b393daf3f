/*
 * Checks how SDKController talks to the login and report services. Each test points their
 * addresses at a LoopbackServer or an unused port, then compares what is sent or built against
 * hand-assembled strings, including an Md5 sign over a key-sorted query plus Define.secret_key.
 */
using Newtonsoft.Json.Linq;
using Xunit;

namespace VelleLio.Tests
{
    public class SDKControllerTests
    {
        private static ServerController SelectGame()
        {
            ServerController sc = CommandTests.SelectGame(new ModelData { id = "mod_a", operid = "op1", gid = "g1" });
            // These ids show up as agent_id and site_id in the login query, and as channel and
            // from in the third-party login URLs.
            sc.agent_id = "12";
            sc.place_id = "34";
            return sc;
        }

        [Fact]
        public void FirstInstallFetchesThePlaceAccountWithASignedQuery()
        {
            using (LoopbackServer server = new LoopbackServer())
            {
                SelectGame();
                Define.sdk_url[Define.SDK_ID] = server.Url;
                SDKController sdk = SDKController.Instance;
                server.Answer("/login_verify", "{\"status\":0,\"data\":{\"username\":\"guest1\",\"password\":\"pw1\"}}");

                Assert.True(sdk.GetPlaceAccount());
                Assert.Equal("guest1", sdk._account);
                Assert.Equal("pw1", sdk._password);
                // Keys are in alphabetical order, matching Utils.BuildQuery, and the whole string
                // is expected as the request body with the sign appended last.
                string query = "agent_id=12&cpgameid=op1&game_id=g1&platform=3201&site_id=34&subject=yshj";
                Assert.Equal(query + "&sign=" + Utils.Md5(query + Define.secret_key, true), server.Requests[0].Value);

                // Swapping in an answer with a nonzero status makes the same call report failure.
                server.Answer("/login_verify", "{\"status\":1,\"msg\":\"no\"}");
                Assert.False(sdk.GetPlaceAccount());
            }
        }

        [Fact]
        public void ThirdLoginUrlsCarryTheChannelAndTheEscapedSignedReturnAddress()
        {
            SelectGame();
            // No server listens here, since the test only compares the URLs the controller builds.
            Define.sdk_url[Define.SDK_ID] = "http://127.0.0.1:1/v1/";
            SDKController sdk = SDKController.Instance;
            string query = "cpgameid=op1&platform=3201&subject=yshj";
            // The expected return address is the name_verify endpoint with its own signed query,
            // fully percent-escaped, so even the separator before sign appears as %26.
            string prevUrl = "http%3A%2F%2F127.0.0.1%3A1%2Fv1%2Fname_verify%3Fcpgameid%3Dop1%26platform%3D3201%26subject%3Dyshj%26sign%3D"
                + Utils.Md5(query + Define.secret_key, true);

            string qq = sdk.GetQQLoginUrl();
            // Only the prefix and suffix are checked, so the pid value between them may vary.
            Assert.StartsWith(sdk._thirdUrl + "qq?gid=wczbpc&channel=12&extend=qq&from=34&pid=", qq);
            Assert.EndsWith("&prevUrl=" + prevUrl, qq);
            string wx = sdk.GetWXLoginUrl();
            Assert.StartsWith(sdk._thirdUrl + "weixin?gid=wczbpc&channel=12&extend=weixin&from=34&pid=", wx);
            Assert.EndsWith("&prevUrl=" + prevUrl, wx);
        }

        [Fact]
        public void ReportGoesToTheServerListsMacAddress()
        {
            using (LoopbackServer server = new LoopbackServer())
            {
                ServerController sc = SelectGame();
                // The report address comes from the server list's custom "Mac" entry, so the test
                // plants one that points at the loopback server.
                sc._srvList = new SrvList { custom = new JObject { { "Mac", server.Url + "report" } } };
                sc._selectServerId = "7";
                server.Answer("/report", "");

                SDKController.Instance.ReportData((int)REPORT_TYPE.StartGame);
                string body = server.Requests[0].Value;
                // StartGame is sent as type=5, and the test checks that the selected server id 7
                // appears but not the mac value.
                Assert.StartsWith("type=5&platform=3201&mac=", body);
                Assert.Contains("&serverid=7&", body);
            }
        }
    }
}
