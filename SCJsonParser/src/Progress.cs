/*
 * Reads and writes the progress JSON exchanged with the job manager: a job id, the index of the
 * component now running and a per-component progress list. ParseString reduces that document to
 * the running component's service id and one overall percentage. Parse applies ParseString to a
 * file's contents, and Stringify builds the same shape from two arrays paired by position.
 */
using System.IO;
using Newtonsoft.Json;

namespace SCJsonParser
{
    // For progress file 
    public class ComponentProgressInfo
    {
        [JsonProperty("ServiceId")]
        public string ServiceId { get; set; }

        /// <summary>
        /// ParseString adds this to 100 points for each earlier component, so it reads as the
        /// percentage done within this component.
        /// </summary>
        [JsonProperty("Progress")]
        public int Progress { get; set; }
    }

    public class ProgressInfo
    {
        [JsonProperty("Id")]
        public string Id { get; set; }

        [JsonProperty("CurrentRunningIndex")]
        public int CurrentRunningIndex { get; set; }

        [JsonProperty("List")]
        public ComponentProgressInfo[] List { get; set; }
    }

    public class ProgressParser
    {
        public static bool Parse(string jsonFile, out string serviceid, out int progress)
        {
            serviceid = null;
            progress = 0;

            try
            {
                // FileShare.ReadWrite lets the file be opened while another process still has it
                // open for writing.
                using (var sr = new StreamReader(new FileStream(jsonFile, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
                {
                    var json = sr.ReadToEnd();

                    string id = null;
                    if (!ParseString(json, out id, out serviceid, out progress))
                    {
                        return false;
                    }

                    // A document without a ServiceId for the running component counts as failure
                    // here, though ParseString accepts it.
                    if (serviceid == null)
                    {
                        return false;
                    }
                }
            }
            catch
            {
                return false;
            }

            return true;
        }

        // Parses the progress information(json format string) from job manager
        public static bool ParseString(string json, out string id, out string serviceid, out int progress)
        {
            id = null;
            serviceid = null;
            progress = 0;

            try
            {
                var info = JsonConvert.DeserializeObject<ProgressInfo>(json);

                if (info == null)
                {
                    return false;
                }

                // A missing "List" key leaves List null, so this line throws and the catch turns
                // that into false.
                var componentLength = info.List.Length;
                if (componentLength <= 0)
                {
                    return false;
                }

                var runningIndex = info.CurrentRunningIndex;
                if (runningIndex < 0 || runningIndex >= componentLength)
                {
                    return false;
                }

                id = info.Id;

                serviceid = info.List[runningIndex].ServiceId;

                // Counts each component before the running one as 100 points, then averages over
                // all of them. With 4 components, index 2 and progress 50, (200 + 50) / 4 gives 62
                // after integer division.
                progress = runningIndex * 100 + info.List[runningIndex].Progress;
                progress = progress / componentLength;   
            }
            catch
            {
                return false;
            }

            return true;      
        }

        // Prepares the progress information(json format string) for WebAPI
        public static bool Stringify(string id, int index, string[] serviceId, int[] progress, out string json)
        {
            json = null;

            try
            {
                // Index is stored as given without a range check, so ParseString may later reject
                // the document.
                if (serviceId.Length != progress.Length)
                {
                    return false;
                }

                var info = new ProgressInfo();
                info.Id = id;
                info.CurrentRunningIndex = index;

                var infoList = new ComponentProgressInfo[serviceId.Length];
                for (int i = 0; i < serviceId.Length; i++)
                {
                    var item = new ComponentProgressInfo();
                    item.ServiceId = serviceId[i];
                    item.Progress = progress[i];

                    infoList[i] = item;
                }

                info.List = infoList;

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
