/*
 * Holds the application's fixed values: version strings, file and folder names, upgrade file
 * patterns, limits, timer intervals and icon paths. It also derives the removable-drive root at
 * type initialization and parses dotted version strings into integer arrays. BACKUP_PATH and
 * UPGRADE_PATH are static readonly, not const, because they depend on an environment variable read
 * at startup.
 */
namespace Jalbevio.Development.UIApplication
{
    using System;
    using System.Linq;

    public class UIAppConstants
    {
        public const string SW_VERSION_STRING = "1.0.4.1968";
        public const string MINIMUM_INST_VERSION = "1.0.3.1958";
        public const string APP_VENDOR_NAME = "Jalbevio";
        public const string APP_PRODUCT_NAME = "BenchSmart96";
        public const string SYSTEM_DATA_FILENAME = "PTSystemData.dat";
        public const string USER_DATA_DIR = "PTUsers";
        public const string USER_DATA_FILEBASE = "PTUser_";
        public const string USER_SETTINGS_FILEBASE = "PTUser_Settings_";
        public const string USER_DATA_FILE_EXT = ".dat";
        /// <summary>
        /// The removable drive's root, where backups, upgrade setups and copied log files are: D:\,
        /// or the folder named by the environment variable JALBEVIO_REMOVABLE_DRIVE, which then
        /// stands for the drive.
        /// </summary>
        public static readonly string BACKUP_PATH = DriveRoot(Environment.GetEnvironmentVariable("JALBEVIO_REMOVABLE_DRIVE"));
        public const string BACKUP_EXTENSION = ".rtb";
        /// <summary>
        /// Same folder as BACKUP_PATH, so backups and upgrade setups share the drive root.
        /// </summary>
        public static readonly string UPGRADE_PATH = BACKUP_PATH;
        public const string UPGRADE_EXTENSION = ".exe";
        public const string INST_UPGRADE_PREFIX = "JalbevioBST96UpgradeSetup_";
        public const string INST_UPGRADE_FILE_SPEC = "JalbevioBST96UpgradeSetup*.exe";
        public const string TERM_UPGRADE_PREFIX = "JalbevioPipetteTerminalSetup_";
        public const string TERM_UPGRADE_FILE_SPEC = "JalbevioPipetteTerminalSetup*.exe";
        public const string UNDEFINED_SERIAL_NUMBER = "000000000";
        public const int MAX_COMM_DEVICES = 10;
        public const double FLT_PERCENT_100 = 100f;
        public const int INT_PERCENT_100 = 100;
        public const int MS_PER_SECOND = 1000;
        public const int EVENT_INTERVAL_MS = 100;
        public const int BATTERY_CHECK_MS = 5000;
        public const int EDIT_CHECK_MS = 15000;
        public const int MAX_USERS = 20;
        public const int MAX_USER_ID_CHARS = 16;
        public const int MAX_USER_PW_CHARS = 16;
        public const int MAX_PRESETS = 20;
        public const int MAX_PRESET_ID_CHARS = 8;
        public const string USB_ICON = "Images/usbwhiteicon.png";
        public const string BLUETOOTH_ICON = "Images/bluetoothwhiteicon.png";
        public const string BATTERY_100_PCT_ICON = "Images/battery4_4.png";
        public const string BATTERY_75_PCT_ICON = "Images/battery3_4.png";
        public const string BATTERY_50_PCT_ICON = "Images/battery2_4.png";
        public const string BATTERY_25_PCT_ICON = "Images/battery1_4.png";
        public const string BATTERY_0_PCT_ICON = "Images/battery0_4.png";
        public const string BATTERY_0_PCT_ICON_RED = "Images/battery0_4red.png";
        public const string CHARGING_ICON = "Images/chargingicon.png";

        /// <summary>
        /// Null gives "D:\". Otherwise trailing slashes and backslashes are trimmed and one
        /// platform separator is appended: "E:/backup/" becomes "E:/backup\" on Windows.
        /// </summary>
        private static string DriveRoot(string folder)
        {
            return folder == null ? "D:\\" : folder.TrimEnd('/', '\\') + System.IO.Path.DirectorySeparatorChar;
        }

        /// <summary>
        /// Splits on dots and converts each part: "1.0.4.1968" gives [1, 0, 4, 1968]. The number of
        /// parts isn't checked, so "1.0" gives two elements.
        /// </summary>
        public static int[] ParseVersion(string verString)
        {
            var sa = verString.Split('.');
            int size = sa.Count();
            int[] ia = new int[size];

            for (int n = 0; n < size; n++)  // Should be 4: Major.Minor.Issue.Build
            {
                try
                {
                    ia[n] = Convert.ToInt32(sa[n]);
                }
                catch (Exception)
                {
                    // Any part that fails conversion, such as "x" or an empty part from "1..2", is
                    // rethrown as a plain Exception and the original exception is dropped.
                    throw new Exception("ParseVersion failed: Invalid format");
                }
            }

            return(ia);
        }
    }
}
