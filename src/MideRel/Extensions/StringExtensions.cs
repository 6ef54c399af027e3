using System;
using System.Text;

namespace MideRel.Extensions
{
    public static class StringExtensions
    {
        public static bool IsNullOrEmpty(this string value)
        {
            return string.IsNullOrEmpty(value);
        }

        // The UTF-8 bytes of the string in Base64.
        public static string EncodeTo64(this string value)
        {
            return value == null ? null : Convert.ToBase64String(Encoding.UTF8.GetBytes(value));
        }
    }
}
