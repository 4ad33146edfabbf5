/*
 * Converts the log, custom component and definition directories for starting a service to and from
 * a three-key JSON object.
 */
using Newtonsoft.Json;

namespace SCJsonParser
{
    public class StartServiceInfo
    {
        [JsonProperty("LogDirectory")]
        public string LogDirectory { get; set; }

        [JsonProperty("CustomComponentDirectory")]
        public string CustomComponentDirectory { get; set; }

        /// <summary>
        /// Both methods use the key spelled "DefinitiontDirectory", so any other reader or writer
        /// of this JSON must use the same spelling.
        /// </summary>
        [JsonProperty("DefinitiontDirectory")]
        public string DefinitiontDirectory { get; set; }
    }

    public static class StartServiceParser
    {
        public static bool Stringify(string logDir, string customComponentDir, string definitionDir, out string json)
        {
            json = null;
            var info = new StartServiceInfo { LogDirectory = logDir, CustomComponentDirectory = customComponentDir, DefinitiontDirectory = definitionDir };
            
            try
            {
                json = JsonConvert.SerializeObject(info);
            }
            catch
            {
                return false;
            }

            // Also fails if serialization produced null or an empty string.
            return (!string.IsNullOrEmpty(json));
        }

        public static bool Parse(string json, out string logDir, out string customComponentDir, out string definitionDir)
        {
            logDir = null;
            customComponentDir = null;
            definitionDir = null;

            try
            {
                // Missing keys leave their out values null. Only a null document or a
                // deserialization error returns false.
                var info = JsonConvert.DeserializeObject<StartServiceInfo>(json);

                if (info == null)
                {
                    return false;
                }

                logDir = info.LogDirectory;
                customComponentDir = info.CustomComponentDirectory;
                definitionDir = info.DefinitiontDirectory;
            }
            catch
            {
                return false;
            }

            return true;
        }
    }
}
