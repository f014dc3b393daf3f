/*
 * Static helpers for a Windows game launcher. They build file paths under the application's base
 * directory, write an encrypted game config, compare versions, build and parse query strings, hash
 * and percent-encode text, identify the machine, extract zip archives with progress, post data
 * over HTTP, write a log, and protect saved passwords with DPAPI. The path helpers form one chain:
 * getRootPath feeds getGamePath, which combines with GetGameDirectoryName to give every per-game
 * path. Md5 goes through Encode, IsChinese and EncodeChinese. The MAC helper falls back to
 * GetUUID, then to a timestamp plus a random number. Beyond the resolution table, the only shared
 * state is the process-wide ServicePointManager settings.
 */
using System;
using System.Linq;
using System.IO;
using System.Windows;
using System.Security.Cryptography;
using System.Text;
using System.Collections;
using System.Net;
using System.Collections.Generic;
using System.Management;
using System.Diagnostics;
using Newtonsoft.Json;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using Xxtea;
using Newtonsoft.Json.Linq;
using System.Windows.Forms;
using Microsoft.Win32;
using System.Text.RegularExpressions;
using System.Management.Instrumentation;
using System.Net.Sockets;
using System.Net.NetworkInformation;
using ICSharpCode.SharpZipLib.Zip;

namespace VelleLio
{
    public static class Utils
    {
        /// <summary>
        /// Entries are ordered from smallest to largest, and GetDefaultResolutionIndex depends on
        /// that order. getResolutionTable hands out this same array instance, so a caller that
        /// writes into it changes the table for every later caller; readonly only fixes the
        /// reference.
        /// </summary>
        private static readonly string[] _resolutionTable = { "1136x640", "1280x720", "1440x900", "1600x900", "1920x1080", "3840x2160" };

        public enum SDK_IDS
        {
            norvefen = 0,
            xinxi = 1,
            xy = 2,
        }

        public static string getUserDataPath()
        {
            // Relies on getRootPath ending in a separator, so the file name is appended directly.
            return getRootPath() + "UserData.xml";
        }

        public static string getGamePath()
        {
            return getRootPath() + "data\\";
        }

        public static string getLocalCachePath()
        {
            // Reads the LOCALAPPDATA variable and adds a backslash. If the variable is unset, the
            // result is just "\".
            return System.Environment.GetEnvironmentVariable("localappdata") + "\\";
        }

        public static string getGameFilePath(string gameId)
        {
            // GetGameDirectoryName ignores its argument, so every gameId resolves to the same
            // folder under data\.
            return getGamePath() + GetGameDirectoryName(gameId) + "\\";
        }

        public static string getGameStartPath(string gameId, string gameName)
        {
            // The executable name is supplied by the caller and gets ".exe" appended, e.g.
            // gameName "client" gives data\mod_torvilix\client.exe under the root.
            return getGamePath() + GetGameDirectoryName(gameId) + "\\" + gameName + ".exe";
        }

        //获取版本文件
        public static string getGameVersionPath(string gameId)
        {
            // The version file is a sibling of the game folder, not inside it:
            // data\mod_torvilix_version.txt.
            return getGamePath() + GetGameDirectoryName(gameId) + "_version.txt";
        }

        //获取本地版本
        public static GameVersion getLocalGameVersion(string gameId)
        {
            // Returns null when the version file does not exist. Otherwise the whole file is read
            // as JSON into a GameVersion; an empty file also deserializes to null.
            string path = getGameVersionPath(gameId);
            if (!File.Exists(path)) return null;
            using (StreamReader sr = new StreamReader(path))
            {
                return JsonConvert.DeserializeObject<GameVersion>(sr.ReadToEnd());
            }
        }

        //增量包更新方式获取根目录
        public static string getRootPath()
        {
            // BaseDirectory is the folder holding the running executable, normally with a trailing
            // separator. Every other path helper appends names directly to it.
            return AppDomain.CurrentDomain.BaseDirectory;
        }

        public static string getGameConfigPath(string gameId)
        {
            return getGamePath() + GetGameDirectoryName(gameId) + "\\" + "mod_launcher\\stab\\launcher_env.json";
        }

        public static void saveGameConfig(JObject data)
        {
            // The target path comes from the "gameId" property of the data itself, so the same
            // object chooses where it is saved.
            string path = getGameConfigPath((string)data.GetValue("gameId"));
            // Creates an empty file first if none exists; any error is ignored here. If the
            // mod_launcher\stab folder is missing, both this attempt and the write below throw,
            // and nothing is written, without any report.
            if (!File.Exists(path))
            {
                try
                {
                    FileStream fs = new FileStream(path, FileMode.Create, FileAccess.ReadWrite);
                    fs.Close();
                }
                catch { }
            }
            try
            {
                // FileMode.Create truncates an existing file, so the whole config is replaced each
                // time.
                FileStream fs = new FileStream(path, FileMode.Create, FileAccess.ReadWrite);

                string json = data.ToString();
                string key = "YOUR_CONFIG_KEY";
                // The file layout is this 8-byte ASCII marker followed directly by the XXTEA
                // ciphertext of the JSON text. A reader must strip the marker before decrypting
                // with the same key.
                string flag = "!ltcszip";

                byte[] encrypt = XXTEA.Encrypt(json, key);
                // The marker is plain ASCII, so Encoding.Default gives one byte per character on
                // common code pages.
                byte[] head = System.Text.Encoding.Default.GetBytes(flag);

                // Concatenates marker and ciphertext into one buffer, so a single Write call
                // produces the file, e.g. 8 + 64 = 72 bytes for a 64-byte ciphertext.
                byte[] bytes = new byte[head.Length + encrypt.Length];
                head.CopyTo(bytes, 0);
                encrypt.CopyTo(bytes, head.Length);


                fs.Write(bytes, 0, bytes.Length);
                fs.Close();
            }
            catch (Exception)
            {
                
            }   
        }


