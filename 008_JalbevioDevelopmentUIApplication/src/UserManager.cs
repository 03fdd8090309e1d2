#region File Description
//
//  FILENAME      : UserManager.cs
//
//  PURPOSE       : This class is responsible for all user management.
//
#endregion // File Description

using System;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using log4net;
using Jalbevio.Development.E4Remote;	  // for RemoteMethods
using Jalbevio.Development.RAP;	
using Jalbevio.WindowsUtils;
using Jalbevio.Development.UIEngine;    // for UIEvent etc.

namespace Jalbevio.Development.UIApplication
{
    /// <summary>
    /// This manages user profiles and logins.  Each profile has its own file, stored in application/PTUsers/<username>/
    /// This includes creating, opening, and closing user profiles and initializing them as necessary
    /// </summary>
    public class UserManager
    {
        // log4net instance
        private static readonly ILog log = LogManager.GetLogger(typeof(UserManager));

		/// <summary>
		/// volatile keeps the double-checked lock in Instance from handing out a reference before
		/// the constructor has finished on another thread.
		/// </summary>
		private static volatile UserManager instance;
		private static object syncRoot = new Object();

		/// <summary>
		/// Lazily created singleton. The second null test inside the lock stops two threads that
		/// both passed the first test from each building an instance.
		/// </summary>
		public static UserManager Instance
		{
			get 
			{
				if (instance == null) 
				{
					lock (syncRoot) 
					{
						if (instance == null) 
							instance = new UserManager();
					}
				}

				return instance;
			}
		}

		const int MAX_WIN_BRIGHTNESS = 100;  // Highest percent Windows brightness
        private const int SEED_VALUE = 1234; 

        private const string DEFAULT_PW = "NOPASS";

        // Return codes from UserManager methods
        public const int ERR_OK = 0;
        public const int ERR_NO_USERS_AVAIL = -1;
        public const int DUPLICATE_USER_EXISTS = -2;
        public const int USER_NAME_IS_INVALID = -3;
        public const int PASSWORD_IS_INVALID = -4;

        public const string ADMIN_NAME = "ADMIN";

        string _loginUsername = "";

        TerminalSystemData _tsd;
        PipetteDataProxy _pdp;
        PresetManager _pmp;
        ModelConfiguration _mc;
        TerminalSettings _ts;
        bool _loginValid = false;
        bool _adminActive = false;
        ConfigFileServer _userSettingsDataServer;
        ConfigFileServer _userModeDataServer;
        TerminalUserData _tud;
        string _userSettingsDataPath = null; // The file path for the current user

        string _userModeDataPath = null; // The file path for the user mode data

        // 
        // Mode data groups
        // 
        RemoteDataGroupServer _basicServer = null;
        RemoteDataGroupServer _advancedServer = null;
        RemoteDataGroupServer _multiDispenseServer = null;
        RemoteDataGroupServer _reverseServer = null;
        RemoteDataGroupServer _diluteServer = null;
        MainFrame _mf;

        /// <summary>
        /// Constructor
        /// </summary>
        private UserManager()
        {
            _tsd = TerminalSystemData.Instance;
            _pdp = PipetteDataProxy.Instance;
            _pmp = PresetManager.Instance;
            _ts = TerminalSettings.Instance;

            // The model configuration is cached here and later supplies modelStr for PresetManager
            // and for the mode data file name.
            _mc = _pdp.ModelConfiguration;
            if (_mc == null)
            {
                throw new Exception("UserManager instantiated before ModelConfiguration is available!");
            }
            _mf = MainFrame.Instance;
        }

        /// <summary>
        /// Get the current active username
        /// </summary>
        /// <returns></returns>
        public string GetActiveUsername()
        {
            return _loginUsername;
        }

        /// <summary>
        /// Get index for user
        /// </summary>
        /// <param name="userID"></param>
        /// <returns></returns>
        private int GetUserIndex( string userID )
        {
            for (int i = 0; i <= 20; i++)
            {
                string name = _tsd.GetUserName(i);
                if ( name.Equals(userID) )
                {
                    return i;
                }
            }
            return -1;

        }

        public bool IsValidUserID(string userID)
        {
            bool retVal = false;
            if (GetUserIndex(userID) >= 0)
            {
                retVal = true;
            }
            return retVal;
        }

        /// <summary>
        /// Encode the given password
        /// </summary>
        /// <param name="userName"></param>
        /// <param name="password"></param>
        /// <returns></returns>
        private static string EncodePassword(string userName, string password)
        {
            // An empty password is replaced by DEFAULT_PW before hashing. A user with no password
            // therefore still has a non-empty stored hash.
            if (password.Length == 0)
            {
                password = DEFAULT_PW; // If not set, will just be NOPASS
            }

            string encPwStr = userName + password + (userName.Length * SEED_VALUE).ToString();

            return encPwStr;
        }

        /// <summary>
        /// Get the encoded password hash for the given password
        /// </summary>
        /// <param name="userName"></param>
        /// <param name="password"></param>
        /// <returns></returns>
        public static string GetPasswordHash(string userName, string password)
        {
            string encPwStr = EncodePassword(userName, password);

            string pwHash = PasswordHash.CreateHash(encPwStr);

            return pwHash;
        }

        /// <summary>
        /// Return number of users
        /// </summary>

        public int UserCount() 
        {
            int count = 0;
            for (int i = 0; i <= 20; i++)
            {
                string name = _tsd.GetUserName(i);
                if (name.Length > 0)
                {
                    count++;
                }
            }
            return count;
        }

