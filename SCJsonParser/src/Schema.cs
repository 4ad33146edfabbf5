/*
 * Defines the JSON message shapes exchanged as events: an envelope whose eventType names the
 * message and whose payload carries a typed body, plus payloads for enqueueing jobs, progress, job
 * lists, enqueue results, user settings and service info. Parser<T> turns a whole JSON string into
 * T and back, keeping the last successful result in EventInfo, and the empty subclasses at the end
 * bind it to particular events. ObjectsParser wraps any JSON in an event envelope through Parser,
 * and DictionaryParser reads a JSON object into a key/value map. Every parse and stringify method
 * here reports failure by returning false rather than throwing.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace SCJsonParser
{
    internal class FunctionParser
    {
    }

    /// <summary>
    /// Used to read only the event type before the full payload type is known.
    /// </summary>
    public class EventType
    {
        /// <summary>
        /// Default deserialization ignores properties that have no member here, so any event JSON,
        /// payload included, fits this type.
        /// </summary>
        [JsonProperty("eventType")]
        public string Type { get; set; }
    }

    /// <summary>
    /// Common envelope: "eventType" names the message and "payload" carries its body.
    /// </summary>
    public class Event<T>
    {
        [JsonProperty("eventType")]
        public string Type { get; set; }

        [JsonProperty("payload")]
        public T Payload { get; set; }
    }

    public class MimeType
    {
        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("extensions")]
        public string[] Extensions { get; set; }
    }

    public class Scenario
    {
        [JsonProperty("id")]
        public string ID { get; set; }

        [JsonProperty("relativePath")]
        public string RelativePath { get; set; }

        [JsonProperty("fullPath")]
        public string FullPath { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        /// <summary>
        /// Each entry names an accepted input type together with its file extensions.
        /// </summary>
        [JsonProperty("inputs")]
        public MimeType[] Inputs { get; set; }
    }

    public class ScenarioParameterSet
    {
        [JsonProperty("id")]
        public string ID { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }
    }

    public class EnqueueJobsPayload
    {
        /// <summary>
        /// One inner array per input file group of a job.
        /// </summary>
        [JsonProperty("inputFiles")]
        public string[][] InputFiles { get; set; }

        [JsonProperty("scenarioId")]
        public string ScenarioId { get; set; }

        [JsonProperty("scenarioParameterSetId")]
        public string ScenarioParameterSetId { get; set; }

        [JsonProperty("scenarioParameterSetName")]
        public string ScenarioParameterSetName { get; set; }

        [JsonProperty("outputFolder")]
        public string OutputFolder { get; set; }

        [JsonProperty("outputSubFolderAutoCreation")]
        public bool OutputSubFolderAutoCreation { get; set; }

        [JsonProperty("id")]
        public string ID { get; set; }
    }

    public class JobProgress
    {
        [JsonProperty("id")]
        public string ID { get; set; }

        [JsonProperty("progress")]
        public int Progress { get; set; }

        [JsonProperty("status")]
        public string Status { get; set; }

        [JsonProperty("outputFolder")]
        public string OutputFolder { get; set; }

        [JsonProperty("workFolder")]
        public string WorkFolder { get; set; }

        /// <summary>
        /// Start and end times stay as raw strings, so no date format is checked when parsing.
        /// </summary>
        [JsonProperty("startTime")]
        public string StartTime { get; set; }

        [JsonProperty("endTime")]
        public string EndTime { get; set; }

        [JsonProperty("scenarioParameterSetName")]
        public string ScenarioParameterSetName { get; set; }
    }

    public class ProgressPayload
    {
        [JsonProperty("jobs")]
        public JobProgress[] Jobs { get; set; }
    }

    public class JobList
    {
        [JsonProperty("id")]
        public string ID { get; set; }

        /// <summary>
        /// A seqid absent from the JSON leaves this at 0.
        /// </summary>
        [JsonProperty("seqid")]
        public int SeqID { get; set; }

        [JsonProperty("progress")]
        public int Progress { get; set; }

        [JsonProperty("status")]
        public string Status { get; set; }

        [JsonProperty("outputFolder")]
        public string OutputFolder { get; set; }

        [JsonProperty("workFolder")]
        public string WorkFolder { get; set; }

        [JsonProperty("startTime")]
        public string StartTime { get; set; }

        [JsonProperty("endTime")]
        public string EndTime { get; set; }

        /// <summary>
        /// Unlike EnqueueJobsPayload.InputFiles, this is a flat list with no grouping.
        /// </summary>
        [JsonProperty("inputFiles")]
        public string[] InputFiles { get; set; }

        /// <summary>
        /// Holds the full scenario object nested in each job entry.
        /// </summary>
        [JsonProperty("scenario")]
        public Scenario ScenarioInfo { get; set; }

        [JsonProperty("scenarioParameterSetName")]
        public string ScenarioParameterSetName { get; set; }
    }

    public class JobListPayload
    {
        [JsonProperty("jobs")]
        public JobList[] Jobs { get; set; }
    }

    public class JobId
    {
        [JsonProperty("id")]
        public string ID { get; set; }

        [JsonProperty("seqid")]
        public int SeqID { get; set; }
    }

    public class EnqueueJobsResultPayload
    {
        [JsonProperty("jobIdList")]
        public JobId[] JobIdList { get; set; }

        [JsonProperty("enqueueJobsInfoId")]
        public string EnqueueJobsInfoId { get; set; }

        /// <summary>
        /// Each inner array is one error entry; its layout is set by the sender.
        /// </summary>
        [JsonProperty("error")]
        public string[][] Error { get; set; }
    }

    public class DictionaryParser
    {
        /// <summary>
        /// Only a top-level JSON object succeeds; an array or scalar fails conversion and is
        /// caught, and nested objects or arrays come back as JObject or JArray values rather than
        /// further dictionaries.
        /// </summary>
        public static bool Parse(string json, out Dictionary<string, object> result)
        {
            result = null;

            try
            {
                var dictionaryJson = JsonConvert.DeserializeObject<Dictionary<string, object>>(json);

                // A JSON null literal deserializes to null, which counts as failure so callers
                // never get a null map with true.
                if (dictionaryJson == null)
                {
                    return false;
                }

                result = dictionaryJson;
            }
            catch
            {
                return false;
            }

            return true;
        }
    }

    public class ObjectsParser
    {
        /// <summary>
        /// Wraps arbitrary JSON as the payload of an event of the given type, re-serialized.
        /// </summary>
        public static bool Stringify(string type, string inputJson, out string outputJson)
        {
            // The out parameter is set first so every return path leaves it defined, null on
            // failure.
            outputJson = null;

            try
            {
                // Deserializing to object yields a JObject or JArray for structured input, or a
                // plain value for a scalar, and these serialize back to the same shape.
                var obj = JsonConvert.DeserializeObject<object>(inputJson);

                // A JSON "null" input is rejected rather than sent as an empty payload.
                if (obj == null)
                {
                    return false;
                }

                // Using object as the payload type lets any JSON shape be carried under the given
                // eventType.
                var parser = new Parser<Event<object>>();
                parser.EventInfo = new Event<object>();
                parser.EventInfo.Type = type;
                parser.EventInfo.Payload = obj;

                // The result is Parser's; past this point failure comes only from serialization
                // throwing.
                return parser.Stringify(out outputJson);
            }
            catch
            {
                return false;
            }
        }
    }

    public class ServerSettings
    {
        /// <summary>
        /// Port is a string here but an int in ServiceInfoPayload, so the two host/port shapes do
        /// not share a type.
        /// </summary>
        [JsonProperty("host")]
        public string HostName;

        [JsonProperty("port")]
        public string Port;
    }

    public class ScenarioFolder
    {
        [JsonProperty("path")]
        public string Path;
        
        [JsonProperty("label")]
        public string Label;
    }

    public class UserSettingsPayload
    {
        [JsonProperty("licenseFile")]
        public string LicenseFile;

        [JsonProperty("workFolder")]
        public string WorkFolder;

        [JsonProperty("scenarioFolders")]
        public ScenarioFolder[] ScenarioFolderList;

        [JsonProperty("appType")]
        public int appType;

        [JsonProperty("workerNodes")]
        public ServerSettings[] WorkerNodeList;

        [JsonProperty("componentTimeout")]
        public int Timeout;

        [JsonProperty("isAutoDeleteWorkFolder")]
        public bool IsAutoDeleteWorkFolder;

        [JsonProperty("autoDeleteWorkFolderDays")]
        public int AutoDeleteWorkFolderDays;
    }

    public class WriteUserSettingsPayload
    {
        [JsonProperty("userSettings")]
        public UserSettingsPayload UserSettings;

        [JsonProperty("forceUpdate")]
        public bool ForceUpdate;
    }

    public class ServiceInfoPayload
    {
        [JsonProperty("serviceId")]
        public string ServiceId;

        [JsonProperty("version")]
        public string Version;

        [JsonProperty("host")]
        public string HostName;

        [JsonProperty("port")]
        public int Port;

        [JsonProperty("label")]
        public string Label;
    }

    /// <summary>
    /// On a failed Parse EventInfo keeps its old value.
    /// </summary>
    public class Parser<T>
    {
        /// <summary>
        /// EventInfo is replaced only on success. Unknown properties are ignored and missing ones
        /// keep their defaults, so JSON for a different event can still parse into a mostly empty
        /// object and return true.
        /// </summary>
        public bool Parse(string json)
        {
            try
            {
                var e = JsonConvert.DeserializeObject<T>(json);

                // A JSON null literal is treated as failure so EventInfo is never overwritten with
                // null.
                if (e == null)
                {
                    return false;
                }

                EventInfo = e;
            }
            catch
            {
                return false;
            }

            return true;
        }

        public bool Stringify(out string json)
        {
            json = null;

            // Nothing set means nothing to send, so return false without serializing.
            if (EventInfo == null)
            {
                return false;
            }

            try
            {
                // Default settings apply: property names come from the JsonProperty attributes and
                // null members are written as null.
                json = JsonConvert.SerializeObject(EventInfo);
            }
            catch
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Shared state between the two methods: set it directly or through Parse before calling
        /// Stringify, which fails while it is null.
        /// </summary>
        public T EventInfo { get; set; }
    }


    /// <summary>
    /// These close Event over a specific payload and add no members, so each JSON shape has a
    /// concrete type name.
    /// </summary>
    public class EnqueueJobs : Event<EnqueueJobsPayload>
    {

    }

    public class SendProgress : Event<ProgressPayload>
    {

    }

    /// <summary>
    /// The payload is a bare array of job id strings.
    /// </summary>
    public class JobIDs : Event<string[]>
    {

    }

    /// <summary>
    /// The payload is a single string.
    /// </summary>
    public class StringResources : Event<string>
    {

    }

    public class EnqueueJobsResult : Event<EnqueueJobsResultPayload>
    {

    }

    /// <summary>
    /// Each parser binds Parser to one event type, so Parse fills EventInfo with that event and
    /// Stringify writes it back.
    /// </summary>
    public class EnqueueJobsParser : Parser<EnqueueJobs>
    {

    }

    public class JobIDsParser : Parser<JobIDs>
    {

    }

    public class StringResourcesParser : Parser<StringResources>
    {

    }
}