        public static string getImagePath(string gameId)
        {
            // Unlike the game folder, image folders are keyed by the raw gameId:
            // data\img\<gameId>\.
            return getGamePath() + "img\\" + gameId + "\\";
        }

        //分辨率格式
        public static string[] getResolutionTable()
        {
            return _resolutionTable;
        }

        //比较版本号
        public static int cmpVersion(string v1, string v2)
        {
            string[] arr1 = v1.Split('.');
            string[] arr2 = v2.Split('.');
            if (arr1.Length != arr2.Length)
            {
                return 1;
            }

            for (int i = 0; i < arr1.Length; i++)
            {
                if (int.Parse(arr1[i]) > int.Parse(arr2[i]))
                {
                    return 0;
                }
                else if (int.Parse(arr1[i]) < int.Parse(arr2[i]))
                {
                    return 1;
                }
            }
            return 0;
        }


        //Unix时间戳(秒)
        public static string GetTimestamp()
        {
            // Seconds since the Unix epoch in UTC. Convert.ToInt64 rounds the fractional seconds
            // to the nearest whole number instead of truncating them.
            return Convert.ToInt64((DateTime.UtcNow - new DateTime(1970, 1, 1, 0, 0, 0, 0)).TotalSeconds).ToString();
        }

        public static string BuildQuery(IDictionary<string, string> dic)
        {
            // Entries are sorted by key with the default string comparer before joining, so the
            // same parameters always give the same string regardless of insertion order.
            dic = dic.OrderBy(key => key.Key).ToDictionary(keyItem => keyItem.Key, valueItem => valueItem.Value);
            var sbSignStr = new StringBuilder(1024);

            foreach (var param in dic)
            {
                //空值不参与加密
                if (param.Key != null && param.Key.Length > 0 && param.Value != null && param.Value.Length > 0)
                {
                    sbSignStr.AppendFormat("{0}={1}&", param.Key, param.Value);
                }
            }
            // Removes the trailing separator left by the loop; an empty dictionary yields "".
            return sbSignStr.ToString().TrimEnd('&');
        }

        /// <summary> 对字符串进行MD5编码，并加密 </summary>
        public static string Md5(string str, bool needEncode = false)
        {
            // With needEncode, non-ASCII characters are percent-encoded before hashing, so the
            // hash matches one computed over the encoded form.
            string pwd = str;

            if (needEncode)
            {
                pwd = Encode(str);
            }

            string hash = string.Empty;
            // Null or empty input returns "" instead of hashing. With needEncode true, a null str
            // throws inside Encode before this check is reached.
            if (string.IsNullOrEmpty(pwd))
            {
                return hash;
            }

            using (MD5 md5Hash = MD5.Create())
            {
                hash = GetMd5Hash(md5Hash, pwd);
            }

            return hash;
        }

        /// <summary> 进行MD5加密 </summary>
        /// <param name="md5Hash">System.Security.Cryptography.MD5对象</param>
        /// <param name="input">输入的字符串</param>
        /// <returns>加密后的字符串</returns>
        public static string GetMd5Hash(MD5 md5Hash, string input)
        {
            // Hashes the UTF-8 bytes and writes each byte as two lowercase hex digits, giving a
            // 32-character string.
            byte[] data = md5Hash.ComputeHash(Encoding.UTF8.GetBytes(input));

            var sBuilder = new StringBuilder();

            foreach (var temp in data)
            {
                sBuilder.Append(temp.ToString("x2"));
            }
            return sBuilder.ToString();
        }

        public static string Encode(string str)
        {
            // Walks the string one char at a time: chars at or above code 128 are replaced by
            // their UTF-8 percent-encoding, and ASCII chars are copied unchanged. For example "a中"
            // becomes "a%E4%B8%AD".
            char[] cArr = str.ToCharArray();
            string res = "";
            for (int i = 0; i < cArr.Length; i++)
            {
                string s = cArr[i].ToString();
                if (IsChinese(s))
                {
                    res += EncodeChinese(s);
                }
                else
                    res += s;
            }
            return res;
        }

        public static string EncodeChinese(string str)
        {
            var sb = new StringBuilder();
            // Every UTF-8 byte of a non-ASCII char is 0x80 or above, so Convert.ToString(..., 16)
            // always yields two hex digits here. ToUpper then produces the uppercase form.
            byte[] utf8Bytes = Encoding.UTF8.GetBytes(str);
            for (int i = 0; i < utf8Bytes.Length; i++)
            {
                sb.Append("%" + Convert.ToString(utf8Bytes[i], 16));
            }
            return sb.ToString().ToUpper();
        }

