/*
 * Builds the JSON input document handed to JobManager for one job. Stringify starts from a
 * template read from baseJsonFile when one is named. Otherwise it fills a fresh JobInputFile from
 * ASLSettings and UserSettings, including a component list cached in the static asfComponents. It
 * then overwrites the per-job fields (input files, script, output and working directories, result
 * path) and serializes the object. CadConfiguration and SolrevioComponent describe nested parts of
 * that document.
 */
using System;
using System.IO;
using SCSettings;
using Newtonsoft.Json;

namespace SCJsonParser
{
    public class CadConfiguration
    {
        [JsonProperty("CadInstallationDirectory")]
        public string CadInstallDir { get; set; }

        [JsonProperty("CadVersion")]
        public string CadVersion { get; set; }

        [JsonProperty("ElybatchConfig")]
        public System.Collections.Generic.IDictionary<string, string> ElybatchConfig { get; set; }
    }

    public class SolrevioComponent
    {
        [JsonProperty("ServiceId")]
        public string ServiceId { get; set; }

        /// <summary>
        /// Lets a component contain further components of the same type, so the list can nest to
        /// any depth.
        /// </summary>
        [JsonProperty("InternalComponentList")]
        public SolrevioComponent[] InternalComponentList;

        [JsonProperty("IsDefaultCadVersion")]
        public bool IsDefaultCadVersion { get; set; }

        [JsonProperty("CadConfiguration")]
        public CadConfiguration CadConfig { get; set; }

        [JsonProperty("ElybatchConfig")]
        public System.Collections.Generic.IDictionary<string, string> ElybatchConfig { get; set; }
    }

    /// <summary>
    /// The public field AdditionalInputFile is written and read under its JsonProperty key just
    /// like the properties.
    /// </summary>
    public class JobInputFile
    {
        [JsonProperty("AdditionalInputFilePathList")]
        public string[] AdditionalInputFile;

        [JsonProperty("InputFilePath")]
        public string InputFilePath { get; set; }

        [JsonProperty("OutputDirectoryPath")]
        public string OutputDirectoryPath { get; set; }

        [JsonProperty("OutputResultPath")]
        public string OutputResultPath { get; set; }

        [JsonProperty("SolrevioComponentList")]
        public SolrevioComponent[] SolrevioComponentList { get; set; }

        [JsonProperty("ScriptPath")]
        public string ScriptPath { get; set; }

        [JsonProperty("WorkingDirectory")]
        public string WorkingDirectory { get; set; }

        [JsonProperty("ModuleDirectory")]
        public string ModuleDirectory { get; set; }

        [JsonProperty("LicenseFile")]
        public string LicenseFile { get; set; }

        [JsonProperty("EnvironmentVariables")]
        public string EnvironmentVariables { get; set; }

        [JsonProperty("SolrevioConfigSettingXmlPath")]
        public string SolrevioConfigSettingXmlPath { get; set; }

        /// <summary>
        /// Held as text; Stringify fills it with UserSettings.GetComponentTimeout() converted by
        /// ToString.
        /// </summary>
        [JsonProperty("SolrevioComponentTimeout")]
        public string SolrevioComponentTimeout { get; set; }
    }

    public class JobInputFileParser
    {
        /// <summary>
        /// Shared across calls: filled on the first successful load and reused afterwards. While it
        /// is still null, every call that builds a fresh template tries the load again. Code
        /// elsewhere in this assembly may also set it.
        /// </summary>
        public static SolrevioComponent[] asfComponents { get; internal set; }

        // Prepares the input data(json format string) for JobManager
        public static bool Stringify(string id, string scenarioFile, string[] inputFiles, string outDir, string workDir, string baseJsonFile, out string json)
        {
            json = null;

            try
            {
                JobInputFile jobInfo = null;
                if (!string.IsNullOrEmpty(baseJsonFile))
                {
                    // A named base file that is missing or holds invalid JSON throws, so Stringify
                    // returns false rather than falling back to the built-in defaults.
                    jobInfo = JsonConvert.DeserializeObject<JobInputFile>(File.ReadAllText(baseJsonFile));
                }

                // Reached when no base file is named or its content deserializes to null, such as
                // the text "null".
                if (jobInfo == null)
                {
                    jobInfo = new JobInputFile();
                    jobInfo.ModuleDirectory = ASLSettings.GetComponentModuleDirectory();
                    jobInfo.LicenseFile = UserSettings.GetLicenseFile();
                    jobInfo.EnvironmentVariables = ASLSettings.GetEnvironmentVariable();
                    // Joined onto the install directory, so an install directory of C:\App gives
                    // C:\App\bin\config\SolrevioConfig_Setting.xml.
                    jobInfo.SolrevioConfigSettingXmlPath = Path.Combine(ASLSettings.GetInstallDirectory(), @"bin\config\SolrevioConfig_Setting.xml");

                    jobInfo.SolrevioComponentTimeout = UserSettings.GetComponentTimeout().ToString();

                    // A failed component list load is logged but does not stop the job;
                    // SolrevioComponentList is then null.
                    if(asfComponents == null)
                    {
                        try
                        {
                            asfComponents = JsonConvert.DeserializeObject<SolrevioComponent[]>(ASLSettings.SolrevioComponentList());
                        }
                        catch (Exception ex)
                        {
                            SCLogger.GetInstance().Error(ex);
                        }
                    }

                    jobInfo.SolrevioComponentList = asfComponents;
                }

                // if inputFiles is empty string, inputFiles.Length == 0, jobInfo.InputFilePath will be empty string
                // if inputFiles.Length > 1, divide input file list into two parts
                //     first one, elements at Index 0, assigns to jobInfo.InputFilePath
                //     second one, assigns to jobInfo.AdditionalInputFile
                jobInfo.InputFilePath = "";
                // Reset even when a base template supplied these values, so per-job input always
                // replaces them. A null inputFiles array throws at the Length check and makes
                // Stringify return false.
                jobInfo.AdditionalInputFile = new string[0];
                if (inputFiles.Length != 0)
                {
                    jobInfo.InputFilePath = inputFiles[0];
                    if (inputFiles.Length > 1)
                    {
                        jobInfo.AdditionalInputFile = new string[inputFiles.Length - 1];
                        Array.Copy(inputFiles, 1, jobInfo.AdditionalInputFile, 0, inputFiles.Length - 1);
                    }
                }

                jobInfo.ScriptPath = scenarioFile;
                jobInfo.OutputDirectoryPath = outDir;
                jobInfo.WorkingDirectory = workDir;
                // The result file always sits in the working directory: workDir C:\w gives
                // C:\w\run_scenario_result.json. A null workDir makes Path.Combine throw, ending
                // in false.
                jobInfo.OutputResultPath = Path.Combine(jobInfo.WorkingDirectory, "run_scenario_result.json");
                
                json = JsonConvert.SerializeObject(jobInfo);
            }
            catch
            {
                return false;
            }

            return true;
        }
    }
}
