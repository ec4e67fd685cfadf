using Newtonsoft.Json;

namespace CyvoLin
{
    /// <summary>
    /// Media view report to the CRM service.
    /// </summary>
    public class RequestAnswerCRM
    {
        public string type;
        [JsonProperty("campaignId ")]
        public string campaignId;
        public string mediaId;
        public double startDate;
        public double endDate;

        public string Serialization(RequestAnswerCRM Message)
        {
            return JsonConvert.SerializeObject(Message);
        }
    }
}
