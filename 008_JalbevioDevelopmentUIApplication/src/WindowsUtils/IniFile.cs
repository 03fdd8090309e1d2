using System.IO;
using PeanutButter.INI;

namespace Jalbevio.WindowsUtils
{
    /// <summary>
    /// One INI file ([section] headers, key=value lines). Like the Windows profile-string calls,
    /// every load reads the file and every store writes it, so instances on the same file agree.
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

        public string LoadValue(string section, string key, string defaultValue)
        {
            lock (fileLock)
            {
                if (!File.Exists(_path))
                {
                    return defaultValue;
                }
                return new INIFile(_path).GetValue(section, key, defaultValue);
            }
        }

        /// <summary>
        /// Creates the file, and its folder, when missing.
        /// </summary>
        public void StoreValue(string section, string key, string value)
        {
            lock (fileLock)
            {
                INIFile ini = new INIFile(_path);
                ini.SetValue(section, key, value);
                ini.Persist();
            }
        }
    }
}
