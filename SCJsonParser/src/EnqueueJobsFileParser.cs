/*
 * Reads a comma-separated job list with no header row and turns each row of at least four fields
 * into an EnqueueJobsPayload (scenario id, output folder, sub-folder creation flag, input files).
 * Shorter rows are skipped without error. The array is handed back only if the whole file is read
 * without an exception.
 */
using System.Collections.Generic;
using System.Linq;
using Microsoft.VisualBasic.FileIO;

namespace SCJsonParser
{
    public class EnqueueJobsFileParser
    {
        public static bool Parse(string fileName, out EnqueueJobsPayload[] enqueueJobs)
        {
            enqueueJobs = null;

            var enqueueJobsList = new List<EnqueueJobsPayload>();

            try
            {
                using (var parser = new TextFieldParser(fileName))
                {
                    parser.SetDelimiters(",");
                    // Lets a quoted field hold commas, so "C:\a,b\in.txt" stays one field.
                    parser.HasFieldsEnclosedInQuotes = true;

                    // Parse without a header.
                    while (!parser.EndOfData)
                    {
                        var items = parser.ReadFields();

                        // Minimal settings.
                        //     scenario_id, output_dir_path, output_sub_folder_auto_creation, input_file_list
                        if (items.GetLength(0) >= 4)
                        {
                            var enqueueJobsParam = new EnqueueJobsPayload();

                            enqueueJobsParam.ScenarioId = items[0];
                            enqueueJobsParam.OutputFolder = items[1];

                            var bCreate = true;
                            // bool.TryParse writes false to bCreate when it fails, so the initial
                            // true is always overwritten: "True" gives true, "0" gives false, "2"
                            // gives true, and text such as "yes" or an empty field gives false.
                            if (!bool.TryParse(items[2], out bCreate))
                            {
                                int itemValue = 0;
                                if (int.TryParse(items[2], out itemValue))
                                {
                                    bCreate = (0 != itemValue);
                                }
                            }

                            enqueueJobsParam.OutputSubFolderAutoCreation = bCreate;

                            enqueueJobsParam.InputFiles = new string[1][];

                            // Drops trailing empty fields but keeps at least one input entry. With
                            // 7 fields where the last two are empty, count starts at 4, falls to
                            // 2, and stops at the non-empty items[4].
                            var count = items.GetLength(0) - 3;
                            while (count > 1)
                            {
                                if (items[count + 2] != "")
                                    break;
                                count--;
                            }

                            enqueueJobsParam.InputFiles[0] = new string[count];
                            for (int i = 0; i < count; i++)
                                enqueueJobsParam.InputFiles[0][i] = items[i + 3];

                            enqueueJobsList.Add(enqueueJobsParam);
                        }
                    }
                }
            }
            catch
            {
                // Any read or parse error, including a missing file, leaves enqueueJobs null and
                // discards the rows already collected.
                return false;
            }

            enqueueJobs = enqueueJobsList.ToArray();
            return true;
        }
    }
}
