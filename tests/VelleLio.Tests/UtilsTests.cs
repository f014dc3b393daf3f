/*
 * Exercises standalone helpers in Utils and Command: the encrypted game config file, the desktop
 * account file, install parameter parsing, query building and hashing, and the account and
 * password format checks. Tests that touch files delete them in finally blocks, and the test that
 * changes Define.SDK_ID restores it there too.
 */
using System.Collections.Generic;
using System.IO;
using System.Text;
using Newtonsoft.Json.Linq;
using Xunit;

namespace VelleLio.Tests
{
    public class UtilsTests
    {
        [Fact]
        public void GameConfigIsWrittenEncryptedBehindItsHeader()
        {
            JObject config = new JObject { { "gameId", "mod_a" }, { "token", "t1" } };
            string path = Utils.getGameConfigPath("mod_a");
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            try
            {
                Utils.saveGameConfig(config);
                byte[] bytes = File.ReadAllBytes(path);
                // The file starts with an 8-byte ASCII header, and the config stored after it must
                // not contain a plain key name.
                Assert.Equal("!ltcszip", Encoding.ASCII.GetString(bytes, 0, 8));
                string body = Encoding.UTF8.GetString(bytes, 8, bytes.Length - 8);
                Assert.True(body.Length > 0);
                Assert.DoesNotContain("token", body);
            }
            finally
            {
                File.Delete(path);
            }
        }

        [Fact]
        public void AccountFileOnTheDesktopHoldsNoPlainPassword()
        {
            string path = Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.DesktopDirectory), "VelleLio.Tests.txt");
            int sdkId = Define.SDK_ID;
            // Define.SDK_ID is static and also read by other tests, so it is saved first and put
            // back in finally.
            Define.SDK_ID = 0;
            try
            {
                Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(path)));
                Utils.SaveAccount("VelleLio.Tests.txt", "acc1", "pw123456");
                string[] lines = File.ReadAllLines(path);
                Assert.Equal("账号 acc1", lines[0]);
                Assert.DoesNotContain("pw123456", lines[1]);
                // The second line carries a three-character label before the protected password,
                // and UnprotectPassword turns that password back into the original.
                Assert.Equal("pw123456", Utils.UnprotectPassword(lines[1].Substring(3)));
            }
            finally
            {
                Define.SDK_ID = sdkId;
                File.Delete(path);
            }
        }

        [Fact]
        public void InstallParamsComeFromTheCommandLineElseTheInstallerName()
        {
            // A command-line argument with the expected two parts wins over the installer name.
            // "12" alone has too few parts, so the 56 and 78 from the file name are used, and with
            // neither source the result is empty.
            Assert.Equal(new[] { "12", "34" }, Utils.GetInstallParams("VelleLio_56_78.exe", "\"C:\\games\\setup.exe\" 12_34", 2));
            Assert.Equal(new[] { "56", "78" }, Utils.GetInstallParams("VelleLio_56_78.exe", "setup.exe 12", 2));
            Assert.Empty(Utils.GetInstallParams("VelleLio.exe", "", 2));
        }

        [Fact]
        public void SignInRulesForQueriesHashesAndAccountFormats()
        {
            Dictionary<string, string> query = new Dictionary<string, string> { { "b", "2" }, { "a", "1" }, { "c", "" }, { "d", null } };
            // Pairs are sorted by key, and those with empty or null values are dropped.
            Assert.Equal("a=1&b=2", Utils.BuildQuery(query));

            Assert.Equal("900150983cd24fb0d6963f7d28e17f72", Utils.Md5("abc"));
            Assert.Equal("7d4079030754726314e02293fccb5770", Utils.Md5("中a", true));
            Assert.Equal("", Utils.Md5(""));

            // GetErrorStr names a disallowed character, spelling out a space in words and giving
            // others as themselves, and returns null when every character is allowed.
            Assert.Equal("空格", Command.GetErrorStr("a b"));
            Assert.Equal("\\", Command.GetErrorStr("a\\b"));
            Assert.Null(Command.GetErrorStr("ab"));

            Assert.True(Utils.CheckRegistAccountFormat("abc_12"));
            // Account names must start with a letter and be longer than one character, while
            // passwords reject the underscore that account names allow.
            Assert.False(Utils.CheckRegistAccountFormat("1abc"));
            Assert.False(Utils.CheckRegistAccountFormat("a"));
            Assert.True(Utils.CheckPasswordFormat("abc123"));
            Assert.False(Utils.CheckPasswordFormat("abc_123"));
        }
    }
}