        /// <summary>
        /// Return the username at the given index, or empty string if invalid or empty
        /// </summary>
        /// <param name="index"></param>
        /// <returns></returns>

        public string GetUsername(int index)
        {
            int foundIndex = 0;
            string userName = "";

            int i = 0;
            for (i = 0; i <= 20; i++)
            {
                userName = _tsd.GetUserName(i);
                if (userName.Length > 0)
                {
                    if (index == foundIndex)
                    {
                        break;
                    }
                    foundIndex++;
                }

            }

            // The loop only runs past its bound when no match was found. In that case userName
            // holds the last slot's name, which is cleared here so the result is "".
            if (i > 20)
            {
                userName = "";
            }

            return userName;
        }

        /// <summary>
        /// True while at least one slot still has an empty name.
        /// </summary>
        public bool CanAddUser()
        {
            bool retVal = false;
            int openIndex = GetUserIndex("");
            if (openIndex != -1)
            {
                retVal = true;
            }

            return retVal;
        }

        /// <summary>
        /// Add user with this username
        /// </summary>
        /// <param name="userName"></param>
        /// <returns></returns>
        public int AddUser(string userName)
        {
            if (GetUserIndex(userName) != -1)
            {
                return DUPLICATE_USER_EXISTS;
            }

            int openIndex = GetUserIndex("");
            if (openIndex == -1)
            {
                return ERR_NO_USERS_AVAIL;
            }

            _tsd.SetUserName(openIndex, userName);
            string pwHash = GetPasswordHash(userName, "");
            _tsd.SetUserPWHash(openIndex, pwHash);
            // A reset count makes the first successful Login report firstLogin = true.
            _tsd.ResetUserLoginCount(openIndex);

            // The slot is persisted before the directory is created. A failure in Create leaves
            // the user registered with no directory, and SetupUserData creates the directory again
            // at login.
            _tsd.UpdateAll();

            // Create the directory for the user
            string userDataDir = UserDataDir(userName);
            DirectoryInfo di = new DirectoryInfo(userDataDir);
            di.Create();

            return ERR_OK;
        }

        /// <summary>
        /// Delete the user information
        /// Also, delete the user directory tree if parameter is true
        /// </summary>

        public bool DeleteUser(string userName, bool deleteFiles)
        {
            bool retVal = true;
            int userIndex = GetUserIndex(userName);
            if (userIndex == -1)
            {
                return false;
            }
            // Emptying the name frees the slot for GetUserIndex("") and AddUser.
            _tsd.SetUserName(userIndex, "");
            _tsd.SetUserPWHash(userIndex, "");
            _tsd.UpdateAll();

            if (deleteFiles)
            {
                try
                {
                    string userDataDir = UserDataDir(userName);
                    DirectoryInfo di = new DirectoryInfo(userDataDir);
                    di.Delete(true);
                }
                catch (Exception)
                {
                    retVal = false;
                }
            }

            return retVal;
        }

        /// <summary>
        /// Delete the admin directory tree
        /// </summary>

        public bool DeleteAdminFiles()
        {
            bool retVal = true;
            try
            {
                string userDataDir = UserDataDir(ADMIN_NAME);
                DirectoryInfo di = new DirectoryInfo(userDataDir);
                di.Delete(true);
            }
            catch (Exception)
            {
                retVal = false;
            }

            return retVal;
        }

        /// <summary>
        /// Delete all (normal) users info and ALL files
        /// </summary>

        public bool DeleteAllUsers()
        {
            bool retVal = false;
            for (int i = 0; i < 20; i++)
            {
                string userName = _tsd.GetUserName(i);
                if (!userName.Equals("") && !userName.Equals(ADMIN_NAME))
                {
                    retVal |= DeleteUser(userName, true);
                }
            }
            return retVal;
        }

        /// <summary>
        /// Perform a factory reset - this should totally wipe out all user and system settings
        /// and set everything back to factory defaults.  USE WITH EXTREME CAUTION!!
        /// </summary>
        public void FactoryReset()
        {
            log.Warn("Factory reset deleting all user files");
            DeleteAllUsers();

            log.Warn("Factory reset deleting all admin files");
            DeleteAdminFiles();

            // Reset the configuration from the backup
            if (!_tsd.ResetConfiguration())
            {
                log.Error("Factory reset FAILED - ResetConfiguration was unsuccessful");
                return;
            }

            log.Warn ("Factory reset performed SUCCESSFULLY");
        }

        /// <summary>
        /// Set user password
        /// </summary>
        /// <param name="userName"></param>
        /// <param name="password"></param>
        /// <param name="byAdmin"></param>
        /// <returns></returns>

        public int SetUserPassword(string userName, string password, bool byAdmin)
        {
            int userIndex = GetUserIndex(userName);
            if (userIndex == -1)
            {
                return USER_NAME_IS_INVALID;
            }

            string pwHash = GetPasswordHash(userName, password);

            _tsd.SetUserPWHash(userIndex, pwHash);
            if (byAdmin)
            {
                _tsd.ResetUserLoginCount(userIndex);
            }

            _tsd.UpdateAll();

            return ERR_OK;
        }

        /// <summary>
        /// Validate the password for the given user
        /// </summary>
        /// <param name="userName"></param>
        /// <param name="password"></param>
        /// <param name="pwHash"></param>
        /// <returns></returns>

