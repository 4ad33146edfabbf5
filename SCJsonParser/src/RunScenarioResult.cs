/*
 * Reads and writes the JSON result of a scenario run: an id, a success flag, a list of error codes
 * (each a service and its rc) and a list of error messages. Parse opens a result file and hands
 * its text to ParseString, which deserializes it. Stringify produces the same document.
 */
using System.IO;
using Newtonsoft.Json;

namespace SCJsonParser
{
    public class ErrorCode
    {
        [JsonProperty("service")]
        public string Service { get; set; }

        [JsonProperty("rc")]
        public int rc { get; set; }
    }

    public class RunScenarioResult
    {
        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("succeeded")]
        public bool Succeeded { get; set; }

        [JsonProperty("error_code_list")]
        public ErrorCode[] ErrorCodeList { get; set; }

        [JsonProperty("error_message_list")]
        public string[] ErrorMessageList { get; set; }
    }

    public class RunScenarioResultParser
    {
        /// <summary>
        /// Returns false only when the file cannot be opened or read. ParseString catches its own
        /// errors, so a document that does not deserialize still gives true here, with succeeded
        /// false and both lists null.
        /// </summary>
        public static bool Parse(string jsonFile, out bool succeeded, out ErrorCode[] error_code, out string[] error_message)
        {
            succeeded = false;
            error_code = null;
            error_message = null;

            try
            {
                // FileShare.ReadWrite allows reading while the writer still holds the file open.
                using (var sr = new StreamReader(new FileStream(jsonFile,FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
                {
                    var json = sr.ReadToEnd();

                    string id = null;
                    ParseString(json, out id, out succeeded, out error_code, out error_message);
                }
            }
            catch
            {
                return false;
            }

            return true;
        }

        // Parses the result(json format string) from job manager
        public static bool ParseString(string json, out string id, out bool succeeded, out ErrorCode[] error_code, out string[] error_message)
        {
            id = null;
            succeeded = false;
            error_code = null;
            error_message = null;

            try
            {
                var info = JsonConvert.DeserializeObject<RunScenarioResult>(json);

                if (info == null)
                {
                    return false;
                }

                id = info.Id;
                // A missing "succeeded" key deserializes as false, so its absence reads as
                // failure.
                succeeded = info.Succeeded;
                error_code = info.ErrorCodeList;
                error_message = info.ErrorMessageList;
            }
            catch
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// The arrays are stored as given, so null lists serialize as JSON null rather than as
        /// empty arrays.
        /// </summary>
        public static bool Stringify(string id, bool succeeded, ErrorCode[] error_code, string[] error_message, out string json)
        {
            json = null;

            try
            {
                var info = new RunScenarioResult();
                info.Id = id;
                info.Succeeded = succeeded;
                info.ErrorCodeList = error_code;
                info.ErrorMessageList = error_message;

                json = JsonConvert.SerializeObject(info);
            }
            catch
            {
                return false;
            }

            return true;
        }
    }
}
