/*
 * Immutable outcome of a media upload: the result, serialized by enum member name, plus the
 * filename and a message text, which ReportFinish fills from its errorMessage.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace PelriVel.SingleApp
{
    public class FinishMediaMessage
    {
        [JsonConverter(typeof(StringEnumConverter))]
        public DataUploadResult Result { get; }

        public string Message { get; }

        public string Filename { get; }

        public FinishMediaMessage(DataUploadResult result, string filename, string message)
        {
            this.Result = result;
            Filename = filename;
            Message = message;
        }
    }
}