        /// <summary> 判断字符串是否汉字 </summary>
        /// <param name="CString">要匹配的字符串</param>
        /// <returns>返回结果(false/true)</returns>
        public static bool IsChinese(string CString)
        {
            // Returns true as soon as any char has a code of 128 or more, so any non-ASCII
            // character counts, not only Chinese ones. An empty string returns false.
            bool BoolValue = false;
            for (int i = 0; i < CString.Length; i++)
            {
                if (Convert.ToInt32(Convert.ToChar(CString.Substring(i, 1))) < Convert.ToInt32(Convert.ToChar(128)))
                {
                    BoolValue = false;
                }
                else
                {
                    return BoolValue = true;
                }
            }
            return BoolValue;
        }

        public static string UrlEncode(string value)
        {
            var dic = new Dictionary<string, string>();
            dic.Add(" ", "%20");
            dic.Add("<", "%3C");
            dic.Add(">", "%3E");
            dic.Add("#", "%23");
            dic.Add("\"", "%22");
            dic.Add(";", "%3B");
            dic.Add("/", "%2F");
            dic.Add("?", "%3F");
            dic.Add(":", "%3A");
            dic.Add("@", "%40");
            dic.Add("&", "%26");
            dic.Add("=", "%3D");
            dic.Add("+", "%2B");
            dic.Add("$", "%24");
            dic.Add(",", "%2C");
            dic.Add("{", "%7B");
            dic.Add("}", "%7D");
            dic.Add("|", "%7C");
            dic.Add("\\", "%5C");
            dic.Add("^", "%5E");
            dic.Add("[", "%5B");
            dic.Add("]", "%5D");
            dic.Add("`", "%60");

            // "%" is escaped first so the "%" signs inserted by the later replacements are not
            // encoded a second time. For example "a b&c" becomes "a%20b%26c", and "50%" becomes
            // "50%25".
            value = value.Replace("%", "%25");
            foreach (var key in dic)
            {
                value = value.Replace(key.Key, key.Value);
            }
            return value;
        }

        /// <summary> 替换字符还原成原字符 </summary>
        /// <param name="str">指定的服务器区域信息</param>
        /// <returns>解码后的值</returns>
        public static string decodeServerInfo(string str)
        {
            // Each key maps to four substitute characters. All substitutes are non-ASCII while
            // every key is ASCII, so a replacement never produces a character that a later pass
            // would replace again, and the order of the passes does not change the result.
            Dictionary<char, IList> dic = new Dictionary<char, IList>
            {
                { '0', new ArrayList(){ 'ā', '±', 'ě', 'ξ' } },
                { '1', new ArrayList(){ '♂', 'τ', 'ο', 'δ' } },
                { '2', new ArrayList(){ 'φ', 'ю', 'é', 'ī' } },
                { '3', new ArrayList(){ 'ш', 'ō', 'ē', 'п' } },
                { '4', new ArrayList(){ 'б', 'ь', 'ǒ', 'я' } },
                { '5', new ArrayList(){ '＋', 'á', 'σ', 'α' } },
                { '6', new ArrayList(){ 'ó', '∩', 'ǎ', 'ε' } },
                { '7', new ArrayList(){ 'í', 'ò', 'ì', '°' } },
                { '8', new ArrayList(){ 'à', '○', 'ψ', '♀' } },
                { '9', new ArrayList(){ 'ζ', 'ョ', 'è', 'ǐ' } },
                { '\"',  new ArrayList(){ 'λ', 'ǘ', 'ι', 'ǔ' } },
                { ',', new ArrayList(){ 'ǚ', '˙', 'ù', 'ü' } },
                { '[', new ArrayList(){ 'ǖ', 'ū', 'ё', 'з' } },
                { ']', new ArrayList(){ 'ǜ', 'ú', 'ω', 'э' } },
                { 'a', new ArrayList(){ 'ぃ', 'い', 'ぅ', 'う' } },
                { 'b', new ArrayList(){ 'ぇ', 'え', 'ぉ', 'お' } },
                { 'c', new ArrayList(){ 'か', 'が', 'き', 'ぎ' } },
                { 'd', new ArrayList(){ 'く', 'ぐ', 'け', 'げ' } },
                { 'e', new ArrayList(){ 'こ', 'ご', 'さ', 'ざ' } },
                { 'f', new ArrayList(){ 'し', 'じ', 'す', 'ず' } },
                { 'g', new ArrayList(){ 'せ', 'ぜ', 'そ', 'ぞ' } },
                { 'h', new ArrayList(){ 'た', 'だ', 'ち', 'ぢ' } },
                { 'i', new ArrayList(){ 'っ', 'つ', 'づ', 'て' } },
                { 'j', new ArrayList(){ 'で', 'と', 'ど', 'な' } },
                { 'k', new ArrayList(){ 'に', 'ぬ', 'ね', 'の' } },
                { 'l', new ArrayList(){ 'は', 'ば', 'ぱ', 'ひ' } },
                { 'm', new ArrayList(){ 'び', 'ぴ', 'ふ', 'ザ' } },
                { 'n', new ArrayList(){ 'シ', 'ジ', 'ス', 'ズ' } },
                { 'o', new ArrayList(){ 'セ', 'ゼ', 'ソ', 'ゾ' } },
                { 'p', new ArrayList(){ 'タ', 'ダ', 'チ', 'ヂ' } },
                { 'q', new ArrayList(){ 'ッ', 'バ', 'ポ', 'ㄛ' } },
                { 'r', new ArrayList(){ 'ツ', 'パ', 'マ', 'ㄜ' } },
                { 's', new ArrayList(){ 'ヅ', 'ヒ', 'ミ', 'ㄝ' } },
                { 't', new ArrayList(){ 'テ', 'ビ', 'ム', 'ㄞ' } },
                { 'u', new ArrayList(){ 'デ', 'ピ', 'メ', 'ㄟ' } },
                { 'v', new ArrayList(){ 'ト', 'フ', 'モ', 'ㄠ' } },
                { 'w', new ArrayList(){ 'ド', 'ブ', 'ャ', 'ㄡ' } },
                { 'x', new ArrayList(){ 'ナ', 'プ', 'ヤ', 'ㄢ' } },
                { 'y', new ArrayList(){ 'ニ', 'ヘ', 'ュ', 'ㄣ' } },
                { 'z', new ArrayList(){ 'ヌ', 'ベ', 'ユ', 'ㄤ' } },
                { '.', new ArrayList(){ 'ネ', 'ペ', 'ㄧ', 'ㄥ' } },
                { ':', new ArrayList(){ 'ノ', 'ホ', 'ヨ', 'ㄦ' } },
                { '/', new ArrayList(){ 'ハ', 'ボ', 'ㄚ', 'ㄨ' } },
            };
            // Replaces every occurrence of each substitute with its key. Characters not in the
            // table pass through unchanged.
            foreach (KeyValuePair<char, IList> dickey in dic)
            {
                char key = dickey.Key;
                IList strArr = dickey.Value;
                for (int i = 0; i < strArr.Count; i++)
                {
                    char sc = (char)strArr[i];
                    str = str.Replace(sc.ToString(), key.ToString());
                }
            }
            return str;
        }


