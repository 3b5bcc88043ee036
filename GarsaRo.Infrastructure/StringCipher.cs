using System.Security.Cryptography;
using System.Text;

namespace GarsaRo.Infrastructure
{
    public static class StringCipher
    {
        /// <summary>
        /// A file and folder name for value under key: the lower-case hex of HMAC-SHA256(key,
        /// value). The same value and key always give the same name, and the name holds only 0-9
        /// and a-f, so it is safe on every file system, case-insensitive ones included.
        /// </summary>
        public static string EncryptPath(string value, string key)
        {
            using (HMACSHA256 hmac = new HMACSHA256(Encoding.UTF8.GetBytes(key)))
            {
                byte[] data = hmac.ComputeHash(Encoding.UTF8.GetBytes(value));
                StringBuilder sBuilder = new StringBuilder();
                for (int n = 0; n < data.Length; n++)
                {
                    sBuilder.Append(data[n].ToString("x2"));
                }
                return sBuilder.ToString();
            }
        }
    }
}
