using System;

namespace iTunesAnalyze.Util
{
    /// <summary>
    /// decodes the base64 data values of the library xml
    /// </summary>
    public static class Base64Decode
    {
        public static byte[] decode(string data)
        {
            return Convert.FromBase64String(data);
        }
    }
}