        //获取设备UUID
        public static string GetUUID()
        {
            string uuid = null;
            try
            {
                // Queries WMI for the system product; if several rows come back, the UUID of the
                // last one is kept.
                using (ManagementObjectSearcher mos = new ManagementObjectSearcher(new SelectQuery("select * from Win32_ComputerSystemProduct")))
                {
                    foreach (ManagementObject mo in mos.Get())
                    {
                        uuid = mo["UUID"].ToString();
                    }
                }
                if (uuid == null)
                {
                    return null;
                }
                // Placeholder UUIDs made of all zeros or all F digits are treated as unavailable
                // and return null.
                if (uuid.IndexOf("00000000-0000-0000-0000-000000000000") >= 0 || uuid.IndexOf("FFFFFFFF-FFFF-FFFF-FFFF-FFFFFFFFFFFF") >= 0)
                {
                    return null;
                }
            }
            catch { }
            // Any WMI or conversion error is swallowed, and the method returns whatever was read
            // before the failure, possibly null.
            return uuid;
        }


        public static string GetMacAddressByNetworkInformation(bool onlyMAC = false)
        {
            //网卡驱动位置
            string BaseReg = @"SYSTEM\CurrentControlSet\Control\Network\{4D36E972-E325-11CE-BFC1-08002BE10318}\";
            string macAddress = string.Empty;
            try
            {
                foreach (NetworkInterface adapter in NetworkInterface.GetAllNetworkInterfaces())
                {
                    // Only Ethernet adapters that report a physical address are considered; the
                    // registry check below then filters further.
                    if (adapter.NetworkInterfaceType == NetworkInterfaceType.Ethernet && adapter.GetPhysicalAddress().ToString().Length != 0)
                    {
                        //通过Connection下面的子项PnPinstanceId选择真实网卡
                        string Reg_ConetionPath = BaseReg + adapter.Id + @"\Connection";
                        RegistryKey myRegistryKey = Registry.LocalMachine.OpenSubKey(Reg_ConetionPath, false);
                        if (myRegistryKey != null)
                        {
                            // MediaSubType is read but does not affect the choice. Only a
                            // PnpInstanceID starting with "PCI" selects the adapter, and the first
                            // match ends the loop.
                            string PnpInstanceID = myRegistryKey.GetValue("PnpInstanceID", "").ToString();
                            int MediaSubType = Convert.ToInt32(myRegistryKey.GetValue("MediaSubType", 0));
                            if (PnpInstanceID.Length > 3 && PnpInstanceID.Substring(0, 3) == "PCI")
                            {
                                macAddress = adapter.GetPhysicalAddress().ToString();
                                // Turns the 12 hex digits into colon-separated form by inserting
                                // at positions 2, 5, 8, 11 and 14. For example "001122334455"
                                // becomes "00:11:22:33:44:55".
                                for (int i = 1; i < 6; i++)
                                {
                                    macAddress = macAddress.Insert(3 * i - 1, ":");
                                }
                                break;
                            }
                        }
                    }
                }
                
            }
            catch { }
            // If no adapter qualified or an error occurred, the machine UUID is used instead.
            if (macAddress == null || macAddress.Length < 1)
            {
                string uuid = Utils.GetUUID();
                if (uuid != null && uuid.Length > 0)
                {
                    macAddress = uuid;
                }
            }
            // With onlyMAC false, the result is never empty: the last fallback is "<unix
            // seconds>:<random 0..99999>". That value differs on every call, so it does not
            // identify the machine across runs.
            if (!onlyMAC)
            {
                if (macAddress == null || macAddress.Length < 1)
                {
                    string timestamp = Utils.GetTimestamp();
                    int num = new Random(Utils.GetNewSeed()).Next(100000);
                    macAddress = string.Format("{0}:{1}", timestamp, num);
                }
            }
            return macAddress;
        }

