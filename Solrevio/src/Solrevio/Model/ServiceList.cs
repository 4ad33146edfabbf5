/*
 * Reads a JSON file that lists worker nodes, each with host, port, label, protocol version and the
 * services (ID and CAD version) it offers.
 */
using Newtonsoft.Json;
using System;
using System.IO;

namespace Solrevio.Model
{
    public class ServiceList
    {
        /// <summary>
        /// Any failure, such as a missing file or malformed JSON, is written to the console and
        /// null is returned.
        /// </summary>
        public static ServiceList Deserialize(string serviceListPath)
        {
            ServiceList serviceList = null;

            try
            {
                serviceList = JsonConvert.DeserializeObject<ServiceList>(File.ReadAllText(serviceListPath));
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
            }

            return serviceList;
        }

        /// <summary>
        /// Json.NET leaves this null when the key is absent from the file.
        /// </summary>
        [JsonProperty("WorkerNodeList")]
        public WorkerNode[] WorkerNodes { get; set; }

        public class WorkerNode
        {
            [JsonProperty("Host")]
            public string Host { get; set; }

            [JsonProperty("Port")]
            public int Port { get; set; }

            [JsonProperty("Label")]
            public string Label { get; set; }

            [JsonProperty("ProtocolVersion")]
            public int ProtocolVersion { get; set; }

            [JsonProperty("ServiceList")]
            public Service[] Services { get; set; }
        }

        public class Service
        {
            [JsonProperty("ServiceId")]
            public string ServiceId { get; set; }

            [JsonProperty("CadVersion")]
            public string CadVersion { get; set; }
        }
    }
}
