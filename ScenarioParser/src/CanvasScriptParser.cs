/*
 * Reads a Ruby scenario script back into a list of component records. The script is first checked
 * against a sibling .adc file that records when it was generated; a missing record or a changed
 * write time makes the whole text come back as one custom entry. Otherwise lines are read in
 * order: the session and config header lines must come first, creation lines add records, process
 * lines open sub-process records, and assignment lines become parameters, checker settings or
 * input links between components. Static helpers cut names and quoted values out of a line, and
 * the component definition parser supplies output keys and known parameter names.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;

namespace ScenarioParser
{
    internal class CanvasScriptParser
    {
        /// <summary>
        /// Each marker is matched by plain substring search on the left-trimmed line, so the
        /// surrounding spaces are part of the match.
        /// </summary>
        private const string _symbolEqual = " = ";
        private const string _symbolArrow = " => ";
        private const string _symbolSingleQuote = "'";
        private const string _symbolDoubleQuote = "\"";
        private const string _createComponentKey = " = session.create_component(";
        private const string _processAddKey = "['Process'].add ";
        private const string _executeKey = ".execute";
        /// <summary>
        /// Component definitions; ParseRuby needs them loaded for every script except custom ones.
        /// </summary>
        ComponentsParser.Parser ComponentParser { get; set; }
        public CanvasScriptParser(ComponentsParser.Parser componentParser)
        {
            ComponentParser = componentParser;
        }
        /// <summary>
        /// Treats a script as hand edited unless its sibling file, the same path with the extension
        /// .adc, holds a Scenario/RBLastWriteTime value equal to the script's current write time.
        /// </summary>
        internal static bool IsCustom(string rubyPath)
        {
            string inifile = Path.Combine(Path.GetDirectoryName(rubyPath), Path.GetFileNameWithoutExtension(rubyPath) + ".adc");
            if(!File.Exists(inifile))//没有ini配置文件
            {
                return true;
            }
            string lastwritetime = IniFile.GetValue(inifile, "Scenario", "RBLastWriteTime");
            if (string.IsNullOrEmpty(lastwritetime))//没有登记文件修改时间
            {
                return true;
            }
            var time = File.GetLastWriteTime(rubyPath);//https://docs.microsoft.com/zh-cn/dotnet/standard/base-types/custom-date-and-time-format-strings
            // The time becomes a four-digit year, then month and day with two digits each and
            // slashes between, a dash, then hour:minute:second with two digits each; the match is
            // exact text, so any difference down to the second counts as a change.
            string lastmodifytime = string.Format("{0}/{1:00}/{2:00}-{3:00}:{4:00}:{5:00}", time.Year, time.Month, time.Day, time.Hour, time.Minute, time.Second);
            if (lastwritetime != lastmodifytime)//文件已经修改
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// Returns Success with the filled list, Customized with one raw entry, or an error code;
        /// after an error the list keeps whatever was added before the failing line.
        /// </summary>
        public Error.ErrorType ParseRuby(string rubyPath, out List<ScenarioComponentInfo> scenarioComponentInfos)
        {
            scenarioComponentInfos = new List<ScenarioComponentInfo>();
            if(!File.Exists(rubyPath))
            {
                return Error.ErrorType.FileDoesNotExists;
            }

            if(IsCustom(rubyPath))//自动生成的都会在文件中登记修改时间，所以文件修改过就会判为自定义
            {
                string rubyString;
                try
                {
                    // The text is decoded with the current culture's ANSI code page, not UTF-8.
                    rubyString = File.ReadAllText(rubyPath, Encoding.GetEncoding(Thread.CurrentThread.CurrentCulture.TextInfo.ANSICodePage));//https://www.microsoft.com/en-us/download/details.aspx?id=55563&751f12f1-32de-4c1b-a93f-7973059858ea=True
                }
                catch
                {
                    return Error.ErrorType.LoadError;
                }
                // The custom entry carries the whole text and an empty component.
                var scenInfo = new ScenarioComponentInfo("CustomComponent", "");
                scenInfo.RubyScriptString = rubyString;
                scenarioComponentInfos.Add(scenInfo);
                return Error.ErrorType.Customized;
            }
            // Checked only after the custom case, so custom scripts come back even without
            // definitions.
            if (ComponentParser == null || !ComponentParser.IsLoaded)
            {
                return Error.ErrorType.DefinitionDoesNotExists;
            }

            // nameToComponents lets assignment lines find records by script variable; subInfoOfAdd
            // is non-null while a multi-line process hash is open.
            Dictionary<string, ScenarioComponentInfo> nameToComponents = new Dictionary<string, ScenarioComponentInfo>();
            string sessionName = "";
            string configName = "";
            string reportName = "";
            ScenarioComponentInfo subInfoOfAdd = null;
            int i = 0;
            while (true)
            {
                string line = null;
                try
                {
                    // Each pass rereads the file and takes line i; the loop ends once i passes the
                    // last line, and a read failure on any pass returns LoadError.
                    string[] rubyLines = File.ReadAllLines(rubyPath, Encoding.GetEncoding(Thread.CurrentThread.CurrentCulture.TextInfo.ANSICodePage));
                    if (i >= rubyLines.Length)
                    {
                        break;
                    }
                    line = rubyLines[i];
                }
                catch
                {
                    return Error.ErrorType.LoadError;
                }
                ++i;
                string trimedLine = line.TrimStart(); //ruby支持去掉行首的tab或者空格
                if (string.IsNullOrEmpty(trimedLine) || trimedLine.StartsWith("#") || trimedLine.StartsWith("require "))
                {
                    continue;
                }
                if (trimedLine == "CANVAS::Session.open do |session|")
                {
                    sessionName = "session";
                    continue;
                }
                // Any other line before the session header is a syntax error; the config header
                // below is enforced the same way.
                if (string.IsNullOrEmpty(sessionName))
                {
                    return Error.ErrorType.SyntaxError;
                }
                if (trimedLine == "config = session.parse_config(ARGV[0])")
                {
                    configName = "config";
                    continue;
                }
                if (string.IsNullOrEmpty(configName))
                {
                    return Error.ErrorType.SyntaxError;
                }
                if (trimedLine == "session.shared_workdir = config['shared_workdir']")//this line is optional
                {
                    continue;
                }
                {
                    //component section
                    int idx = trimedLine.IndexOf(_createComponentKey);
                    // e.g. component0 = session.create_component('Foo') gives the name component0
                    // and the component Foo.
                    if (idx != -1)
                    {
                        string compName = trimedLine.Substring(0, idx);
                        idx += _createComponentKey.Length;
                        string compVal = GetValue(trimedLine, idx);
                        if (string.IsNullOrEmpty(compVal))
                        {
                            return Error.ErrorType.SyntaxError;
                        }
						ScenarioComponentInfo info = new ScenarioComponentInfo(compName, compVal);
						// Every new component starts as a scenario output and loses that status
						// when another component reads one of its values.
						info.IsScenarioOutput = true;
						info.CheckerSetting = "";
						scenarioComponentInfos.Add(info);
                        nameToComponents.Add(info.Name, info);
                        continue;
                    }
                }
                {
                    //execute section
                    int idx = trimedLine.IndexOf(_executeKey);
                    // Only a line ending exactly in .execute is skipped; .execute elsewhere in the
                    // line falls through to the checks below.
                    if (idx != -1 && trimedLine.Length - _executeKey.Length == idx)
                    {
                        continue;
                    }
                }
                // The bare end closes the session block, and copy lines carry nothing the records
                // keep.
                if (trimedLine.Contains(".copy_result_to(") || trimedLine == "end")
                {
                    continue;
                }
                if (trimedLine == "report = CANVAS::Plugin::Report.new(session)")
                {
                    reportName = "report";
                    continue;
                }
                // Report calls are skipped only after the report line has set reportName.
                if (!string.IsNullOrEmpty(reportName) && trimedLine.StartsWith(reportName+"."))
                {
                    continue;
                }
                // Inside an open process hash, which the builder writes one entry per line, each
                // line is read as a key and value until a line of just "}".
                if (subInfoOfAdd != null)
                {
                    //add subprocess and parameter
                    if (trimedLine == "}")
                    {
                        // A line of just } ends the hash. A trailing comma on an entry does not
                        // change its value, because GetValue stops at the last quote: 'a' => '1',
                        // gives key a and value 1.
                        subInfoOfAdd = null;
                        continue;
                    }
                    else
                    {
                        string key = GetLeftValue(trimedLine);
                        if (string.IsNullOrEmpty(key))
                        {
                            return Error.ErrorType.Unsupported;
                        }
                        string val = GetRightValue(trimedLine);
                        subInfoOfAdd.Parameters.Add(key, val);
                        continue;
                    }
                }
                {
                    //add subprocess and parameter && input
                    string leftName = GetLeftName(trimedLine);
                    // The left name is the text before the first [, so every remaining line must
                    // start with a known component variable.
                    if (string.IsNullOrEmpty(leftName) || !nameToComponents.ContainsKey(leftName))
                    {
                        return Error.ErrorType.SyntaxError;
                    }
                    ScenarioComponentInfo leftInfo = nameToComponents[leftName];
                    {
                        string processName = GetProcessName(trimedLine);
                        if (!string.IsNullOrEmpty(processName))
                        {
                            // Sub-process records are numbered per process type within their
                            // component: a second Foo under the same component becomes Foo-2.
                            int nextProcessSubId = leftInfo.SubInfos.Count(subCompInfo => subCompInfo.Component == processName) + 1;
                            subInfoOfAdd = new ScenarioComponentInfo(processName + "-" + nextProcessSubId, processName);
                            leftInfo.SubInfos.Add(subInfoOfAdd);
                            // A hash closed on this same line, as in {'a' => '1','b' => '2'}, is read
                            // here; its entries are split at the commas between two quotes.
                            string hashLine = trimedLine.TrimEnd();
                            int hashIdx = hashLine.IndexOf("{");
                            if (hashIdx != -1 && hashLine.EndsWith("}"))
                            {
                                // The text between { and the final } is split only at commas with
                                // a quote on each side, so commas inside a value away from quotes
                                // stay intact: {'a' => '1','b' => '2'} yields two entries.
                                foreach (string entry in Regex.Split(hashLine.Substring(hashIdx + 1, hashLine.Length - hashIdx - 2), "(?<=')\\s*,\\s*(?=')").Where(entry => entry.Trim().Length > 0))
                                {
                                    string key = GetLeftValue(entry);
                                    if (string.IsNullOrEmpty(key))
                                    {
                                        return Error.ErrorType.Unsupported;
                                    }
                                    subInfoOfAdd.Parameters.Add(key, GetRightValue(entry));
                                }
                                // A hash closed on the same line leaves no hash open for the
                                // following lines.
                                subInfoOfAdd = null;
                            }
                            continue;
                        }
                    }
                    // Any line that reaches this point must be an assignment.
                    if (!trimedLine.Contains(_symbolEqual))
                    {
                        return Error.ErrorType.Unsupported;
                    }
                    string rightName = GetRightName(trimedLine);
                    // With no [ after the equals sign the right side is a literal, so the line
                    // sets a parameter: component0['k'] = 'v' stores k as v.
                    if (string.IsNullOrEmpty(rightName)) //add subprocess and paramter
                    {
                        string leftKey = GetLeftValue(trimedLine);
                        if (string.IsNullOrEmpty(leftKey))
                        {
                            return Error.ErrorType.Unsupported;
                        }
                        string rightVal = GetRightValue(trimedLine);
                        // For the enfchecker component, keys missing from its definition are
                        // collected as key=value lines in CheckerSetting instead of becoming
                        // parameters.
                        if (IsCheckerSettings(leftInfo.Component, leftKey))
                        {
                            leftInfo.CheckerSetting += String.Format("{0}={1}\n", leftKey, rightVal);
                        }
                        else
                        {
                            leftInfo.Parameters.Add(leftKey, rightVal);
                        }
                        continue;
                    }
                    string valueKey = GetRightValue(trimedLine);
                    // Config reads are accepted only for keys starting with inputfile; they add an
                    // input but no link.
                    if (rightName == "config")
                    {
                        if (string.IsNullOrEmpty(valueKey))
                        {
                            return Error.ErrorType.SyntaxError;
                        }
                        if (!valueKey.StartsWith("inputfile"))
                        {
                            return Error.ErrorType.Unsupported;
                        }
                    }
                    else
                    {
                        if (!nameToComponents.ContainsKey(rightName))
                        {
                            return Error.ErrorType.SyntaxError;
                        }
                        ScenarioComponentInfo rightInfo = nameToComponents[rightName];

                        // Links are recorded in both directions, and the source stops being a
                        // scenario output.
                        leftInfo.PrevNames.Add(rightName);
                        rightInfo.NextNames.Add(leftName);

                        rightInfo.IsScenarioOutput = false;
                        {
                            string definedOutputKey = null;
                            // The definition's output key, where one exists, overrides the key
                            // named in the script, and the InputInfo below records that overriding
                            // key.
                            if (ComponentParser.GetOutputKey(rightInfo.Component, out definedOutputKey))
                            {
                                valueKey = definedOutputKey;
                            }
                        }
                        rightInfo.OutputKey = valueKey;
                    }
                    string inputKey = GetLeftValue(trimedLine);
                    if (string.IsNullOrEmpty(inputKey))
                    {
                        return Error.ErrorType.Unsupported;
                    }
                    // For config inputs the stored source name is config itself.
                    leftInfo.InputInfos.Add(new ScenarioComponentInfo.InputInfo(inputKey, rightName, valueKey));
                }
            }
            // A hash still open at the end of the file is a syntax error.
            if (subInfoOfAdd != null)
            {
                return Error.ErrorType.SyntaxError;
            }
            if (!scenarioComponentInfos.Any())
            {
                return Error.ErrorType.Empty;
            }
            return Error.ErrorType.Success;
        }
        /// <summary>
        /// True only for enfchecker keys that its definition does not list.
        /// </summary>
        bool IsCheckerSettings(string component, string key)
        {
            return component == "enfchecker" && !ComponentParser.IsParameterExists(component, key);
        }
        /// <summary>
        /// Fills the OutputKey of each scenario output from its definition; it returns false at the
        /// first component without one, and records before it stay updated.
        /// </summary>
        public bool CompleteFromComponentJson(ref List<ScenarioComponentInfo> scenarioComponentInfos)
        {
            if (ComponentParser == null || !ComponentParser.IsLoaded)
            {
                return false;
            }
            foreach (var scenInfo in scenarioComponentInfos)
            {
                if (scenInfo.IsScenarioOutput)
                {
                    string newOutputKey;
                    if (ComponentParser.GetOutputKey(scenInfo.Component, out newOutputKey))
                    {
                        scenInfo.OutputKey = newOutputKey;
                    }
                    else
                    {
                        return false;
                    }
                }
            }
            return true;
        }
        /// <summary>
        /// Returns the text before the first [, or null if there is none: component0['k'] = 'v'
        /// gives component0.
        /// </summary>
        static string GetLeftName(string trimedLine)
        {
            int idx = trimedLine.IndexOf("[");
            if (idx == -1)
            {
                return null;
            }
            return trimedLine.Substring(0, idx);
        }
        /// <summary>
        /// Takes the quoted key to the left of " = ", or of " =&gt; " when the line has no " = ".
        /// </summary>
        static string GetLeftValue(string trimedLine)
        {
            int idx = trimedLine.IndexOf(_symbolEqual);
            if (idx == -1)
            {
                idx = trimedLine.IndexOf(_symbolArrow);
            }
            if (idx == -1)
            {
                return null;
            }
            string left = trimedLine.Substring(0, idx);
            return GetValue(left, 0);
        }
        /// <summary>
        /// Returns the variable after " = " up to the next [, e.g. component1 from component0['in']
        /// = component1['out']; null when the right side has no [.
        /// </summary>
        static string GetRightName(string trimedLine)
        {
            int idx = trimedLine.IndexOf(_symbolEqual);
            if (idx == -1)
            {
                return null;
            }
            int startpos = idx + _symbolEqual.Length;
            if (startpos >= trimedLine.Length)
            {
                return null;
            }
            idx = trimedLine.IndexOf("[", startpos);
            if (idx == -1)
            {
                return null;
            }
            return trimedLine.Substring(startpos, idx - startpos);
        }
        /// <summary>
        /// Returns the quoted value after the separator; with neither separator idx stays -1 and
        /// GetValue returns null.
        /// </summary>
        static string GetRightValue(string trimedLine)
        {
            int idx = trimedLine.IndexOf(_symbolEqual);
            if (idx == -1)
            {
                idx = trimedLine.IndexOf(_symbolArrow);
            }
            return GetValue(trimedLine, idx);
        }
        /// <summary>
        /// e.g. component0['Process'].add 'Foo', { gives Foo; cutting at { keeps the hash's quotes
        /// out of GetValue's search for the last quote.
        /// </summary>
        static string GetProcessName(string trimedLine)
        {
            int idx = trimedLine.IndexOf(_processAddKey);
            if (idx == -1)
            {
                return null;
            }
            int startpos = idx + _processAddKey.Length;
            // The name ends before a parameter hash that starts on the same line.
            int hashIdx = trimedLine.IndexOf("{", startpos);
            return GetValue(hashIdx == -1 ? trimedLine : trimedLine.Substring(0, hashIdx), startpos);
        }
        /// <summary>
        /// Starts at the first quote, single or double, found from iStartPos and ends at the last
        /// quote of that kind in the whole string, so inner quotes stay in the value. Returns null
        /// if there is no quote, the quote is the final character, or it has no later partner; ''
        /// also gives null rather than an empty string.
        /// </summary>
        static string GetValue(string trimedLine, int iStartPos)
        {
            if (iStartPos < 0 || iStartPos >= trimedLine.Length)
            {
                return null;
            }
            int startpos;
            string symbol;
            int idx1 = trimedLine.IndexOf(_symbolSingleQuote, iStartPos);
            int idx2 = trimedLine.IndexOf(_symbolDoubleQuote, iStartPos);
            if (idx1 == -1)
            {
                startpos = idx2;
                symbol = _symbolDoubleQuote;
            }
            else if (idx2 == -1)
            {
                startpos = idx1;
                symbol = _symbolSingleQuote;
            }
            else if (idx1 < idx2)
            {
                startpos = idx1;
                symbol = _symbolSingleQuote;
            }
            else
            {
                startpos = idx2;
                symbol = _symbolDoubleQuote;
            }
            if (startpos == -1)
            {
                return null;
            }
            iStartPos = startpos + 1;
            if (iStartPos >= trimedLine.Length)
            {
                return null;
            }
            startpos = trimedLine.LastIndexOf(symbol);
            if (startpos == -1 || iStartPos >= startpos)
            {
                return null;
            }
            return ParseSingleQuotedStringLiteral(trimedLine.Substring(iStartPos, startpos - iStartPos));
        }
        /// <summary>
        /// Undoes the builder's escaping, collapsing double backslashes first: a\'b\\c becomes
        /// a'b\c. Double-quoted values are unescaped the same way.
        /// </summary>
        static string ParseSingleQuotedStringLiteral(string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                return value;
            }
            value = value.Replace("\\\\", "\\");
            value = value.Replace("\\'", "'");
            return value;
        }
    }
}