        public static string GetFileSize(long size)
        {
            // Picks the largest unit below which the size falls and divides by the matching power
            // of 1024, with two decimals. For example 1536 gives "1.50K", 1048576 gives "1.00M",
            // and 500 gives "500B" with no decimals.
            double factor = 1024;
            if (size < factor)
                return size + "B";
            if (size < Math.Pow(factor, 2))
                return (size / factor).ToString("f2") + "K";
            if (size < Math.Pow(factor, 3))
                return (size / Math.Pow(factor, 2)).ToString("f2") + "M";
            if (size < Math.Pow(factor, 4))
                return (size / Math.Pow(factor, 3)).ToString("f2") + "G";
            return (size / Math.Pow(factor, 4)).ToString("f2") + "T";
        }

        public static void ExtractZip(string zipFileName, string targetDirectory, Delegate progressDelegate)
        {
            if (string.IsNullOrEmpty(zipFileName))
            {
                throw new ArgumentNullException("zipFileName", "zipFileName can not be null or empty.");
            }
            if (!File.Exists(zipFileName))
            {
                throw new FileNotFoundException(zipFileName + " can not be found.");
            }
            if (string.IsNullOrEmpty(targetDirectory))
            {
                // Without a target, the archive is extracted next to itself into a folder named
                // after it, e.g. C:\a\pack.zip goes to C:\a\pack.
                targetDirectory = Path.Combine(Path.GetDirectoryName(zipFileName), Path.GetFileNameWithoutExtension(zipFileName));
            }
            string baseDirectory = Path.GetFullPath(targetDirectory);
            // The trailing separator keeps the prefix check below strict, so a sibling such as
            // C:\a\pack2 does not count as inside C:\a\pack.
            if (!baseDirectory.EndsWith(Path.DirectorySeparatorChar.ToString()))
            {
                baseDirectory += Path.DirectorySeparatorChar;
            }
            using (ZipInputStream inputStream = new ZipInputStream(File.OpenRead(zipFileName)))
            {
                ZipEntry entry;
                double processsSize = 0;
                while ((entry = inputStream.GetNextEntry()) != null)
                {
                    // Each entry's resolved full path must stay under the target folder; an entry
                    // such as "..\x" makes the method throw InvalidDataException and stop
                    // extracting.
                    string fullPath = Path.GetFullPath(Path.Combine(targetDirectory, entry.Name));
                    if (!fullPath.StartsWith(baseDirectory, StringComparison.OrdinalIgnoreCase))
                    {
                        throw new InvalidDataException(entry.Name + " is outside of the target directory.");
                    }
                    //是目录,在这给目标folder创建相应这个目录  
                    if (entry.IsDirectory)
                    {
                        Directory.CreateDirectory(fullPath);
                    }
                    //是文件,写文件  
                    if (entry.IsFile)
                    {
                        if (!Directory.Exists(Path.GetDirectoryName(fullPath)))
                        {
                            Directory.CreateDirectory(Path.GetDirectoryName(fullPath));
                        }
                        // For every file entry, the archive is opened again to total the
                        // uncompressed sizes of all file entries. That total is the denominator
                        // for the overall progress.
                        ICSharpCode.SharpZipLib.Zip.ZipFile zipFile = new ICSharpCode.SharpZipLib.Zip.ZipFile(zipFileName);
                        long fileSize = 0;
                        foreach (ZipEntry zipEntry in zipFile)
                        {
                            if (zipEntry.IsFile)
                            {
                                fileSize += Convert.ToInt64(zipEntry.Size);
                            }
                        }

                        zipFile.Close();

                        using (FileStream strWriter = File.Create(fullPath))
                        {
                            int size = 2048;
                            byte[] data = new byte[2048];
                            while (true)
                            {
                                size = inputStream.Read(data, 0, data.Length);
                                if (size > 0)
                                {
                                    strWriter.Write(data, 0, size);
                                    processsSize += size;
                                    // Reports cumulative bytes written across all files as a
                                    // percentage of the archive total. With files of 300 and 700
                                    // bytes, progress reaches 30 after the first file and 100
                                    // after the second. The delegate is called through
                                    // DynamicInvoke with one double argument, so it must take
                                    // exactly that.
                                    progressDelegate.DynamicInvoke(processsSize / fileSize * 100);
                                }
                                else
                                {
                                    break;
                                }
                            }
                            strWriter.Close();
                        }
                    }
                }
            }
        }

