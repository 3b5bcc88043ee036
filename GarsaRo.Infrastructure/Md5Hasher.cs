using System.Security.Cryptography;
using System.Text;

namespace GarsaRo.Infrastructure
{
    /// <summary>
    /// MD5 of a string's UTF-8 bytes in lower-case hex, the form of the device header and of the
    /// SIP instance id.
    /// </summary>
    public static class Md5Hasher
    {
        /// <summary>
        /// Formats the 32-character hex digest in 8-4-4-4-12 groups. For example,
        /// "0123456789abcdef0123456789abcdef" becomes "01234567-89ab-cdef-0123-456789abcdef".
        /// </summary>
        public static string getHashFormated(string input)
        {
            string mdHash = getHash(input);
            return mdHash.Substring(0, 8) + "-" + mdHash.Substring(8, 4) + "-" + mdHash.Substring(12, 4) + "-" + mdHash.Substring(16, 4) + "-" + mdHash.Substring(20, 12);
        }

        private static string getHash(string input)
        {
            using (MD5 md5Hash = MD5.Create())
            {
                byte[] data = md5Hash.ComputeHash(Encoding.UTF8.GetBytes(input));

                // "x2" gives two lowercase hex digits per byte, zero-padded, so 16 bytes give 32
                // characters.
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
