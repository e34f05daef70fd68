using System.Text;

namespace caltatra.DevTools.Cryptography
{
    public static class MD5
    {
        /// <summary>
        /// MD5 digest of the UTF-8 text, as lower-case hexadecimal text.
        /// </summary>
        public static string Encrypt(string _text)
        {
            // Null is hashed as empty text instead of throwing.
            byte[] hash = System.Security.Cryptography.MD5.HashData(Encoding.UTF8.GetBytes(_text ?? ""));
            // FromByteArray gives upper case, so it is lowered here.
            return Converter.HEXString.FromByteArray(hash).ToLowerInvariant();
        }
    }
}
