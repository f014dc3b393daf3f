/*
 * Reads and writes values in an INI file through the Windows kernel32 profile-string functions,
 * and acts only on a file that already exists.
 */
using System.Runtime.InteropServices;
using System.IO;
using System.Text;

namespace VelleLio
{
    public static class IniFileUtils
    {
        [DllImport("kernel32")]
        private static extern long WritePrivateProfileString(string section, string key, string val, string filepath);//文件写入  

        [DllImport("kernel32")]
        private static extern int GetPrivateProfileString(string section, string key, string def, StringBuilder retval, int size, string filePath);//文档读取  

        /// <summary>
        /// When path does not exist, nothing is written and no file is created.
        /// </summary>
        public static void WriteContentValue(string section, string key, string value, string path)
        {
            if (File.Exists(path))
                WritePrivateProfileString(section, key, value, path);
        }
        /// <summary>
        /// Returns an empty string when the file or key is missing. Values longer than 1023
        /// characters come back truncated by the 1024-character buffer.
        /// </summary>
        public static string ReadContentValue(string Section, string key, string path)
        {
            StringBuilder stringBuilder = new StringBuilder(1024);
            if (File.Exists(path))
                GetPrivateProfileString(Section, key, "", stringBuilder, 1024, path);
            return stringBuilder.ToString();
        }
    }
}
