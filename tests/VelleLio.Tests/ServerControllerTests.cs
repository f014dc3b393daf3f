/*
 * Serves an encoded mod list from a LoopbackServer and checks that, once it is decoded,
 * ServerController derives each game's server list, version, package and patch addresses from it.
 */
using System.Text;
using Newtonsoft.Json;
using Xunit;

namespace VelleLio.Tests
{
    public class ServerControllerTests
    {
        /// <summary>
        /// Substitutes some characters as the mod list server does; Utils.decodeServerInfo undoes it.
        /// </summary>
        private static string EncodeServerInfo(string text)
        {
            // Characters are read in pairs, and each even-index character is replaced throughout
            // the text by the one after it, one pair at a time.
            string pairs = "\"λ:ノ/ハ.ネ1τ2φ3шaぃdくoセ";
            StringBuilder sb = new StringBuilder(text);
            for (int i = 0; i < pairs.Length; i += 2)
            {
                sb.Replace(pairs[i], pairs[i + 1]);
            }
            return sb.ToString();
        }

        [Fact]
        public void ModListDecodesAndGivesTheChosenGamesAddresses()
        {
            using (LoopbackServer server = new LoopbackServer())
            {
                ServerController sc = ServerController.Instance;
                // The %s placeholder is filled with the platform id, so the request goes to
                // modlist_3201.txt, and srvlist uses the same placeholder.
                sc._url_modInfo = server.Url + "modlist/modlist_%s.txt";
                string json = "{\"resVer\":\"?v=7\",\"modData\":[{\"id\":\"mod_a\",\"srvlist\":\"" + server.Url + "srv_%s.txt\",\"winURL\":\"" + server.Url + "res/\"}]}";
                server.Answer("/modlist/modlist_3201.txt", EncodeServerInfo(json));

                bool isOK;
                string value;
                Command.HttpRequest(sc.GetModelURL(), out isOK, out value);
                Assert.True(isOK);
                // The raw response must differ from the JSON, which shows it arrived encoded and
                // that decodeServerInfo is what restores it.
                Assert.NotEqual(json, value);
                sc._modelList = JsonConvert.DeserializeObject<ModelList>(Utils.decodeServerInfo(value));
                sc._modResVer = sc._modelList.resVer;

                Assert.Equal(server.Url + "srv_3201.txt", sc.GetServerListURL("mod_a"));
                // Resource addresses join winURL, a fixed file name and the resVer suffix "?v=7".
                Assert.Equal(server.Url + "res/mod_torvilix_version.txt?v=7", sc.GetGameVersionUrl("mod_a"));
                Assert.Equal(server.Url + "res/mod_torvilix.zip?v=7", sc.GetGameUrl("mod_a"));
                Assert.Equal(server.Url + "res/mod_torvilix_patch.zip?v=7", sc.GetUpdateUrl("mod_a"));
                // An id absent from modData yields an empty string.
                Assert.Equal("", sc.GetServerListURL("mod_none"));
            }
        }
    }
}
