using System;
using Newtonsoft.Json;

namespace SCJsonParser
{
    public class JobExecuteResult
    {
        /// <summary>
        /// A raw handle value is only meaningful inside the process that produced it.
        /// </summary>
        [JsonProperty("process_handle")]
        public IntPtr ProcessHandle { get; set; }
    }

    public class JobExecuteResultParser
    {
        // Parses a handle of a started job read from a job file received from ASLAPI
        public static bool Parse(string json, out IntPtr process_handle)
        {
            process_handle = IntPtr.Zero;

            try
            {
                var result = JsonConvert.DeserializeObject<JobExecuteResult>(json);

                if (result == null)
                {
                    return false;
                }

                process_handle = result.ProcessHandle;
            }
            catch
            {
                return false;
            }

            return true;
        }
        
        // Stringifies an execution result of JobManager and returns the result as a json string
        public static bool Stringify(IntPtr process_handle, out string json)
        {
            json = null;

            try
            {
                var result = new JobExecuteResult();
                result.ProcessHandle = process_handle;
                json = JsonConvert.SerializeObject(result);
            }
            catch
            {
                return false;
            }

            return true;
        }
    }
}
