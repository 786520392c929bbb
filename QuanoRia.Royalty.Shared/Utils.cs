/*
 * Helpers for a UTF-8 Base64 round trip and for readable byte sizes.
 */
using System.Text;

namespace QuanoRia.Royalty.Shared
{
    public static class Utils
    {
        public static string Base64Encode(string plainText)
        {
            return Convert.ToBase64String(Encoding.UTF8.GetBytes(plainText));
        }

        public static string Base64Decode(string base64EncodedData)
        {
            // Convert.FromBase64String throws FormatException on input that is not valid Base64.
            return Encoding.UTF8.GetString(Convert.FromBase64String(base64EncodedData));
        }

        /// <summary>
        /// Readable size, e.g. 1536 gives "1.5 KB".
        /// </summary>
        public static string BytesToString(long byteCount)
        {
            string[] suffixes = { "B", "KB", "MB", "GB", "TB" };
            // Zero returns early because Math.Log(0) is negative infinity, which Convert.ToInt32
            // rejects.
            if (byteCount == 0)
                return "0 " + suffixes[0];
            long bytes = Math.Abs(byteCount);
            // Log base 1024 picks the unit. For 1536 it is about 1.06, which floors to 1, so KB
            // and 1536/1024 = 1.5. Min caps anything beyond TB at TB.
            int place = Math.Min(suffixes.Length - 1, Convert.ToInt32(Math.Floor(Math.Log(bytes, 1024))));
            double num = Math.Round(bytes / Math.Pow(1024, place), 1);
            return (Math.Sign(byteCount) * num).ToString() + " " + suffixes[place];
        }

        public static double ConvertBytesToMegabytes(long bytes)
        {
            return (bytes / 1024f) / 1024f;
        }
    }
}
