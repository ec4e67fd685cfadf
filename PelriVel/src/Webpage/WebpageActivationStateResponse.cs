/*
 * Immutable JSON response reporting whether activation has happened, serialized under the key
 * isActivated.
 */
namespace PelriVel.Webpage
{
    using Newtonsoft.Json;

    public class WebpageActivationStateResponse
    {
        public WebpageActivationStateResponse(bool isActivated)
        {
            this.IsActivated = isActivated;
        }

        [JsonProperty("isActivated")]
        public bool IsActivated { get; }
    }
}
