/*
 * Reads a JSON web token to get its validity window and its FirstName and LastName claims. If the
 * token can't be read, both times are set to DateTime.MinValue, so IsValid is false.
 */
using System;
using Microsoft.IdentityModel.JsonWebTokens;
using Microsoft.IdentityModel.Tokens;

namespace TELIDUploadCloud_WPF.Helpers
{
    internal class TokenDetails
    {
        public string FirstName { get; private set; } = null;
        public string LastName { get; private set; } = null;
        public DateTime ValidFrom { get; private set; }
        public DateTime ValidUntil { get; private set; }
        /// <summary>
        /// True only while ValidFrom &lt;= now &lt; ValidUntil, with now taken in UTC.
        /// </summary>
        public bool IsValid { get { return (ValidFrom.CompareTo(DateTime.UtcNow) <= 0 && ValidUntil.CompareTo(DateTime.UtcNow) > 0); } }

        public TokenDetails(string tokenStr)
        {
            try
            {
                JsonWebToken token = new JsonWebTokenHandler().ReadJsonWebToken(tokenStr);
                ValidUntil = token.ValidTo;
                ValidFrom = token.ValidFrom; ;
                // Claim types must match exactly. A missing claim leaves its name null, and a
                // repeated claim keeps its last value.
                foreach (var item in token.Claims)
                {
                    if (item.Type == "FirstName")
                    {
                        FirstName = item.Value;
                    }
                    if (item.Type == "LastName")
                    {
                        LastName = item.Value;
                    }
                }
            }
            catch (Exception ex)
            {
                caltatra.DevTools.Tracer.WriteLine("Exception");
                caltatra.DevTools.Tracer.WriteLine(ex.ToString());
                caltatra.DevTools.Tracer.WriteLine(ex.StackTrace);
                ValidFrom = DateTime.MinValue;
                ValidUntil = DateTime.MinValue;
            }
        }
    }
}
