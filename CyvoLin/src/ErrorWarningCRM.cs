using Newtonsoft.Json;

namespace CyvoLin
{
    /// <summary>
    /// Message to and from the CRM service, one JSON object a line: {type, code, text, date, value}.
    /// </summary>
    public class ErrorWarningCRM
    {
        public string type;
        public int code;
        public string text;
        public double date;
        public string value;

        public string Serialization(ErrorWarningCRM Message)
        {
            return JsonConvert.SerializeObject(Message);
        }

        public object DeSerialization(string Message)
        {
            return JsonConvert.DeserializeObject<ErrorWarningCRM>(Message);
        }
    }
}