        private bool PasswordValid(string userName, string password, string pwHash)
        {
            bool retVal = false;

            string encPwStr = EncodePassword(userName, password);

            retVal = PasswordHash.ValidatePassword(encPwStr, pwHash);

            return retVal;
        }

        /// <summary>
        /// Returns true if password required - return false if userName is invalid
        /// </summary>
        /// <param name="userName"></param>
        /// <returns></returns>

        public bool PasswordRequired(string userName)
        {
            bool retVal = true;
            int userIndex = GetUserIndex(userName);
            if (userIndex >= 0)
            {
                string pwHash = _tsd.GetUserPWHash(userIndex);
                if (pwHash.Length == 0)
                {
                    log.Error("System configuration file is corrupt, user: " + userName + " password hash is empty!");
                    return true;
                }
                if (PasswordValid(userName, "", pwHash))
                {
                    retVal = false;
                }
            }
            return retVal;
        }

        /// <summary>
        /// Verify login and load settings if valid
        /// </summary>
        /// <param name="userName"></param>
        /// <param name="password"></param>
        /// <param name="firstLogin"></param>
        /// <returns></returns>

        public bool Login(string userName, string password, ref bool firstLogin)
        {
            _loginValid = false;

            int userIndex = GetUserIndex(userName);
            if (userIndex == -1)
            {
                return false;
            }

            string pwHash = _tsd.GetUserPWHash(userIndex);
            if (PasswordValid(userName, password, pwHash))
            {
                // The name must be set before SetupUserData, which throws on an empty login name
                // and uses it to locate the user's files.
                _loginUsername = userName;
                // IncUserLoginCount evidently returns the count before the increment. Zero
                // therefore means this user has never logged in since the count was last reset.
                firstLogin = (_tsd.IncUserLoginCount(userIndex) == 0);
                SetupUserData();
                _adminActive = userName.Equals(ADMIN_NAME);
                // Set before UpdateRemoteUserSettings, which only sends brightness, sound and LED
                // levels while the login is valid.
                _loginValid = true;

                UpdateRemoteUserSettings();

                MainFrame.Instance.UserID = _loginUsername;
            }

            return _loginValid;
        }

        /// <summary>
        /// Process the head change event
        /// </summary>

        public void HeadChange()
        {
            SetupUserData();

        }

        /// <summary>
        /// Logout current user
        /// </summary>

        public void Logout()
        {
            if (_tud != null)
            {
                _tud.UpdateAll();
            }
            _loginValid = false;
        }




        /// <summary>
        /// Return login state
        /// </summary>

        public bool LoginValid()
        {
            return _loginValid;
        }

        /// <summary>
        /// Return TRUE if admin is logged in
        /// </summary>

        public bool AdminActive()
        {
            return _adminActive;
        }

        /// <summary>
        /// Return the user data directory
        /// </summary>
        /// <param name="userName"></param>
        /// <returns></returns>
        private string UserDataDir(string userName)
        {
            string userDataDir = Path.Combine(TerminalSettings.Instance.GetApplicationFilePath(), "PTUsers");
            userDataDir = Path.Combine(userDataDir, userName);
            return userDataDir;            
        }

        /// <summary>
        /// Build path for user data file from the userName, making sure the fileName includes attributes
        /// that won't confuse PT (endsWith, .dat)
        /// </summary>
        /// <param name="userName"></param>
        /// <returns></returns>
        private string UserSettingsDataFilePath(string userName)
        {
            string fileName = "PTUser_Settings_" + userName + ".dat";
            string path = Path.Combine(UserDataDir(userName), fileName);
            return path;
        }

        /// <summary>
        /// Build path for user mode data file from the userName, making sure the fileName includes attributes
        /// that won't confuse PT (endsWith, .dat)
        /// </summary>
        /// <param name="userName"></param>
        /// <returns></returns>
        private String UserModeDataFilePath(string userName)
        {
            // The model string is part of the file name, so each user keeps separate mode data for
            // each instrument model.
            string modelStr = _pdp.ModelConfiguration.modelStr;
            string fileName = "PTUser_" + modelStr + "_" + userName + ".dat";
            string path = Path.Combine(UserDataDir(userName), fileName);
            return path;
        }

