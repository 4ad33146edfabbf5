/*
 * Carries a scenario run request as JSON: task id, script path, input files, output and working
 * directories, and a parameter set id. Stringify and Parse mirror each other over RunScenarioInfo,
 * mapping each argument to one key and back.
 */
using Newtonsoft.Json;
namespace SCJsonParser
{
    public class RunScenarioInfo
    {
        [JsonProperty("taskid")]
        public string TaskId { get; set; }

        [JsonProperty("ScriptPath")]
        public string ScriptPath { get; set; }

        [JsonProperty("InputFiles")]
        public string[] InputFiles { get; set; }

        [JsonProperty("OutputDirectoryPath")]
        public string OutputDirectoryPath { get; set; }

        [JsonProperty("WorkingDirectory")]
        public string WorkingDirectory { get; set; }

        [JsonProperty("ParameterSetId")]
        public string ParameterSetId { get; set; }
    }

    public class RunScenarioInfoParser
    {
        /// <summary>
        /// No argument is checked, and null values are written as JSON null, which Newtonsoft.Json
        /// includes by default.
        /// </summary>
        public static bool Stringify(string id, string scenarioFile, string[] inputFiles, string outDir, string workDir, string parameterSetId, out string json)
        {
            json = null;

            try
            {
                var info = new RunScenarioInfo();

                info.TaskId = id;
                info.ScriptPath = scenarioFile;
                info.InputFiles = inputFiles;
                info.OutputDirectoryPath = outDir;
                info.WorkingDirectory = workDir;
                info.ParameterSetId = parameterSetId;

                json = JsonConvert.SerializeObject(info);
            }
            catch
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Keys absent from the JSON leave their out values null. Only a null document, such as the
        /// text "null", or a deserialization error returns false.
        /// </summary>
        public static bool Parse(string json, out string id, out string scenarioFile, out string[] inputFiles, out string outDir, out string workDir, out string parameterSetId)
        {
            id = null;
            scenarioFile = null;
            inputFiles = null;
            outDir = null;
            workDir = null;
            parameterSetId = null;

            try
            {
                var info = JsonConvert.DeserializeObject<RunScenarioInfo>(json);

                if (info == null)
                {
                    return false;
                }

                id = info.TaskId;
                scenarioFile = info.ScriptPath;
                // Comes back null rather than empty when the "InputFiles" key is missing.
                inputFiles = info.InputFiles;
                outDir = info.OutputDirectoryPath;
                workDir = info.WorkingDirectory;
                parameterSetId = info.ParameterSetId;
            }
            catch
            {
                return false;
            }

            return true;
        }
    }
}
