using System;
using System.Collections.Generic;
using System.IO;

namespace Jalbevio.WindowsUtils
{
    /// <summary>
    /// One INI file: "[section]" headers and "key=value" lines, names compared without regard to
    /// case. Like the Windows profile-string calls, every load reads the file and every store
    /// rewrites it, so instances on the same file agree; other lines are kept as they are.
    /// </summary>
    public class IniFile
    {
        private static readonly object fileLock = new object();
        private string _path;

        public IniFile(string path)
        {
            _path = path;
        }

        public void Delete()
        {
            lock (fileLock)
            {
                if (File.Exists(_path))
                {
                    File.Delete(_path);
                }
            }
        }

        /// <summary>
        /// Returns null when the file, the section or the key is missing.
        /// </summary>
        public string LoadValue(string section, string key)
        {
            return LoadValue(section, key, null);
        }

        /// <summary>
        /// The value is trimmed, and a pair of enclosing double quotes is removed.
        /// </summary>
        public string LoadValue(string section, string key, string defaultValue)
        {
            lock (fileLock)
            {
                if (!File.Exists(_path))
                {
                    return defaultValue;
                }
                List<string> lines = new List<string>(File.ReadAllLines(_path));
                int sectionEnd;
                int line = FindKey(lines, section, key, out sectionEnd);
                if (line < 0)
                {
                    return defaultValue;
                }
                string value = lines[line].Substring(lines[line].IndexOf('=') + 1).Trim();
                if ((value.Length >= 2) && value.StartsWith("\"") && value.EndsWith("\""))
                {
                    value = value.Substring(1, value.Length - 2);
                }
                return value;
            }
        }

        /// <summary>
        /// Replaces the key's line, or adds it at the end of its section, adding the section at the
        /// end of the file when it is missing. The file is created when missing, its folder is not.
        /// </summary>
        public void StoreValue(string section, string key, string value)
        {
            lock (fileLock)
            {
                List<string> lines = new List<string>();
                if (File.Exists(_path))
                {
                    lines.AddRange(File.ReadAllLines(_path));
                }
                string entry = key + "=" + value;
                int sectionEnd;
                int line = FindKey(lines, section, key, out sectionEnd);
                if (line >= 0)
                {
                    lines[line] = entry;
                }
                else if (sectionEnd >= 0)
                {
                    lines.Insert(sectionEnd, entry);
                }
                else
                {
                    lines.Add("[" + section + "]");
                    lines.Add(entry);
                }
                File.WriteAllLines(_path, lines.ToArray());
            }
        }

        /// <summary>
        /// Returns the index of the key's line in the section, or -1. sectionEnd is the index after
        /// the section's last key line, or -1 when the section is missing.
        /// </summary>
        private static int FindKey(List<string> lines, string section, string key, out int sectionEnd)
        {
            sectionEnd = -1;
            bool inSection = false;
            for (int i = 0; i < lines.Count; i++)
            {
                string text = lines[i].Trim();
                if (text.StartsWith("[") && text.EndsWith("]"))
                {
                    inSection = String.Equals(text.Substring(1, text.Length - 2).Trim(), section, StringComparison.OrdinalIgnoreCase);
                    if (inSection)
                    {
                        sectionEnd = i + 1;
                    }
                }
                else if (inSection && (text.IndexOf('=') > 0))
                {
                    sectionEnd = i + 1;
                    if (String.Equals(text.Substring(0, text.IndexOf('=')).Trim(), key, StringComparison.OrdinalIgnoreCase))
                    {
                        return i;
                    }
                }
            }
            return -1;
        }
    }
}
