/*
 * Re-decodes the string's Encoding.Default bytes as UTF-8; null, empty or whitespace-only input is
 * returned unchanged.
 */
using System.Text;

namespace Belretec.Dalretro.Domain.AGM
{
    public static class UTF8EncodingExtension
    {
        public static string ToUtf8(this string value)
        {
            if (string.IsNullOrWhiteSpace(value)) return value;

            byte[] bytes = Encoding.Default.GetBytes(value);
            string utf8 = Encoding.UTF8.GetString(bytes);
            return utf8;
        }
    }
}
