/*
 * Immutable JSON request carrying key and IV strings under the keys key and iv to start an
 * encrypted session.
 */
namespace PelriVel.Webpage
{
    using Newtonsoft.Json;

    public class StartEncryptedSessionRequest
    {
        public StartEncryptedSessionRequest(string key, string iv)
        {
            this.Key = key;
            this.Iv = iv;
        }
        
        [JsonProperty("key")]
        public string Key { get; }
        
        [JsonProperty("iv")]
        public string Iv { get; }
    }
}
