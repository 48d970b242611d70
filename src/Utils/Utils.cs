using System.Security.Cryptography;
using System.Text;

namespace MivaTia.PrimeHandle.Utils
{
    /// <summary>
    /// Helper functions
    /// </summary>
    public class Utils
    {
        /// <summary>
        /// Gets the MD5 sum of a string
        /// </summary>
        /// <param name="s">the string, hashed as UTF-8</param>
        /// <returns>the MD5 sum as hex digits</returns>
        public static string GetMd5Sum(string s)
        {
            byte[] hash = MD5.HashData(Encoding.UTF8.GetBytes(s));
            StringBuilder sb = new StringBuilder();
            foreach (byte b in hash)
            {
                sb.Append(b.ToString("x2"));
            }
            return sb.ToString();
        }
    }
}
