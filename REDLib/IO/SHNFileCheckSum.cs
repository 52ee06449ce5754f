using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace REDLib.IO
{
    /// <summary>The checksum the client sends for each of its data files: an MD5 hex of the file.</summary>
    public static class SHNFileCheckSum
    {
        public static string GetCheckSum(string path)
        {
            using (var md5 = MD5.Create())
            using (var stream = File.OpenRead(path))
            {
                var builder = new StringBuilder(32);
                foreach (byte b in md5.ComputeHash(stream))
                    builder.Append(b.ToString("x2"));
                return builder.ToString();
            }
        }
    }
}
