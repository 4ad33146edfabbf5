/*
 * Builds a Ruby script as text, one line per call, that opens a session block, creates components,
 * wires their inputs and parameters, runs them and copies results; the parser in this program
 * reads the same line shapes back. The constructor chooses one of two modes: many named
 * components, each given its own generated variable, or a single component whose fixed variable is
 * used for every name passed in. The header is written at construction and the closing end is
 * added by ToString, so every other call must come before ToString.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace ScenarioParser
{
    internal class CanvasScriptBuilder
    {
        /// <summary>
        /// Accumulates the script; both constructors seed it with the session header.
        /// </summary>
        StringBuilder Script { get; set; }
        /// <summary>
        /// Maps caller names to script variables in multi mode; it is left null in single mode, and
        /// that null is what IsSingle tests.
        /// </summary>
        Dictionary<string, string> ComponentToId { get; set; }
        /// <summary>
        /// Script variable used for every component in single mode; only the single-name
        /// constructor sets it.
        /// </summary>
        string _singleComponentId;
        public CanvasScriptBuilder(){
            Script = new StringBuilder();
            AddPrefix();
            ComponentToId = new Dictionary<string, string>();
        }
        public CanvasScriptBuilder(string componentName)
        {
            Script = new StringBuilder();
            AddPrefix();
            _singleComponentId = componentName;
        }
        /// <summary>
        /// In single mode the name is ignored; in multi mode an unknown name throws
        /// KeyNotFoundException, so callers check IsValid first.
        /// </summary>
        string GetId(string name)
        {
            if(IsSingle())
            {
                return _singleComponentId;
            }
            return ComponentToId[name];
        }
        /// <summary>
        /// Escapes for a single-quoted Ruby literal, with backslashes before quotes so that the
        /// backslash added for a quote is not doubled: a'b\c becomes a\'b\\c. Null and empty both
        /// give an empty string.
        /// </summary>
        string StringifySingleQuotedStringLiteral(string value)
        {
            if(string.IsNullOrEmpty(value))
            {
                return "";
            }
            value = value.Replace("\\", "\\\\");
            value = value.Replace("'", "\\'");
            return value;
        }
        /// <summary>
        /// Single mode accepts any name once a non-empty variable was given; multi mode accepts
        /// only names already registered by SetComponent.
        /// </summary>
        bool IsValid(string name)
        {
            if(!string.IsNullOrEmpty(_singleComponentId))
            {
                return true;
            }
            if(ComponentToId!=null && ComponentToId.ContainsKey(name))
            {
                return true;
            }
            return false;
        }
        bool IsSingle()
        {
            return ComponentToId == null;
        }
        /// <summary>
        /// Registers the name and writes the create line; a name already registered returns false
        /// and leaves the script unchanged. In single mode nothing is registered, so each call
        /// writes another create line for the same variable.
        /// </summary>
        public bool SetComponent(string name, string component, string cadVersion=null)
        {
            if(!IsSingle())
            {
                if(ComponentToId.ContainsKey(name))
                {
                    return false;
                }
                // Variables are numbered by registration order: the first name gets component0,
                // the third component2.
                ComponentToId[name] = "component" + ComponentToId.Count;
            }
            if(cadVersion!=null && !string.IsNullOrEmpty(cadVersion))
            {
                Script.AppendFormat("{0} = session.create_component('{1}', :cad_version => '{2}')\n", GetId(name), component, cadVersion);
            }
            else
            {
                Script.AppendFormat("{0} = session.create_component('{1}')\n", GetId(name), component);
            }
            return true;
        }
        /// <summary>
        /// Reads an input straight from the config hash, e.g. component0['in'] =
        /// config['inputfile1']; an empty key, an empty config key or an unknown name writes
        /// nothing and returns false.
        /// </summary>
        public bool SetInputByConfig(string name, string inputKey, string inputValue)
        {
            if(string.IsNullOrEmpty(inputKey) || string.IsNullOrEmpty(inputValue))
            {
                return false;
            }
            if(!IsValid(name))
            {
                return false;
            }
            Script.AppendFormat("{0}['{1}'] = config['{2}']\n", GetId(name), inputKey, inputValue);
            return true;
        }
        public bool SetInput(string name, string inputKey, string inputCompName, string inputValueKey)
        {
            if(string.IsNullOrEmpty(inputKey) || string.IsNullOrEmpty(inputCompName) || string.IsNullOrEmpty(inputValueKey))
            {
                return false;
            }
            string inputProcessName = inputCompName;
            // The literal name config stands for the config hash itself and is not looked up, so
            // it needs no SetComponent call.
            if(inputCompName!="config")
            {
                if(!IsValid(inputCompName))
                {
                    return false;
                }
                inputProcessName = GetId(inputCompName);
            }
            if (!IsValid(name))
            {
                return false;
            }
            Script.AppendFormat("{0}['{1}'] = {2}['{3}']\n",GetId(name), inputKey, inputProcessName, inputValueKey);
            return true;
        }
        /// <summary>
        /// Values are escaped but keys are written as given.
        /// </summary>
        public bool AddParameter(string name, string key, string value)
        {
            // An empty key is skipped yet reported as success, unlike an unknown name.
            if(string.IsNullOrEmpty(key))
            {
                return true;
            }
            if (!IsValid(name))
            {
                return false;
            }
            Script.AppendFormat("{0}['{1}'] = '{2}'\n", GetId(name), key, StringifySingleQuotedStringLiteral(value));
            return true;
        }
        /// <summary>
        /// Appends the caller's text verbatim with a newline, with no check or escaping.
        /// </summary>
        public void AddParameterLine(string rubyLine)
        {
            Script.Append(rubyLine + "\n");
        }

        public bool AddEnvironmentVariable(string name, string key, string value)
        {
            if (string.IsNullOrEmpty(key))
            {
                return true;
            }
            if (!IsValid(name))
            {
                return false;
            }
            Script.AppendFormat("{0}.set_environment_variable('{1}', '{2}')\n", GetId(name), key, StringifySingleQuotedStringLiteral(value));
            return true;
        }

        /// <summary>
        /// Writes a hash literal with one entry per line, the form the parser reads back. Entries
        /// with empty keys are dropped, and commas are placed only between the entries kept. The
        /// parser's process name reading depends on the ['Process'].add marker.
        /// </summary>
        public bool AddSubProcess(string name, string process, Dictionary<string, string> parameter)
        {
            // The hash is opened on the process line itself, so the parser keeps reading entry
            // lines until it reaches a line of just }.
            if (!IsValid(name))
            {
                return false;
            }
            Script.AppendFormat("{0}['Process'].add '{1}', ", GetId(name), process);
            Script.Append("{\n");
            // With no usable entries the hash comes out as an opening brace, an empty line and the
            // closing brace.
            bool isFirst = true;
            foreach (var keyAndVal in parameter)
            {
                if(string.IsNullOrEmpty(keyAndVal.Key))
                {
                    continue;
                }
                if(!isFirst)
                {
                    Script.Append(",\n");
                }
                else
                {
                    isFirst = false;
                }
                Script.AppendFormat("'{0}' => '{1}'", keyAndVal.Key, StringifySingleQuotedStringLiteral(keyAndVal.Value));
            }
            Script.Append("\n}\n");
            return true;
        }
        public bool AddExecute(string name)
        {
            if (!IsValid(name))
            {
                return false;
            }
            Script.AppendFormat("{0}.execute\n", GetId(name));
            return true;
        }
        /// <summary>
        /// A null or empty list copies to the output directory itself; otherwise each sub directory
        /// gets its own path assignment and copy, reusing one Ruby variable.
        /// </summary>
        public bool AddCopyResult(string name, List<string> subDirNames)
        {
            if (!IsValid(name))
            {
                return false;
            }
            if(subDirNames==null || !subDirNames.Any())
            {
                Script.AppendFormat("{0}.copy_result_to(config['outputdir'])\n", GetId(name));
            }
            else
            {
                foreach (string subDirName in subDirNames)
                {
                    Script.AppendFormat("outptu_dir_path = File.join(config['outputdir'], \"{0}\")\n", subDirName);
                    Script.AppendFormat("{0}.copy_result_to(outptu_dir_path)\n", GetId(name));
                }
            }
            return true;
        }
        /// <summary>
        /// Only in single mode, writes a Ruby block that, after a successful run, stores the main
        /// output file path in a text file inside the shared work directory, named after the
        /// running script.
        /// </summary>
        public void AddOutputFilePathFile(string name, string outputKey)
        {
            if (!IsValid(name))
            {
                return;
            }
            if(!IsSingle())
            {
                return;
            }
            Script.AppendFormat("if {0}.result == :Success\n", GetId(name));
            Script.Append("  task_name = File.basename(__FILE__, '.rb')\n");
            Script.Append("  output_file_path_file_path = File.join(config['shared_workdir'], \"#{task_name}_output_file_path.txt\")\n");
            Script.Append("  File.open(output_file_path_file_path, 'w:utf-8'){|f|\n");
            Script.AppendFormat("    if {0}.output_file_result.is_valid?\n", GetId(name));
            Script.AppendFormat("      f << {0}.output_file_result.main_output_file.file_resource.to_str\n", GetId(name));
            // Without an output key there is no else branch, so an invalid output file result
            // leaves the opened text file empty.
            if (!string.IsNullOrEmpty(outputKey)) {
                Script.Append("    else\n");
                Script.AppendFormat("      f << {0}['{1}'].to_str\n", GetId(name), outputKey);
            }
            Script.Append("    end\n");
            Script.Append("  }\n");
            Script.Append("end\n");
        }

        /// <summary>
        /// Each call appends another closing end, so call it once, after all other additions.
        /// </summary>
        public override string ToString()
        {
            AddSuffix();
            return Script.ToString();
        }
        /// <summary>
        /// Opens the session block that AddSuffix closes and binds config from the first
        /// command-line argument; the parser requires these header lines before any component line.
        /// </summary>
        void AddPrefix()
        {
            Script.Append("require 'canvas'\n");
            Script.Append("CANVAS::Session.open do |session|\n");

            Script.Append("config = session.parse_config(ARGV[0])\n");
            Script.Append("session.shared_workdir = config['shared_workdir']\n");
        }
        void AddSuffix()
        {
            Script.Append("end");
        }
    }
}
