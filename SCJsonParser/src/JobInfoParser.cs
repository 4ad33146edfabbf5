/*
 * Converts a task id and an input file path to and from a small JSON object with the keys "taskid"
 * and "inputFile".
 */
using Newtonsoft.Json;

namespace SCJsonParser
{
    public class JobInfo
    {
        public JobInfo(string taskid, string inputFile)
        {
            TaskId = taskid;
            InputFile = inputFile;
        }

        [JsonProperty("taskid")]
        public string TaskId { get; set; }

        [JsonProperty("inputFile")]
        public string InputFile { get; set; }
    }

    public class JobInfoParser
    {
        /// <summary>
        /// Returns false when deserialization throws or yields null, as for the text "null". Absent
        /// keys just leave their out value null.
        /// </summary>
        public static bool Parse(string json, out string taskid, out string inputFile)
        {
            taskid = null;
            inputFile = null;

            try
            {
                var job = JsonConvert.DeserializeObject<JobInfo>(json);

                if (job == null)
                {
                    return false;
                }

                taskid = job.TaskId;
                inputFile = job.InputFile;
            }
            catch
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Has no try block, so a serialization exception reaches the caller instead of becoming
        /// false.
        /// </summary>
        public static bool Stringify(string taskid, string jobInputFile, out string json)
        {
            var job = new JobInfo(taskid, jobInputFile);
            json = JsonConvert.SerializeObject(job);

            return (json != null);
        }
    }
}
