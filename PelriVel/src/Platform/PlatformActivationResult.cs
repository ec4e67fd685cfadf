/*
 * Result of an activation call: an app token, a code that Newtonsoft.Json reads and writes under
 * the name "code", and a settable error message.
 */
using Newtonsoft.Json;

namespace PelriVel.Platform
{
    public class PlatformActivationResult
    {
        public string AppToken { get; }

        [JsonProperty("code")]
        public string WebpageCode { get; }

        public string ErrorMessage { get; set; }

        public PlatformActivationResult(string appToken, string webpageCode, string message)
        {
            ErrorMessage = message;
            AppToken = appToken;
            WebpageCode = webpageCode;
        }
    }
}