        /// <summary>
        /// Setup the ConfigFileServer, User profile settings, and PresetManager based on the
        /// currently logged in ussername
        /// </summary>
        public bool SetupUserData()
        {
            bool firstTime = false;

            if (_loginUsername.Length == 0)
            {
                throw new Exception("SetupUserData: Invalid userName: EMPTY");
            }

            _pmp.UserName = _loginUsername;
            _pmp.ModelID = _mc.modelStr;

            //
            // User Settings
            //

            // Get the user settings file
            _userSettingsDataPath = UserSettingsDataFilePath(_loginUsername);
            FileInfo fi = new FileInfo(_userSettingsDataPath);

            // _userModeDataPath is tested here before it is reassigned further down. The result
            // depends on the path left by the previous call, or on null before any call.
            firstTime = !File.Exists(_userModeDataPath);

            // Create the directories for the file
            fi.Directory.Create();
            _userSettingsDataServer = new ConfigFileServer(_userSettingsDataPath);

            // TerminalUserData now reads and writes through this user's settings file. The sound,
            // brightness and language values used below come from it.
            _tud = TerminalUserData.Instance;

            // Register this as the server for the UserData locals
            _tud.SetDataServer(_userSettingsDataServer);

            //
            // Mode data
            //

            // Get the user mode data file
            _userModeDataPath = UserModeDataFilePath(_loginUsername);
            fi = new FileInfo(_userModeDataPath);
            // Create the directories for the file
            fi.Directory.Create();
            // Presence is checked before the ConfigFileServer is built, so it reflects whether
            // this user already had data for this model.
            bool modeDataFilePresent = File.Exists(_userModeDataPath);

            _userModeDataServer = new ConfigFileServer(_userModeDataPath);

            // Create the remote mode data servers
            _basicServer = new RemoteDataGroupServer(_pdp.BasicModeData, _userModeDataServer, true);
            _advancedServer = new RemoteDataGroupServer(_pdp.AdvancedModeData, _userModeDataServer, true);
            _multiDispenseServer = new RemoteDataGroupServer(_pdp.MultiDispModeData, _userModeDataServer, true);
            _reverseServer = new RemoteDataGroupServer(_pdp.ReverseModeData, _userModeDataServer, true);
            _diluteServer = new RemoteDataGroupServer(_pdp.DiluteModeData, _userModeDataServer, true);

            // Existing file: values are read into the local groups and then sent to the
            // instrument. New file: defaults are applied and written to the file through the
            // servers.
            if (modeDataFilePresent)
            {
                // Previous mode data, so refresh all local and remote values
                _basicServer.RefreshAll();
                _advancedServer.RefreshAll();
                _multiDispenseServer.RefreshAll();
                _reverseServer.RefreshAll();
                _diluteServer.RefreshAll();

                _pdp.BasicModeData.UpdateAll();
                _pdp.AdvancedModeData.UpdateAll();
                _pdp.MultiDispModeData.UpdateAll();
                _pdp.ReverseModeData.UpdateAll();
                _pdp.DiluteModeData.UpdateAll();
            }
            else
            {
                // No previous mode data, so set to defaults and push remote only
                _pdp.BasicModeData.SetDefaults();
                _pdp.AdvancedModeData.SetDefaults();
                _pdp.MultiDispModeData.SetDefaults();
                _pdp.ReverseModeData.SetDefaults();
                _pdp.DiluteModeData.SetDefaults();

                _basicServer.UpdateAll();
                _advancedServer.UpdateAll();
                _multiDispenseServer.UpdateAll();
                _reverseServer.UpdateAll();
                _diluteServer.UpdateAll();
            }

            // The action sequence numbers are cleared after loading, so every login or head change
            // starts each of these modes from zero whatever was stored. Basic mode is not reset
            // here.
            _pdp.AdvancedModeData.actSeqNum = 0;
            _pdp.MultiDispModeData.actSeqNum = 0;
            _pdp.ReverseModeData.actSeqNum = 0;
            _pdp.DiluteModeData.actSeqNum = 0;

            //
            // Update Terminal Instrument Buttons based on user data
            //
            ButtonManager.Instance.EnableInstButtons(_tsd.InstLeftAspButtonOn,
				_tsd.InstRightAspButtonOn,
				_tsd.InstLeftDspButtonOn,
				_tsd.InstRightDspButtonOn,
				_tsd.InstLoadButtonDual,
				_tsd.InstEjectButtonDual);

            //
            // Update Terminal Display Settings based on user data
            //
            SetTermSoundLevel(_tud.TermSoundLevel);
            SetTermBrightness(_tud.TermDisplayBrightness);
            TerminalSettings.Instance.SetAppLanguage(_tud.LanguageCode);

            _mf.UseKeypad = _tud.DefaultEditorIsKey;

            return firstTime;
        }

        /// <summary>
        /// Set the terminal brightness based on the level (-1 to 1)
        /// </summary>
        public void SetTermBrightness(int brightness)
        {
            int levelPercent = (brightness + 1) * (MAX_WIN_BRIGHTNESS / 3);

            DisplayBrightness screen = new DisplayBrightness();

            screen.SetBrightnessPercent((byte)levelPercent);
        }

        /// <summary>
        /// Set the terminal sound level based on the current settings
        /// </summary>
        public void SetTermSoundLevel(int soundLevel)
        {
            int soundVolume = soundLevel * 6553;
            SoundLevel.SetSoundVolume(soundVolume);
        }

        /// <summary>
        /// Sends the terminal's local date and time to the instrument clock.
        /// </summary>
        public void SyncRemoteTimeAndDate()
        {
            uint year = 0;
            uint month = 0;
            uint day = 0;
            uint hour = 0;
            uint min = 0;
            uint sec = 0;

            LocalTime.GetDateTime(ref year, ref month, ref day, ref hour, ref min, ref sec);

            ServiceMethods serMethods = PipetteDataProxy.Instance.ServiceMethods;
            serMethods.TM_SetClock(year, month, day, hour, min, sec);
        }

        /// <summary>
        /// Update all remote user settings
        /// </summary>
        public void UpdateRemoteUserSettings()
        {
            if (_loginValid)
            {
                UpdateRemoteScreenBrightness();
                UpdateRemoteSoundLevel();
                UpdateRemoteLEDLightLevel();
            }

            RemoteDisplayProxy.Instance.UpdateTimeDataFormat();
            SyncRemoteTimeAndDate();
        }

        /// <summary>
        /// Handle update of remote LED light level based on current user settings
        /// </summary>
        public void UpdateRemoteLEDLightLevel()
        {
            UIMethods uiMethods = RemoteDisplayProxy.Instance.UIMethods;
            uiMethods.UI_SetLeds((uint)TerminalUserData.Instance.InstLightingLevel);
        }