        //上报统计
        public static void reportData(string url, string jsonParas)
        {
            try
            {
                // Sends jsonParas unchanged as the UTF-8 request body. Any network or HTTP error
                // is swallowed, so the caller never learns whether the report arrived.
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
                request.Method = "POST";
                request.ContentType = "application/x-www-form-urlencoded;charset=utf-8";
                string dataStr = jsonParas;
                byte[] datas = Encoding.UTF8.GetBytes(dataStr);
                request.ContentLength = datas.Length;
                // This is a process-wide setting: after the first call, every ServicePointManager
                // request in the process skips the 100-Continue handshake.
                System.Net.ServicePointManager.Expect100Continue = false;
                using (Stream writer = request.GetRequestStream())
                {
                    writer.Write(datas, 0, datas.Length);
                    writer.Flush();
                }
                // The response is only opened and disposed so the request completes; its content
                // is ignored.
                using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
                {
                }
            }
            catch
            {

            }
        }

        /// <summary> 判断字符串是否是数字 </summary>
        /// <param name="str">要转换的字符串</param>
        /// <returns>转换结果(false/true)</returns>
        public static bool IsInt(string str)
        {
            try
            {
                // Accepts anything Convert.ToInt32 parses in the current culture, including a
                // leading sign. A null string converts to 0 and so returns true, and values
                // outside the int range return false.
                Convert.ToInt32(str);
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary> 记录日志文件 </summary>
        /// <param name="strLog">日志信息</param>
        public static void WriteLog(string strLog)
        {
            try
            {
                FileStream fs;
                // Appends to log.txt in the application folder. Each line starts with a local
                // timestamp whose time part uses hyphens, followed by a separator padded with
                // non-breaking spaces. Write errors are ignored.
                string filePath = getRootPath() + "log.txt";
                if (File.Exists(filePath))
                {
                    fs = new FileStream(filePath, FileMode.Append, FileAccess.Write);
                }
                else
                {
                    fs = new FileStream(filePath, FileMode.Create, FileAccess.Write);
                }
                StreamWriter m_streamWriter = new StreamWriter(fs);
                m_streamWriter.WriteLine(DateTime.Now.ToString("yyyy-MM-dd HH-mm-ss") + "\u00A0\u00A0 ---\u00A0\u00A0 " + strLog);
                m_streamWriter.Close();
                fs.Close();
            }
            catch (Exception) { }
        }

        /// <summary> 设置证书验证策略 </summary>
        public static void SetCertificatePolicy()
        {
            // Uses += so every call adds another copy of the handler to the process-wide callback;
            // call it once at startup.
            ServicePointManager.ServerCertificateValidationCallback += (RemoteCertificateValidationCallback)RemoteCertificateValidate;
        }

        /// <summary> 证书验证 </summary>
        private static bool RemoteCertificateValidate(
          object sender, X509Certificate cert, X509Chain chain, SslPolicyErrors error)
        {
            // A certificate is accepted only when the TLS stack reported no policy errors at all.
            return error == SslPolicyErrors.None;
        }
        public static void OpenUrl(string url)
        {
            try
            {
                // Hands the URL to the shell, which opens it with the default handler; failures
                // such as no registered handler are ignored.
                Process.Start(url);
            }
            catch { }
        }

        //获取与屏幕最匹配的分辨率索引
        public static int GetDefaultResolutionIndex()
        {
            // Starts at 1 and, for each table entry strictly smaller than the primary screen in
            // both dimensions, moves to the entry after it. On a 1920x1080 screen, the last
            // strictly smaller entry is 1600x900 at position 3, so the result is 4, which is
            // "1920x1080".
            int index = 1;
            int sWidth = Screen.PrimaryScreen.Bounds.Width;
            int sHeight = Screen.PrimaryScreen.Bounds.Height;
            for (int i = 0; i < _resolutionTable.Length; i++)
            {
                string[] arr = _resolutionTable[i].Split('x');
                if (sWidth > int.Parse(arr[0]) && sHeight > int.Parse(arr[1]))
                {
                    index = i + 1;
                }
            }
            return index;
        }

        //自动获取本机正在使用的IP
        public static string GetLocalIP()
        {
            Match m = Regex.Match(Utils.RunApp("route", "print", true), @"0.0.0.0\s+0.0.0.0\s+(\d+.\d+.\d+.\d+)\s+(\d+.\d+.\d+.\d+)");
            if (m.Success)
            {
                return m.Groups[2].Value;
            }
            else
            {
                try
                {
                    // Fallback: opens a TCP connection to a public host and reports the local
                    // address the OS picked for it. Returns null if the connection fails.
                    using (TcpClient c = new TcpClient())
                    {
                        c.Connect("www.baidu.com", 80);
                        string ip = ((IPEndPoint)c.Client.LocalEndPoint).Address.ToString();
                        c.Close();
                        return ip;
                    }
                }
                catch (Exception)
                {
                    return null;
                }
            }
        }

        /// <summary> 运行cmd命令 </summary>
        /// <param name="filename">命令</param>
        /// <param name="arguments">命令参数</param>
        /// <returns>实行结果</returns>
        public static string RunApp(string filename, string arguments, bool recordLog)
        {
            try
            {
                Process p = new Process();
                p.StartInfo.FileName = filename;//这里设置DOS命令(比如又copy,dir等,以及一些软件的exe文件)
                p.StartInfo.CreateNoWindow = true;                      //是否创建窗口
                p.StartInfo.Arguments = arguments;                  //命令参数 
                p.StartInfo.RedirectStandardOutput = true;
                p.StartInfo.UseShellExecute = false;
                p.Start();                  //启动程序
                // ReadToEnd blocks until the program closes its standard output. After that, the
                // process gets 100 ms to exit before it is killed. Output is decoded with the
                // system's default ANSI code page.
                using (StreamReader sOut = new StreamReader(p.StandardOutput.BaseStream, Encoding.Default))
                {
                    string strRst = sOut.ReadToEnd();
                    System.Threading.Thread.Sleep(100);
                    if (!p.HasExited)
                    {
                        p.Kill();
                    }
                    sOut.Close();
                    if (recordLog)
                        Trace.WriteLine(strRst);
                    return strRst;
                }
            }
            catch (Exception e)
            {
                Trace.WriteLine(e);
                // On failure the exception message is returned in place of the output, so callers
                // can't tell it apart from real output except by its content.
                return e.Message;
            }
        }

        //获取windows系统
        public static string GetWindowsVersion()
        {
            // Returns the Version of the first operating-system row WMI reports, or null if there
            // is none.
            ManagementObjectSearcher mos = new ManagementObjectSearcher(new SelectQuery("select *from win32_OperatingSystem"));
            foreach (ManagementObject ams in mos.Get())
            {
                return ams["Version"].ToString();
            }
            return null;
        }

        //获取windows 浏览器版本
        public static string GetMajorVersion()
        {
            // Creates a WinForms WebBrowser control only to read its version, so the call must run
            // on an STA thread, as that control requires.
            WebBrowser w = new WebBrowser();
            return w.Version.Major.ToString();
        }


        /// <summary> 系统消息框 </summary>
        /// <param name="str">消息内容</param>
        /// <param name="tips">消息框的标题</param>
        /// <param name="type">消息框按钮显示模式</param>
        /// <returns></returns>
        public static MessageBoxResult ShowMessage(string str, string tips = null, MessageBoxButton type = MessageBoxButton.OK)
        {
            // Only the message text and button mode are passed on to MessageBoxModule.
            return MessageBoxModule.ShowMessage(str, type);
        }

        //获取newSeed
        public static int GetNewSeed()
        {
            // Four bytes from the cryptographic generator become an int seed, which may be
            // negative, so that many Random instances created in quick succession still get
            // different seeds.
            byte[] bytes = new byte[4];
            var rng = new RNGCryptoServiceProvider();
            rng.GetBytes(bytes);
            return BitConverter.ToInt32(bytes, 0);
        }

        /// <summary>
        /// Builds the string from len calls to GetChar; zero or a negative len gives "".
        /// </summary>
        public static string GerRandomString(int len)
        {
            string findchars = string.Empty;
            for (int i = 0; i < len; i++)
            {
                string tmp = GetChar();
                findchars += tmp;
            }
            return findchars;
        }

        public static string GetChar()
        {
            // Draws from 0 to 122. Values 0 to 9 return that digit, 97 to 122 return the letter
            // 'a' to 'z', and anything else retries through recursion. For example 100 gives "d"
            // and 50 triggers another draw. Digits therefore make up about 10 of every 36 accepted
            // characters.
            int num = new Random(Utils.GetNewSeed()).Next(0, 123);
            if (num < 10)
            {
                return num.ToString();
            }
            else
            {
                char tmpChar = (char)num;
                if (char.IsLower(tmpChar))
                    return tmpChar.ToString();
                else
                {
                    return GetChar();
                }
            }

        }

        public static void SaveAccount(string name, string account, string password)
        {
            // Saving happens only when Define.SDK_ID equals the test or norvefen value of
            // SDK_ID_ENUM; otherwise the method returns without writing.
            if (Define.SDK_ID != (int)SDK_ID_ENUM.test && Define.SDK_ID != (int)SDK_ID_ENUM.norvefen)
            {
                return;
            }
            // The file is created or appended on the desktop under the given name. Each call adds
            // an account line and a password line, and errors are ignored.
            string savePath = Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.DesktopDirectory), name);
            try
            {
                FileStream fs;
                if (File.Exists(savePath))
                {
                    fs = new FileStream(savePath, FileMode.Append, FileAccess.Write);
                }
                else
                {
                    fs = new FileStream(savePath, FileMode.Create, FileAccess.Write);
                }

                StreamWriter m_streamWriter = new StreamWriter(fs);

                m_streamWriter.WriteLine("账号 " + account);
                // The password is written as a DPAPI-protected Base64 blob, which only the same
                // Windows user can read back with UnprotectPassword.
                m_streamWriter.WriteLine("密码 " + ProtectPassword(password));


                m_streamWriter.Close();
                fs.Close();
            }
            catch (Exception)
            {
            }
        }

