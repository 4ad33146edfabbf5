/*
 * Reads INI data in two ways: single values from a file on disk through the Windows profile API,
 * and whole INI text into one flat dictionary through the IniParser library. InternalKey flattens
 * section keys with a prefix, which keeps them apart from global keys of the same name.
 */
using System;
using System.Collections.Generic;
using IniParser;
using IniParser.Model;
using System.Runtime.InteropServices;
using System.Text;

namespace ScenarioParser
{
    internal class IniFile
    {
        //https://github.com/rickyah/ini-parser/wiki
        [DllImport("KERNEL32.DLL", EntryPoint = "GetPrivateProfileString", CharSet = CharSet.Ansi)]
        private static extern uint GetPrivateProfileString(string lpAppName, string lpKeyName, string lpDefault, StringBuilder lpReturnedString, uint nSize, string lpFileName);
        /// <summary>
        /// Returns an empty string when the file, section or key is missing; the buffer starts at
        /// 32 characters, and longer values come back truncated by the API.
        /// </summary>
        public static string GetValue(string iniFilePath, string section, string key)
        {
            StringBuilder temp = new StringBuilder(32);
            GetPrivateProfileString(section, key, "", temp, Convert.ToUInt32(temp.Capacity), iniFilePath);
            return temp.ToString();
        }
        /// <summary>
        /// Null or empty text gives true and an empty dictionary, and a parse failure returns
        /// false. A repeated flattened key keeps the last value read.
        /// </summary>
        public static bool ParseIniString(string iniString, out Dictionary<string, string> keyToValue)
        {
            keyToValue = new Dictionary<string, string>();
            if (string.IsNullOrEmpty(iniString))
            {
                return true;
            }
            try
            {
                var configParser = new StreamIniDataParser();
                IniData data = configParser.Parser.Parse(iniString);
                foreach (var keyAndValue in data.Global)
                {
                    keyToValue[keyAndValue.KeyName] = keyAndValue.Value;
                }
                foreach(var section in data.Sections)
                {
                    foreach(var keyAndValue in section.Keys)
                    {
                        string key = InternalKey(section.SectionName, keyAndValue.KeyName);
                        keyToValue[key] = keyAndValue.Value;
                    }
                }
            }
            catch
            {
                return false;
            }
            return true;
        }
        /// <summary>
        /// e.g. section Scenario and key Path give $Scenario_Path.
        /// </summary>
        internal static string InternalKey(string section, string key)
        {
            return string.Format("${0}_{1}", section, key);
        }
    }
}
