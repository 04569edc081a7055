/*
 * The constructor parses the file into a map from section name to key/value pairs, and Read and
 * KeyExists then answer from that map under a lock on it. Write changes the map and regenerates
 * the whole file from it. A missing file gives an empty map, and the file is first created by the
 * first Write.
 */
using System.Collections.Generic;
using System.IO;

namespace SharedGenericComponents
{
    /// <summary>
    /// Reads an ini file once and writes the whole file back on every Write. Values are kept as
    /// they are, so JSON values stay intact.
    /// </summary>
    public class IniFile
    {
        private string path;
        private Dictionary<string, Dictionary<string, string>> sections = new Dictionary<string, Dictionary<string, string>>();

        public IniFile(string path)
        {
            this.path = path;
            if (!File.Exists(path))
            {
                return;
            }

            // Lines before the first section header have no section and are skipped.
            Dictionary<string, string> section = null;
            foreach (string line in File.ReadAllLines(path))
            {
                string trimmedLine = line.Trim();
                int separatorIndex = trimmedLine.IndexOf('=');
                if (trimmedLine.StartsWith("[") && trimmedLine.EndsWith("]"))
                {
                    // A header seen twice reopens the same section, so the keys under both headers
                    // are merged.
                    section = getSection(trimmedLine.Substring(1, trimmedLine.Length - 2));
                }
                else if (section != null && separatorIndex > 0)
                {
                    // Only the first '=' splits the line, and the key is trimmed while the value
                    // after it is not: "id = a=b" gives key "id" and value " a=b". A line that
                    // starts with '=' or has none is skipped, and a repeated key keeps its last
                    // value.
                    section[trimmedLine.Substring(0, separatorIndex).Trim()] = trimmedLine.Substring(separatorIndex + 1);
                }
            }
        }

        private Dictionary<string, string> getSection(string name)
        {
            if (!sections.ContainsKey(name))
            {
                sections[name] = new Dictionary<string, string>();
            }
            return sections[name];
        }

        /// <summary>
        /// Returns "" when the key is absent.
        /// </summary>
        public string Read(string key, string section)
        {
            lock (sections)
            {
                return KeyExists(key, section) ? sections[section][key] : "";
            }
        }

        public bool KeyExists(string key, string section)
        {
            lock (sections)
            {
                return sections.ContainsKey(section) && sections[section].ContainsKey(key);
            }
        }

        public void Write(string key, string value, string section)
        {
            lock (sections)
            {
                getSection(section)[key] = value;

                // Only headers and key=value lines are produced, so blank or other lines in the
                // file as it was read are not written back.
                List<string> lines = new List<string>();
                foreach (KeyValuePair<string, Dictionary<string, string>> entry in sections)
                {
                    lines.Add("[" + entry.Key + "]");
                    foreach (KeyValuePair<string, string> keyValue in entry.Value)
                    {
                        lines.Add(keyValue.Key + "=" + keyValue.Value);
                    }
                }
                File.WriteAllLines(path, lines);
            }
        }
    }
}