        /// <summary> 用当前 Windows 用户的数据保护(DPAPI)加密密码，返回 Base64 </summary>
        public static string ProtectPassword(string password)
        {
            // Null or empty passwords come back unchanged rather than being encrypted.
            if (password == null || password.Length < 1)
            {
                return password;
            }
            return Convert.ToBase64String(ProtectedData.Protect(Encoding.UTF8.GetBytes(password), null, DataProtectionScope.CurrentUser));
        }

        /// <summary> 还原 ProtectPassword 的结果；以前以明文保存的密码原样返回 </summary>
        public static string UnprotectPassword(string text)
        {
            try
            {
                // If the text is not Base64 or not a DPAPI blob for this user, decoding throws and
                // the input is returned as is. This is how plain-text passwords pass through
                // unchanged.
                return Encoding.UTF8.GetString(ProtectedData.Unprotect(Convert.FromBase64String(text), null, DataProtectionScope.CurrentUser));
            }
            catch (Exception)
            {
                return text;
            }
        }

        public static JArray GetHttpJson(string str)
        {
            // Always returns an array: a JSON array is returned as parsed, and any other JSON
            // value is wrapped, e.g. {"a":1} becomes [{"a":1}]. Invalid JSON throws from the first
            // parse.
            object o = JsonConvert.DeserializeObject(str);
            JArray jArr = new JArray();
            if (o is JArray)
            {
                jArr = JsonConvert.DeserializeObject<JArray>(str);
            }
            else
            {
                jArr = JsonConvert.DeserializeObject<JArray>("[" + str + "]");
            }
            return jArr;
        }