        /// <summary>
        /// Handle update of remote sound level based on current user settings
        /// </summary>
        public void UpdateRemoteSoundLevel()
        {
            // The remote sound level is the user level times 3, for example 2 -> 6, and is cast to
            // byte.
            SetupData sd = PipetteDataProxy.Instance.SetupData;
            sd.usSoundLevel = (byte)(TerminalUserData.Instance.RemoteSoundLevel * 3);
            sd.UpdateAll();
        }

        /// <summary>
        /// Handle update of remote screen brightness based on current user settings
        /// </summary>
        public void UpdateRemoteScreenBrightness()
        {
            ServiceMethods serMethods = PipetteDataProxy.Instance.ServiceMethods;

            // Remote brightness values seem to range 3 to 10
            int level = (TerminalUserData.Instance.RemoteBrightness + 1) * 3;
            if (level > 10) level = 10;
            serMethods.LCD_BacklightLevel((ushort)level, 0);
        }

        /// <summary>
        /// Restore the modevalues based on the given mode, if variables exist
        /// </summary>
        /// <param name="modeID"></param>
        public void RestoreUserModeData(int modeID)
        {
            switch (modeID)
            {
                case (int)UI_Mode.CM_BASIC: // BASIC
                    _basicServer.RefreshAll();
                    _pdp.BasicModeData.UpdateAll(false);
                    break;

                case (int)UI_Mode.CM_ADVANCED: // ADVANCED
                    _advancedServer.RefreshAll();
                    _pdp.AdvancedModeData.UpdateAll(false);
                    break;

                case (int)UI_Mode.CM_MULTI: // MULTIDISP
                    _multiDispenseServer.RefreshAll();
                    _pdp.MultiDispModeData.UpdateAll(false);
                    break;

                case (int)UI_Mode.CM_REVERSE: // REVERSE
                    _reverseServer.RefreshAll();
                    _pdp.ReverseModeData.UpdateAll(false);
                    break;

                case (int)UI_Mode.CM_DILUTE: // DILUTE
                    _diluteServer.RefreshAll();
                    _pdp.DiluteModeData.UpdateAll(false);
                    break;
            }

            return;
        }

        /// <summary>
        /// Save the modevalues based on the given mode, if variables exist
        /// </summary>
        /// <param name="modeID"></param>
        public void SaveUserModeData(int modeID)
        {
            switch (modeID)
            {
                case (int)UI_Mode.CM_BASIC: // BASIC
                    _basicServer.UpdateAll();
                    break;

                case (int)UI_Mode.CM_ADVANCED: // ADVANCED
                    _advancedServer.UpdateAll();
                    break;

                case (int)UI_Mode.CM_MULTI: // MULTIDISP
                    _multiDispenseServer.UpdateAll();
                    break;

                case (int)UI_Mode.CM_REVERSE: // REVERSE
                    _reverseServer.UpdateAll();
                    break;

                case (int)UI_Mode.CM_DILUTE: // DILUTE
                    _diluteServer.UpdateAll();
                    break;
            }

            return;
        }

        /// <summary>
        /// Set all of the user mode settings to their defaults
        /// </summary>
        public void DefaultUserModeSettings()
        {
            _pdp.BasicModeData.SetDefaults();
            _pdp.AdvancedModeData.SetDefaults();
            _pdp.MultiDispModeData.SetDefaults();
            _pdp.ReverseModeData.SetDefaults();
            _pdp.DiluteModeData.SetDefaults();

            _basicServer.UpdateAll();
            _advancedServer.UpdateAll();
            _multiDispenseServer.UpdateAll();
            _reverseServer.UpdateAll();
            _diluteServer.UpdateAll();
        }
    }
    #region Type Definitions

    public enum EditType
    {
        NONE,
        BOOLEAN,
        INT8,
        INT16,
        INT32,
        TEXT,
        VOLUME,
        ARRAY,
        TIMEOUT,
        TIMESTR,
        DATESTR,
        CC,
        SELECTOR,
        VKBD_TXT,
        USERDEF,
        LISTSELECTOR
    }

    public enum HelpDispType
    {
        NONE,
        NUMBERED_LIST,
        BULLETED_LIST,
        SUBHEADING
    }

    /// <summary>
    /// Used to specify formatting for data in list controls
    /// </summary>
        public enum FormatCode
    {
      NONE = 0,		   	// No format conversion, send string as is
      BOOLEAN,	  	    // Input is boolean value
      INT8,				// Input is 8 bit int
      INT16,			// Input is 16 bit int
      INT32,			// Input is 32 bit int
      VOLUME,			// Input is volume int - maybe need to convert the units?  Otherwise need special volume class/control
      VOLUME_UNITS,		
      TEXT_REF,			// string, is resulting string a translated one? I would want to convert to language independent..
      TEXT,		        // Input is direct text string
      TIP_TYPE,		    // Input is 8 bit int - convert 1-20 to Std, TF-1, TM-1, etc.
      FRACTIONAL,   	// Fractional input - format as fractional display - probably need special control here - could what we want to call "== 0" be something other than 0?
      EDITTEXT,	    	// Input is edit text string via calling editor object (do we want to pass a function?)
      AUTO_TSECS,	    // Input is time in ms - convert to 0.2 - 4 sec range
      MIX_CYCLES,	  	// Input is mix cycle count - convert to numeric, then to CONT or numeric as appropriate
      TIMEOUT,  		// Input is an int16 - convert to string based on units - sec, ms, etc.
      SOUND_LEVEL,		// Input is a level, display as a single char based on value?  Key off local string?
      TEXTSELECTOR,		// Input is an integer to text selector
      STEP_COUNT,   	// Input is a signed int - if pos, send int otherwise convert to "While Bond"
      USERFORMATFUNC,	// User provided reference to a function to format input
      USERRENDERFUNC,	// User provided reference to a function to render the entire string
      UINT8,			// Input is 8 bit int
      UINT16,			// Input is 16 bit int
      UINT32 ,			// Input is 32 bit int
      AUTO_TSECS_NU	// Input is time in ms - convert to 0.2 - 4 sec range
    }

