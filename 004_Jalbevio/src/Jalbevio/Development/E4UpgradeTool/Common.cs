using System;
using System.IO;
using System.Windows.Forms;

namespace Jalbevio.Development.E4UpgradeTool
{
    /// <summary>
    /// Folders and texts shared by the upgrade tool's forms. Everything lives under the user's
    /// local application data folder, in Jalbevio\FWArchive (archived firmware) and
    /// Jalbevio\LogFiles (the fatal error log); each folder is created when first asked for.
    /// </summary>
    static class Common
    {
        private const string BASE_FOLDER = "Jalbevio";
        private const string ARCHIVE_FOLDER = "FWArchive";
        private const string LOG_FOLDER = "LogFiles";
        private const string LOG_FILE = "E4UpgradeToolLog.txt";

        /// <summary>
        /// The folder holding the archived E4UPGRADE_*.dfu images and their .xml files.
        /// </summary>
        public static string ArchivePath
        {
            get { return Folder(ARCHIVE_FOLDER); }
        }

        /// <summary>
        /// The log file that fatal errors are appended to.
        /// </summary>
        public static string Logfile
        {
            get { return Path.Combine(Folder(LOG_FOLDER), LOG_FILE); }
        }

        /// <summary>
        /// Header line of a log entry: date, time and the tool's name and version.
        /// </summary>
        public static string DTVInfo
        {
            get
            {
                return DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "  " +
                    Application.ProductName + " V" + Application.ProductVersion;
            }
        }

        private static string Folder(string name)
        {
            string path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                BASE_FOLDER, name);
            Directory.CreateDirectory(path);
            return path;
        }
    }
}
