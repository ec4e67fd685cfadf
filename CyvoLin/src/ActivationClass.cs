using Newtonsoft.Json;

namespace CyvoLin
{
    /// <summary>
    /// Activation data (Wi-Fi and e-mail) passed between the CRM service and the wall's devices.
    /// </summary>
    public class ActivationClass
    {
        public class ActivationConfigClass
        {
            public string Ssid;
            public string Password;
            public string Email;
        }

        public ActivationConfigClass ActivationConfig = new ActivationConfigClass();

        public string GetJSON_String(ActivationConfigClass Config)
        {
            return JsonConvert.SerializeObject(Config);
        }

        public ActivationConfigClass GetJSON_Object(string Json)
        {
            return JsonConvert.DeserializeObject<ActivationConfigClass>(Json);
        }
    }
}
