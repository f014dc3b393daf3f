/*
 * Holds static configuration shared by the program. sdk_url and sdk_subject are indexed by SDK_ID
 * through Command.GetSDKUrl and GetSDKSubject, so SDK_ID 3 selects their fourth entries. All
 * fields are public, static and writable at run time.
 */
using Newtonsoft.Json.Linq;

namespace VelleLio
{
    public static class Define
    {
        public static string[] url_mod = new string[] {
            "http://mods.gamehost.example/modlist/modlist_%s.txt",
            
            "http://mods.gamehost.example/modlist/modlist_%s.txt",
            
            "http://mods.gamehost.example/modlist/modlist_%s.txt",
            
            "http://mods.gamehost.example/modlist/modlist_%s.txt",
            
        };


        public static string[] channelId = new string[] {
            "97777",
            
            "3001",

            "4001",

            "3201",

        };

        /// <summary>
        /// Must stay within the lengths of sdk_url and sdk_subject; otherwise those lookups return
        /// an empty string.
        /// </summary>
        public static int SDK_ID = 3;
        
        public static string LauncherVersion = "1.1.014";

        public static string[] sdk_url = new string[] {
            "http://sdk.gamehost.example/v1/",

            "http://sdk.gamehost.example/v1/",

            "http://sdk.gamehost.example/v1/",

            "http://sdk.gamehost.example/v1/",

        };

        public static string[] sdk_subject = new string[] {
            "yshj",

            "yshj",

            "yshj",

            "yshj"
        };

        public static string secret_key = "YOUR_SECRET_KEY";

        public static JObject sdk_alliance = new JObject();
    }
}
