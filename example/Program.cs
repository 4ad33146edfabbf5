using System;
using System.IO;
using SCSettings;

namespace Example
{
    /// <summary>
    /// Plays the controller's part for the libraries: initializes the user settings, loads the
    /// component definitions and converts the scenario file named on the command line
    /// (.esa gives the Ruby script, .rb gives the scenario JSON).
    /// </summary>
    public static class Program
    {
        private const int Controller = 0;

        public static int Main(string[] args)
        {
            if (args.Length != 1)
            {
                Console.Error.WriteLine("usage: Example <scenario.esa | script.rb>");
                return 2;
            }

            UserSettings.Initialize(Controller);
            var componentParser = new ComponentsParser.Parser(UserSettings.GetComponentFileName());
            var parser = new ScenarioParser.Parser(componentParser);
            var scenarioFile = Path.GetFullPath(args[0]);

            if (scenarioFile.EndsWith(".rb", StringComparison.OrdinalIgnoreCase))
            {
                var errorCode = parser.ConvertToEsa(scenarioFile, out var json);
                if (errorCode != 0)
                {
                    Console.Error.WriteLine("error {0} ({1})", errorCode, (ScenarioParser.Error.ErrorType)errorCode);
                    return 1;
                }
                Console.WriteLine(json);
                return 0;
            }

            // Each conversion gets its own folder in the working folder for the scenario's files.
            var jobWorkDir = Path.Combine(UserSettings.GetWorkingDirectory(), DateTime.Now.ToString("yyyyMMdd_HHmmss_fff"));
            if (!parser.ConvertToRuby(scenarioFile, jobWorkDir, out var ruby))
            {
                Console.Error.WriteLine("error: {0} could not be converted", scenarioFile);
                return 1;
            }
            Console.WriteLine(ruby);
            return 0;
        }
    }
}