    #region Selector element definitions
    /// <summary>
    /// Provide interface for user defined formatting
    /// </summary>
    public interface ILocalDataInterface
    {
        string DataID { get; }
        void Refresh();
        void Update();
        string StringValue { get; set; }
        string DefaultValue { get; }
        Object DataObjectValue { get; set; }

        bool NeedsUpdate { get; }
    }

    /// <summary>
    /// Provide interface for a server that stores local data elements
    /// </summary>
    public interface ILocalDataServer
    {
        bool SaveConfiguration(uint flags);
        bool RestoreConfiguration();
        bool ResetConfiguration();
        string ReadDataElement(string id);
        uint ReadDataElement(ILocalDataInterface ldr);
        uint ReadDataElements(ILocalDataInterface[] ldrs, int count);
        uint WriteDataElement(string id, string value);
        uint WriteDataElement(ILocalDataInterface ldr);
        uint WriteDataElements(ILocalDataInterface[] ldrs, int count);
    }

    #endregion

    #region GUI Control definitions

    /// <summary>
    /// The possible results of an edit operation
    /// ACTIVE means still editing
    /// DONE means the edit concluded normally
    /// LIMITED means the edit concluded but the value was limited to the allowed range
    /// INVALID means the edit was canceled
    /// </summary>
    public enum EditResult
    {
        ACTIVE,	   // Edit in progress
        DONE,      // Edit has been completed
        LIMITED,   // Edit was limited to allowable range
        INVALID    // Edit was invalid, and/or canceled
    };

    /// <summary>
    /// OptionCode corresponds to the 4-letter codes for options
    /// </summary>
    public enum OptionCode
    {
      OPTION_FV,
      OPTION_VS,
      OPTION_PL,
      OPTION_AD,
	  OPTION_MX,
	  OPTION_CC,
	  OPTION_BO,
	  OPTION_CU,
	  OPTION_SE
	};


    /// <summary>
    /// A delegate interface used for callbacks from the option listing class 
    /// </summary>
    public delegate void OptionChangeCallback(OptionCode oc);


    /// <summary>
    /// SoftKey controls buttonbar action binding to softkeys
    /// </summary>
    public enum SoftKey
    {
      LEFT,
      RIGHT,
      NONE
    };
        
    public enum NavIcon
    {
      CENTER,
      LEFT,
      RIGHT,
      UP,
      DOWN
    };
    
    public delegate void ConfirmHandler(bool OK);
	
	/// <summary>
    /// A delegate interface for the editor callback
    /// </summary>
    public delegate void EditCompCallback(EditDefBase editDef, UIEventCode uiEvent);

    /// <summary>
    /// A delegate interface for user defined edit type handling
    /// </summary>
    public delegate bool EditDefUserTypeMethod(EditDefBase editDef, UIEventCode eventCode);


	/// <summary>
	/// A delegate interface for the mag editor to call described below
	/// </summary>
	public delegate int EditArrayEndVolCallback(int endVol);

    /// <summary>
    /// A delegate interface for the array editor to call described below
    /// </summary>
    public delegate void EditArrayEditSetupCallback(SetupElementDef sed, int itemNumber);

    /// <summary>
    /// A delegate interface for the string editor callback
    /// </summary>
    public delegate void EditStringCallback(string result);

    /// <summary>
    /// A delegate interface for the settings edit done callback
    /// </summary>
    public delegate void SettingsEditDoneCallback(SetupElementDef se);

    /// <summary>
    /// A delegate interface for when element data changes
    /// </summary>
    public delegate void SetupElementChangeListener( SetupElementDef se );

    public enum SetupDispMode
    {
	  VIEW,		    // Item viewable
	  SELECTABLE,	// Viewable and selectable
	  SELECTED,     // Item is first item
	  ACTIVE	    // Item is actively being edited
    }

    /// <summary>
    /// SetupDispOption values map to specific display text to be shown on the value part of
    /// a setup item
    /// </summary>
    public enum SetupDispOption
    {
      NORMAL,       
	  SW_ON,		// ON
	  SW_OFF,		// OFF
	  PRESET,		// Preset
	  INVALID		// Invalid - shouldn't be shown for available items
    }
    
    /// <summary>
    /// SetupFrameEvent values correspond to keypad button operations that change selection state
    /// or value for active element
    /// </summary>
    public enum SetupFrameEvent
    {
      TOF,
	  BOF,
	  SELECT,
	  NAV_LEFT,
	  NAV_RIGHT,
      NEXT,
      PREV,
      RANDOM,
      NAV_DONE
    }

    /// <summary>
    /// An ISetupFrameDef class implements this interface - defines methods that allow
    /// a setup item to be able to notify the setup frame of an event occuring on the item
    /// </summary>
    public delegate bool SetupFrameEventListener(SetupFrameEvent setupEvent);
    

    /// <summary>
    /// A callback used for settings editing
    /// </summary>
    public delegate bool PromptDoneCallback(SoftKey skCode);

