/*
 * Writes a JSON string to a file path, creating a missing parent directory first, and reports
 * success or failure as a bool instead of throwing.
 */
using System.IO;

namespace SCJsonParser
{
    public class CreateJsonFile
    {
        // Create json file with input data(json format strings)
        public static bool Execute(string jsonString, string jsonFile)
        {
            try
            {
                string dirPath = Path.GetDirectoryName(jsonFile);
                // A bare file name gives an empty directory name, so no directory is created and
                // the file is written relative to the current directory.
                if (!string.IsNullOrEmpty(dirPath) && !Directory.Exists(dirPath))
                {
                    Directory.CreateDirectory(dirPath); 
                }

                // Passing false means any existing file is truncated and overwritten, not appended
                // to.
                using var writer = new StreamWriter(jsonFile, false);
                writer.Write(jsonString);
                writer.Close();
            }
            catch
            {
                return false;
            }

            return true; 
        }
    }
}