        //用户名检查
        public static bool CheckAccountFormat(string str)
        {
            //英文大小写和数字下划线
            var regex = new Regex("^[0-9a-zA-Z_]+$");
            // Requires at least one character, all ASCII letters, digits or underscore; an empty
            // string fails.
            return regex.IsMatch(str);
        }

        //密码检查
        public static bool CheckPasswordFormat(string str)
        {
            //英文大小写和数字
            var regex = new Regex("^[0-9a-zA-Z]+$");
            // Same as the account rule but without the underscore.
            return regex.IsMatch(str);
        }

        //用户名格式检查[匹配a-zA-Z0-9_字符，以a-zA-Z开头]
        public static bool CheckRegistAccountFormat(string str)
        {
            // Needs at least two characters, and the first must be an ASCII letter.
            var regex = new Regex(@"^[a-zA-Z]\w+$");
            return regex.IsMatch(str);
        }

        //从参数或者名字查找部署参数[1:所有参数2:最后一个参数3:最后两个参数...]
        public static List<string> GetInstallParams(string installName = "", string cmdParam = "", int count = 1)
        {
            // Command line first: every space-separated token after the first one containing
            // ".exe" is split on "_" and added. For example "C:\\g\\run.exe a_b c" gives [a, b,
            // c]. The .exe token itself is not included, because the flag is set only after it is
            // checked.
            List<string> paramArr = new List<string>();
            if (cmdParam != null && cmdParam.Length > 0)
            {
                string[] arr = cmdParam.Split(' ');
                int len = arr.Length;
                if (len > 1)
                {
                    bool isPaser = false;
                    for (int i = 0; i < len; i++)
                    {
                        if (arr[i].Length > 0)
                        {
                            if (isPaser)
                            {
                                string[] tmpArr = arr[i].Split('_');
                                if (tmpArr.Length > 0)
                                {
                                    foreach (string str in tmpArr)
                                    {
                                        paramArr.Add(str);
                                    }
                                }
                            }
                            if (arr[i].IndexOf(".exe") >= 0)
                            {
                                isPaser = true;
                            }
                        }
                    }
                }
            }
            // Fewer values than count means the command-line result is discarded, so the install
            // name gets a chance.
            if (paramArr.Count < count)
            {
                paramArr.Clear();
            }

            // Install-name fallback: drops ".exe" and spaces, splits on "_", and keeps everything
            // after the first part. For example "setup_12_34.exe" gives [12, 34].
            if (paramArr.Count == 0 && installName != null && installName.Length > 0)
            {
                string[] arr = installName.Replace(".exe", "").Replace(" ", "").Split('_');
                int len = arr.Length;
                if (len > 1)
                {
                    for (int i = 1; i < len; i++)
                    {
                        paramArr.Add(arr[i]);
                    }
                }
            }
            // If neither source yields count values, the result is an empty list.
            if (paramArr.Count < count)
            {
                paramArr.Clear();
            }
            return paramArr;
        }

        public static string GetLauncherBgPath()
        {
            // getGamePath already ends in a backslash, so the result contains a doubled separator
            // before img; Windows path handling accepts it.
            return  getGamePath() + "\\img\\bg\\";
        }

        public static JObject ParseParam(string str)
        {
            // Null or empty input returns null, not an empty object, so callers must check for
            // null.
            if (str == null || str.Length < 1)
            {
                return null;
            }
            JObject jObj = new JObject();
            try
            {

                string[] arr = str.Split('&');
                foreach (string item in arr)
                {
                    if (item.IndexOf("=") >= 0)
                    {
                        // Splits only at the first "=", so values can contain "=". For example
                        // "a=1&b=x=y&c" gives {a:"1", b:"x=y"}; c has no "=" and is skipped.
                        // Repeated keys keep the last value, and values are not URL-decoded.
                        string[] paramArr = item.Split(new char[] { '=' }, 2);
                        if (paramArr != null && paramArr.Length > 0)
                        {
                            var key = paramArr[0];
                            if (key != null && key.Length > 0 && paramArr[1] != null)
                            {
                                jObj[key] = paramArr[1];
                            }
                        }
                    }
                }
            }
            catch (Exception) { }
            return jObj;
        }

        public static string GetGameDirectoryName(string gameId)
        {
            // The same folder name is returned for every gameId, so all per-game paths above point
            // into one directory.
            return "mod_torvilix";
        }

    }
}
