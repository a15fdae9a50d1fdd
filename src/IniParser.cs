/*
 * Reads an INI file once, in the constructor, into a map of sections to key/value pairs. Section
 * and key lookups both ignore case. After that, GetSettings and GetSetting only look up the map,
 * returning null when a section or key is absent. A path with no file makes the constructor throw
 * FileNotFoundException.
 */
using System;
using System.IO;
using System.Collections.Generic;

namespace AgnosticPaymentListener
{
    public class IniParser
    {
        private string iniFilePath;
        /// <summary>
        /// InvariantCultureIgnoreCase on both levels means "[logging]" and "[Logging]" are the same
        /// section.
        /// </summary>
        private Dictionary<string, Dictionary<string, string>> keyPairs =
          new Dictionary<string, Dictionary<string, string>>(StringComparer.InvariantCultureIgnoreCase);

        /// <summary>
        /// Opens the INI file at the given path and enumerates the values in the IniParser.
        /// </summary>
        /// <param name="iniPath">Full path to INI file.</param>
        public IniParser(string iniPath)
        {
            TextReader iniFile = null;
            string strLine = null;
            string currentRoot = null;

            iniFilePath = iniPath;

            if (File.Exists(iniPath))
            {
                try
                {
                    iniFile = new StreamReader(iniPath);

                    // Lines are read one at a time until ReadLine returns null at end of file.
                    strLine = iniFile.ReadLine();

                    while (strLine != null)
                    {
                        strLine = strLine.Trim();

                        // Blank lines and lines starting with "//" are skipped; no other comment
                        // marker is recognised.
                        if (!string.IsNullOrEmpty(strLine) && !strLine.StartsWith("//"))
                        {
                            if (strLine.StartsWith("[") && strLine.EndsWith("]"))
                            {
                                // A header "[Logging]" becomes section "Logging"; only the
                                // brackets are removed, so spaces inside them are kept.
                                currentRoot = strLine.Substring(1, strLine.Length - 2);
                            }
                            else
                            {
                                int equalSignIndex = strLine.IndexOf("=");
                                // Settings that appear before any header are filed under the
                                // section "ROOT".
                                if (currentRoot == null)
                                {
                                    currentRoot = "ROOT";
                                }
                                // Key and value are split at the first '=', so "Title=a=b" gives
                                // key "Title" and value "a=b". A line with no '=' gets an empty
                                // key and is dropped below.
                                string key = equalSignIndex < 0 ? string.Empty : strLine.Substring(0, equalSignIndex).Trim();
                                string value = strLine.Substring(equalSignIndex + 1).Trim();

                                // Allows for duplicate setting names, by overwriting previous setting by the same name
                                if (!string.IsNullOrEmpty(key))
                                {
                                    // When a key repeats within a section, the later line's value
                                    // replaces the earlier one.
                                    if (keyPairs.ContainsKey(currentRoot))
                                    {
                                        if (keyPairs[currentRoot].ContainsKey(key))
                                        {
                                            keyPairs[currentRoot][key] = value;
                                        }
                                        else
                                        {
                                            keyPairs[currentRoot].Add(key, value);
                                        }
                                    }
                                    else
                                    {
                                        Dictionary<string, string> setting = new Dictionary<string, string>(StringComparer.InvariantCultureIgnoreCase);
                                        setting.Add(key, value);

                                        keyPairs.Add(currentRoot, setting);
                                    }
                                }
                            }
                        }
                        strLine = iniFile.ReadLine();
                    }
                }
                catch (Exception ex)
                {
                    // The exception is rethrown, and the finally block still closes the reader
                    // first.
                    throw ex;
                }
                finally
                {
                    if (iniFile != null)
                        iniFile.Close();
                }
            }
            else
            {
                throw new FileNotFoundException("Unable to locate " + iniPath);
            }
        }

        /// <summary>
        /// Returns the settings for the given section.
        /// </summary>
        /// <param name="sectionName">Section name.</param>
        public Dictionary<string, string> GetSettings(string sectionName)
        {
            // Returns the parser's own inner dictionary, not a copy, so a caller's changes show up
            // in later GetSetting calls.
            if (keyPairs.ContainsKey(sectionName))
            {
                return keyPairs[sectionName];
            }

            return null;
        }

        /// <summary>
        /// Returns the value for the given section, key pair.
        /// </summary>
        /// <param name="sectionName">Section name.</param>
        /// <param name="settingName">Key name.</param>
        public string GetSetting(string sectionName, string settingName)
        {
            // Both the section and the key must exist, otherwise null is returned.
            if (keyPairs.ContainsKey(sectionName) && keyPairs[sectionName].ContainsKey(settingName))
            {
                return keyPairs[sectionName][settingName];
            }

            return null;
        }
    }
}
