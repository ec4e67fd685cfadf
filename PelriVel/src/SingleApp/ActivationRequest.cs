/*
 * Immutable JSON payload carrying one email address; the constructor throws on null, and
 * Newtonsoft rejects a payload whose email is missing or null.
 */
namespace PelriVel.SingleApp
{
    using Newtonsoft.Json;

    public sealed class ActivationRequest
    {
        public ActivationRequest(string email)
        {
            this.Email = email ?? throw new System.ArgumentNullException(nameof(email));
        }
        
        [JsonProperty(Required = Required.Always)]
        public string Email { get; }
    }
}
