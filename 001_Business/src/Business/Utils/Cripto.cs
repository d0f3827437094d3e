/*
 * Reversible hex encoding by XOR. Text becomes UTF-8 bytes, each byte is XORed with the keyword
 * bytes repeated in turn, and each result is written as two uppercase hex digits. Decoding
 * reverses the steps, null text stays null, and an empty or null keyword is replaced by a single
 * space.
 */
using System;
using System.Linq;
using System.Text;

namespace Business.Utils
{
    public static class Cripto
    {
        public static string XoftEncode(string text, string keyword)
        {
            if (text == null)
            {
                return null;
            }

            byte[] bytes = Xor(Encoding.UTF8.GetBytes(text), keyword);
            return string.Concat(bytes.Select(b => b.ToString("X2")));
        }

        public static string XoftDecode(string text, string keyword)
        {
            if (text == null)
            {
                return null;
            }

            // Only text.Length / 2 pairs are read, so an odd trailing digit is ignored.
            byte[] bytes = Enumerable.Range(0, text.Length / 2).Select(i => Convert.ToByte(text.Substring(i * 2, 2), 16)).ToArray();
            return Encoding.UTF8.GetString(Xor(bytes, keyword));
        }

        private static byte[] Xor(byte[] bytes, string keyword)
        {
            byte[] key = Encoding.UTF8.GetBytes(string.IsNullOrEmpty(keyword) ? " " : keyword);
            // With keyword "k", the byte 0x41 becomes 0x41 ^ 0x6B = 0x2A, written "2A".
            return bytes.Select((b, i) => (byte)(b ^ key[i % key.Length])).ToArray();
        }
    }
}