    /// <summary>
    /// A callback used for settings editing
    /// </summary>
    public delegate void PromptReadyCallback();

    ///<summary>
    /// InstrumentIcon sets button images to indicate instrument (pipette) state
    /// </summary>
    public enum IconState
    {
        OFF,
        ON,
        FLASH
    }

    /// <summary>
    /// Specifies the icon to show in a message box
    /// </summary>
    public enum MessageIconType
    {
        NONE,
        INFO,
        QUESTION,
        WARNING,
        ERROR
    }

    #endregion

    public delegate void SoftKeyHandler();

    /// <summary>
    /// A delegate interface used to post a UI event
    /// </summary>
    public delegate void PostEvent(UIEventCode eventCode, object eventRef);

    #region Native Utility Code

    /// <summary>
    /// System Time structure
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
	internal struct SYSTEMTIME
	{
		public ushort wYear;
		public ushort wMonth;
		public ushort wDayOfWeek;
		public ushort wDay;
		public ushort wHour;
		public ushort wMinute;
		public ushort wSecond;
		public ushort wMilliseconds;
	}

    /// <summary>
    /// Defines the dispense mode clock formats 
    /// </summary>
    
    public enum ClockDispState
    {
        HR12,
        HR24,
        NONE
    }

    #endregion

    #region Terminal View Model Definitions

    /// <summary>
    /// Interface to define the text fields and methods shared by all of
    /// the main terminal screens.
    ///
    /// Further interfaces can define methods for individual screens
    /// </summary>
    public interface IMainViewModel
    {
        // Status Notes are four independently updateable strings
        string StatusText1 { get; set; }
        string StatusText2 { get; set; }
        string StatusText3 { get; set; }
        string StatusText4 { get; set; }
		string AppTitle { get; set; }
		void ShutdownTimers();

        string VolumeRange { get; set; }
        string UserId { get; set; }
        bool IsActive();

        // Window Navigation
        string Title { get; set; }
        string Subtitle { get; set; }
        string EditText { get; set; }
        string SKLeftText { get; set; }
        string SKRightText { get; set; }

        bool SKRightOn { get; set; }
        bool SKLeftOn { get; set; }

        bool SKRightEnabled { get; set; }
        bool SKLeftEnabled { get; set; }

        bool UseKeypad { get; set; }
        bool KeypadOn { get; set; }
        bool SidePadImageOn { get; set; }
        string SidePadImageName { get; set; }
        string SidePadImageLabel { get; set; }

        bool SplashMode { get; set; }

        void EnterPopupWindow();
        void SetPopupMode(int mode);
        void ExitPopupWindow();

        // Method to change the display area on the fly w/o navigation
        void SetContentViewModel(object viewModel);

        void OptionIconsOn(bool onOff);
        void ClearOptionIcons();
        void AddOptionIcon(string imagePathname);

        // Clock Fields and methods
        string ClockText { get; set; }
        bool ClockOn { get; set; }

        // Control all enable and on/off statuses for navigation buttons
        bool UpButtonEnabled { get; set; }
        bool UpBlueButtonOn { get; set; }
        bool UpGreenButtonOn { get; set; }

        bool DownButtonEnabled { get; set; }
        bool DownBlueButtonOn { get; set; }
        bool DownGreenButtonOn { get; set; }

        bool TipActionEnabled { get; set; }

        bool SetupButtonEnabled { get; set; }
        bool HelpButtonEnabled { get; set; }

		bool ModeButtonsEnabled { get; set; }
		void SetModeButtonBaseImage(int buttonNum, String image);
		void SetModeButtonValid(int buttonNum, bool isValid);
		void SetModeButtonEnabled(int buttonNum, bool isEnabled);
		bool GetModeButtonEnabled(int buttonNum);
		void SetModeButtonActive(int buttonNum, bool isActive);
		bool GetModeButtonActive(int buttonNum);
		void EnableAllModeButtons(bool areEnabled);

        // Application shutdown
        void SuspendApplication();
        void ExitApplication(bool suspendRestarts);
        void RestartApplication();
		/// <summary>
		/// Attempts to shutdown both Terminal and E4
		/// </summary>
		void ShutdownSystem();
      
        // Status Icons from -S to E4
        string CommIconURI { get; set; }
        string BatteryIconURI { get; set; }
        string ChargeIconURI { get; set; }

        // SoftKey image management
        bool SKRightGraphicOn { get; set; }
        bool SKLeftGraphicOn { get; set; }

        bool RunningOnTarget();

        // Keypad Softkeys
        void SetKeyLegends( string enterKeyStr, string deleteKeyStr, string escapeKeyStr );

        // Splash & App Suspended screens
        string TitleIconURI { get; set; }

        // Temporary for example language and fonts screens
        void SetChineseFont(bool isChineseFont);
    }

    /// <summary>
    /// Interface for the messageWindowControls
    /// </summary>
    public interface IMessageViewModel
    {
        string IconName { get; set; }
        string Heading { get; set; }
        string MsgBodyFront { get; set; }
        string MsgBodyBack { get; set; }

        string FontSize { get; set; }
        string MsgTextAlignment { get; set; }
        string MsgImageName { get; set; }
        string MsgImageLabel { get; set; }
        bool MsgTrimActive { get; set; }
        bool CloseOn { get; set; }
        bool WaitOn { get; set; }
        bool ScrollOn { get; set; }
        bool ScrollUpOn { get; set; }
        bool ScrollDownOn { get; set; }
    }

