/*
 * Singleton holding terminal-wide settings: the application's data and base paths, the UI
 * language, and pushes of user and system settings into the remote SetupData. It reads from
 * TerminalUserData and TerminalSystemData and writes into the PipetteDataProxy's SetupData. After
 * that it calls UpdateAll on that object as a RemoteDataGroup. The language code 99 toggles a
 * special display mode and remembers the previous choice.
 */
namespace Jalbevio.Development.UIApplication
{
    using System.IO;
    using System.Threading;
    using System.Globalization;
    using Jalbevio.Development.RAP;

    /// <summary>
    /// Displayable settings
    /// </summary>
    public class TerminalSettings
    {
        // Singleton variables
        private static volatile TerminalSettings instance;
        private static object syncRoot = new object();

        /// <summary>
        /// Source of SetupData; _sd reads through it on every access, so UpdateUserSettings and
        /// UpdateRemoteSystemSettings need a connection that has produced SetupData.
        /// </summary>
        private PipetteDataProxy _pdp;
        // The terminal makes this object before it connects, when there is no SetupData yet.
        private Jalbevio.Development.E4Remote.SetupData _sd { get { return _pdp.SetupData; } }
        private TerminalUserData _tud;
        private TerminalSystemData _tsd;
        /// <summary>
        /// True while code 99 is in effect.
        /// </summary>
        private bool _dispIDActive;
        /// <summary>
        /// Last language code other than 99, restored when code 99 is toggled off.
        /// </summary>
        private uint _savedLangCode;

        public static TerminalSettings Instance
        {
            get
            {
                if (instance == null)
                {
                    lock (syncRoot)
                    {
                        if (instance == null)
                            instance = new TerminalSettings();
                    }
                }
                return instance;
            }
        }

        /// <summary>
        /// Both paths start as the Windows Forms per-user application data path until
        /// SetApplicationFilePaths replaces them.
        /// </summary>
        private string _appFilePath = System.Windows.Forms.Application.UserAppDataPath;

        private string _appBasePath = System.Windows.Forms.Application.UserAppDataPath;

        /// <summary>
        /// Public although Instance provides the shared object. It applies the default system
        /// language, which also touches MainFrame.Instance.
        /// </summary>
        public TerminalSettings()
        {
            _pdp = PipetteDataProxy.Instance;
            _tud = TerminalUserData.Instance;
            _tsd = TerminalSystemData.Instance;

            // Initialize the default system settings
            SetAppLanguage(_tsd.DefaultLanguageCode);
        }

        public void SetApplicationFilePaths(string appFilePath, string appBasePath)
        {
            _appFilePath = appFilePath;
            _appBasePath = appBasePath;
        }

        public string GetApplicationFilePath()
        {
            return (_appFilePath);
        }
        
        public string GetApplicationBasePath()
        {
            return (_appBasePath);
        }
        /// <summary>
        /// Fixed subfolders of the base path, for example base C:\App gives C:\App\BSRestoreSave.
        /// </summary>
        public string GetApplicationRestoreSavePath()
        {
            return Path.Combine(_appBasePath, "BSRestoreSave");
        }
        
        public string GetApplicationUpgradeSavePath()
        {
            return Path.Combine(_appBasePath, "BSUpgradeSave");
        }

        /// <summary>
        /// The first 99 sets the mode and shows culture "uz". A second 99 restores the saved code,
        /// so with 2 saved it returns to "es". Any other code is saved and leaves _dispIDActive as
        /// it is.
        /// </summary>
        public void SetAppLanguage(uint langCode)
        {
            string code = "en";

            if (langCode == 99)
            {
                // Display IDs, special handling
                if (_dispIDActive == true)
                {
                    // restore to most recent user selected language
                    langCode = _savedLangCode;
                    _dispIDActive = false;
                }
                else
                    _dispIDActive = true;
            }
            else
                _savedLangCode = langCode; // always saving latest user selection

            // Only code 4 turns the Chinese font on; every other code turns it off.
            bool setChineseFonts = false;
            switch (langCode)
            {
                case 0:     
                    code = "en";
                    break;
                case 1:     
                    code = "de";
                    break;
                case 2:     
                    code = "es";
                    break;
                case 3:     
                    code = "fr";
                    break;
                case 4:
                    setChineseFonts = true;
                    code = "zh-CHS";
                    break;
                case 5:
                    code = "ja";
                    break;
                case 99:
                    code = "uz";
                    break;
                // Unknown codes keep "en", though they were still saved as the user's choice.
                default:    
                    break;
            }

            // Changes only the calling thread's UI culture.
            Thread.CurrentThread.CurrentUICulture = new CultureInfo(code);
            MainFrame.Instance.SetChineseFont(setChineseFonts);
        }

        /// <summary>
        /// Applies the language locally, then copies user values into SetupData and pushes them.
        /// The casts drop high bits, so a sound level of 300 becomes the byte 44.
        /// </summary>
        public void UpdateUserSettings()
        {
            SetAppLanguage(_tud.LanguageCode);
            _sd.usLangCode = (byte)_tud.LanguageCode;
            _sd.usSoundLevel = (byte)_tud.RemoteSoundLevel;
            _sd.usBrightness = (short)_tud.RemoteBrightness;

            ((RemoteDataGroup)_sd).UpdateAll();
        }

        /// <summary>
        /// Copies date and time formats into SetupData with byte casts, then pushes them with the
        /// group's UpdateAll.
        /// </summary>
        public void UpdateRemoteSystemSettings()
        {
            _sd.usDateFormat = (byte)_tsd.DateFormat;
            _sd.usTimeDispFormat = (byte)_tsd.TimeFormat;
            ((RemoteDataGroup)_sd).UpdateAll();
        }
    }
}
