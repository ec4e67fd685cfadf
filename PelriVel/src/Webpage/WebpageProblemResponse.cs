/*
 * Immutable error response with a numeric code, a message, and a problem type written by enum name
 * under the key variant.
 */
namespace PelriVel.Webpage
{
    using Newtonsoft.Json;
    using Newtonsoft.Json.Converters;

    public class WebpageProblemResponse
    {
        public WebpageProblemResponse(int code, string message, ProblemType problemType)
        {
            this.Code = code;
            this.Message = message;
            this.ProblemType = problemType;
        }

        public int Code { get; }
        
        public string Message { get; }
        
        [JsonProperty("variant")]
        [JsonConverter(typeof(StringEnumConverter))]
        public ProblemType ProblemType { get; }
    }
}
