// Stands in for the Xxtea library, which no package registry serves here.
// Only the member the launcher calls: XXTEA (corrected block TEA) encryption of a UTF-8 string.
using System;
using System.Text;

namespace Xxtea
{
    public static class XXTEA
    {
        private const uint Delta = 0x9E3779B9;

        /// <summary>
        /// 加密：数据按小端32位字补零，末尾追加字节长度；密钥取前16字节，不足补零
        /// </summary>
        public static byte[] Encrypt(string data, string key)
        {
            byte[] dataBytes = Encoding.UTF8.GetBytes(data);
            if (dataBytes.Length == 0)
            {
                return new byte[0];
            }
            byte[] keyBytes = new byte[16];
            byte[] rawKey = Encoding.UTF8.GetBytes(key);
            Array.Copy(rawKey, keyBytes, Math.Min(rawKey.Length, keyBytes.Length));

            uint[] v = ToWords(dataBytes, (dataBytes.Length + 3) / 4 + 1);
            v[v.Length - 1] = (uint)dataBytes.Length;
            uint[] k = ToWords(keyBytes, 4);

            int n = v.Length;
            uint z = v[n - 1];
            uint sum = 0;
            for (int rounds = 6 + 52 / n; rounds > 0; rounds--)
            {
                sum += Delta;
                uint e = (sum >> 2) & 3;
                for (int p = 0; p < n; p++)
                {
                    uint y = v[(p + 1) % n];
                    uint mx = (((z >> 5) ^ (y << 2)) + ((y >> 3) ^ (z << 4))) ^ ((sum ^ y) + (k[(p & 3) ^ e] ^ z));
                    z = v[p] += mx;
                }
            }

            byte[] result = new byte[n * 4];
            for (int i = 0; i < result.Length; i++)
            {
                result[i] = (byte)(v[i >> 2] >> ((i & 3) << 3));
            }
            return result;
        }

        private static uint[] ToWords(byte[] bytes, int count)
        {
            uint[] words = new uint[count];
            for (int i = 0; i < bytes.Length; i++)
            {
                words[i >> 2] |= (uint)bytes[i] << ((i & 3) << 3);
            }
            return words;
        }
    }
}