    /// <summary>
    /// Interface for a setup frame holding a list of setup elements
    /// </summary>
    internal interface ISetupFrame
    {
        void ShowFrame();
        void SetTitle(string title);
        void SetTitle2(string title2);
        void SetEventListener(SetupFrameEventListener eventListener);
        bool EventHandler(UIEvent uiEvent);
        void AddElement(SetupElementDef element);
        void DisplayData(SetupElementDef dispElement);
        void Reset();
        void Clear();
        void SetElementMode(int index, SetupDispMode mode);
        void SetElementOption(int index, int option);
        void SetElementVisibility(int index, bool visible);
        int GetElementIndex(SetupElementDef sed);
        bool ElementIsLast();
        SetupElementDef GetCurrentElement();

        int CurrentIndex { get; set; }
        int FirstIndex { get; set; }
        int LastIndex { get; set; }

        bool SelectNext();
        bool SelectPrev();

        bool SingleTouchSelection { get; set; }
        SetupDispMode DefaultDispMode { get; set; }
    }

    /// <summary>
    /// Interfaces for the SetupViewControl
    /// </summary>
    public interface ISetupViewModel
    {
        // Define the property we'll bind the data to
        string Title { get; set; }
        string Title2 { get; set; }
        bool CloseOn { get; set; }

        // Define the max number of elements this display supports
        int MaxDisplayElements();

        void ResetElements();
        void LoadSetupElement(int index, string label1, string label2, string valueText, int mode);
        void LoadSetupElement(int index, string label1, string label2, string valueText, int mode, int option);

        void UpdateElementContent(int index, string valueText);
        void UpdateElementLabel1(int index, string labelText);
        void UpdateSwitchElementValue(int index, bool onOff);

        void UpdateElementMode(int index, int mode);
        void UpdateElementOption(int index, int option);
        void UpdateElementVisibility(int index, bool visible);
    }

    public interface IPipetteViewModel : ISetupViewModel
    {
        string DispVolume { get; set; }

        string TipFillPct { get; set; }
        string TipAirPct { get; set; }
        string TipSecondPct { get; set; }

        void TipReset();
    }

    public interface ITextEditViewModel
    {
        string Label { get; set; }
        string EditText { get; set; }
        int CursorPos { get; set; }
        string ValidChars { get; set; }
        string InvalidChars { get; set; }
        void UpdateKeypad( string enterKeyStr, string deleteKeyStr, string escapeKeyStr);
    }


    /// <summary>
    /// Interface for the SelectorControls
    /// </summary>
    public interface ISelectorViewModel
    {
        string SelectionName { get; set; }
        string ImageLeftURI { get; set; }
        string ImageLeftCenterURI { get; set; }
        string ImageCenterURI { get; set; }
        string ImageRightCenterURI { get; set; }
        string ImageRightURI { get; set; }
    }

    /// <summary>
    /// Interface for the TipLoadAdjustControls
    /// </summary>
    public interface ITipLoadAdjustViewModel
    {
        string Label1 { get; set; }
        string Value1 { get; set; }
        string Label2 { get; set; }
        string Value2 { get; set; }
        double LabelFontSize { get; set; }
        string ResetButtonText { get; set; }
        string TipLoadGraphicFilename { get; set; }
        string TipEjectGraphicFilename { get; set; }
        string Heading { get; set; }
        bool ButtonsOn { get; set; }
    }

    #endregion

    #region Monitor Types

    /// <summary>
    /// Specifies the type of icon to show for an option
    /// </summary>
    public enum OptionIcon
    {
        NONE,
        BLOWOUT_OFF,
        MIX,
        VOL_SEQ,
        AUTO_PACE,
        LOCKED
    }

    #endregion

    #region Motion control- Type Definitions

    /// <summary>
    /// Defines the opcode for a PE instruction/step
    /// </summary>
    public enum PeOpcode
    {
        NONE = 0,
        HOME = 1,
        ASPIRATE = 3,
        DISPENSE = 4,
        MIX = 5,
        BLOWOUT = 6,
        DELAY = 7,
        WAIT = 8,
        SERVO = 9,
        THROTTLE = 10,
        EJECT = 11,
        SOUND = 12,
        USERFUNC = 13,
        LOCATE = 14,
        MOTORCMD = 15,
        LABEL = 16,
        LOOP = 17,
        TIPLOAD_PREP = 18,
        TIPLOAD = 19,
        HEADLOAD = 20,
        STARTUP = 21,

        /// <summary>
        /// The numbering continues after STARTUP. New opcodes must not reuse a number that is
        /// already assigned.
        /// </summary>
        OP_HOMEPOS = 22,
        OP_RETURNHOME = 23,
        OP_AUTO_TIPLOAD = 24,
        OP_MEMSET = 25,

        // User defined instruction values start
        USER_1 = 100,
        USER_2 = 102,
        USER_3 = 103
    }

    /// <summary>
    /// External observable state of the MotorControl - derived from interactions
    /// between the MC and UI
    /// </summary>
    public enum PeExternalState
    {
        IDLE,
        EXEC,
        PAUSED,
        WAITCONT,
        LOOPCONT,
        ERROR,
        ABORTED,
        SLEEP,
        SHUTDOWN
    };

    /// <summary>
    /// Event delegate used to signal new instruction events from PE
    /// </summary>
    public delegate bool MonCtrlNewInstListener( PeOpcode peOpcode, bool isWaiting );
    #endregion
    #endregion
}
