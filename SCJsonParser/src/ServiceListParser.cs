/*
 * Loads the list of Solrevio services, each with an id, version, host, port, label and type, from
 * a JSON string kept in user settings.
 */
using Newtonsoft.Json;

namespace SCJsonParser
{
    public class SolrevioService
    {
        [JsonProperty("ServiceId")]
        public string ServiceId { get; set; }

        [JsonProperty("Version")]
        public string Version { get; set; }

        [JsonProperty("HostName")]
        public string HostName { get; set; }

        [JsonProperty("Port")]
        public int Port { get; set; }

        [JsonProperty("Label")]
        public string Label { get; set; }

        [JsonProperty("Type")]
        public string Type { get; set; }
    }

    // Prepares to connect to Solrevio components on the local pc and another worker nodes.
    public class ServiceListParser
    {
        /// <summary>
        /// Returns false when the settings text deserializes to null or throws, for example when a
        /// Port value is not a number; services then stays null.
        /// </summary>
        public static bool Parse(out SolrevioService[] services)
        {
            services = null;

            try
            {
                string json = SCSettings.UserSettings.SolrevioServiceList();
                services = JsonConvert.DeserializeObject<SolrevioService[]>(json);

                if (services == null)
                {
                    return false;
                }
            }
            catch
            {
                return false;
            }

            return true;
        }
    }
}
