/*
 * Holds the terminal's stored settings behind a lazily created shared instance: language, date and
 * time formats, instrument button and sensor flags, mode access levels, 20 user names with
 * password hashes and login counts, an admin password hash, database version strings and the last
 * operation time. SetDataServer must run before any property is used, because it attaches the
 * LocalDataGroup to its server and creates every LocalDataReference with its key and default. Each
 * property then reads or writes through its reference, and UpdateAllLoginData calls Update(true)
 * on the login references. User slots use indexes 0 to 19, and index 20 stands for the admin in
 * the name, hash and login-count methods.
 */
using System;
using System.Windows.Forms;
using System.IO.Compression;
using System.Globalization;
namespace Jalbevio.Development.UIApplication
{
	// ------------------------------------------------------------------------
	public class TerminalSystemData : LocalDataGroup
	{
        private const string DT_FORMAT = "O"; // used for DateTime toString conversion (ISO 8601)

        /// <summary>
        /// volatile so that a thread reading Instance without taking the lock sees a fully built
        /// object.
        /// </summary>
        private static volatile TerminalSystemData instance;
        private static object syncRoot = new Object();

        /// <summary>
        /// Comes from the caller of SetDataServer and is forced true by ResetConfiguration.
        /// </summary>
        private bool _firstStartup;
        public LocalDataReference<uint> defaultLanguageCodeRef;
        public LocalDataReference<int> dateFormatRef;
        public LocalDataReference<int> timeFormatRef;
        public LocalDataReference<bool> instLeftAspButtonOnRef;
        public LocalDataReference<bool> instRightAspButtonOnRef;
        public LocalDataReference<bool> instLeftDspButtonOnRef;
        public LocalDataReference<bool> instRightDspButtonOnRef;
        public LocalDataReference<bool> instLoadButtonDualRef;
        public LocalDataReference<bool> instEjectButtonDualRef;
        public LocalDataReference<bool> basketSensorEnableRef;
        public LocalDataReference<bool> tipLoadAutomaticRef;
        public LocalDataReference<int> basicModeAccessRef;
        public LocalDataReference<int> advancedModeAccessRef;
        public LocalDataReference<int> multidispModeAccessRef;
        public LocalDataReference<int> reverseModeAccessRef;
        public LocalDataReference<int> diluteModeAccessRef;
        public LocalDataReference<string>[] userNamesRef;
        public LocalDataReference<string> adminPWHashRef;
        public LocalDataReference<string>[] userPWHashsRef;
        public LocalDataReference<uint>[] userLicRef;
        public LocalDataReference<string> lastOperTimeStringRef;
        public LocalDataReference<string> currentVersionRef;
        public LocalDataReference<string> previousVersionRef;

        public static TerminalSystemData Instance
        {
          get
          {
             if (instance == null)
             {
                // Double-checked locking: the second null test inside the lock stops two threads
                // from each building an instance.
                lock (syncRoot)
                {
                   if (instance == null) 
                      instance = new TerminalSystemData();
                }
             }

             return instance;
          }
        }

        /// <summary>
        /// Public, so instances other than Instance can be built; each one needs its own
        /// SetDataServer call.
        /// </summary>
        public TerminalSystemData() {}

		public void SetDataServer(ILocalDataServer lds, bool firstStartup)
		{      
          // The server is set before any reference is created; calling this again, as
          // ResetConfiguration does, replaces every reference object.
          base.SetDataServer(lds);
          _firstStartup = firstStartup;
          
          // note that these ref names must be unqiue and .Name must be unique!

          defaultLanguageCodeRef = new LocalDataReference<uint>(this,"terminal.defaultLangCode","0");
          // Defaults are passed as strings, even for numeric references.
          dateFormatRef = new LocalDataReference<int>(this,"terminal.dateFormat","0");
          timeFormatRef = new LocalDataReference<int>(this,"terminal.timeFormat","0");
          instLeftAspButtonOnRef = new LocalDataReference<bool>(this, "inst.leftAspButtonOn", TRUE);
          instRightAspButtonOnRef = new LocalDataReference<bool>(this, "inst.rightAspButtonOn", TRUE);
          instLeftDspButtonOnRef = new LocalDataReference<bool>(this, "inst.leftDspButtonOn", TRUE);
          instRightDspButtonOnRef = new LocalDataReference<bool>(this, "inst.rightDspButtonOn", TRUE);
          instLoadButtonDualRef = new LocalDataReference<bool>(this, "inst.loadButtonDual", TRUE);
          instEjectButtonDualRef = new LocalDataReference<bool>(this, "inst.ejectButtonDual", TRUE);
          basketSensorEnableRef = new LocalDataReference<bool>(this, "inst.basketSensorEnable", TRUE);
          tipLoadAutomaticRef = new LocalDataReference<bool>(this, "inst.tipLoadAutomatic", TRUE);
          basicModeAccessRef = new LocalDataReference<int>(this, "modeAccess.basic", "0");
          advancedModeAccessRef = new LocalDataReference<int>(this, "modeAccess.advanced", "0");
          multidispModeAccessRef = new LocalDataReference<int>(this, "modeAccess.multidisp", "0");
          reverseModeAccessRef = new LocalDataReference<int>(this, "modeAccess.reverse", "0");
          diluteModeAccessRef = new LocalDataReference<int>(this, "modeAccess.dilute", "0");

          currentVersionRef = new LocalDataReference<string>(this, "database.currentVersion", "");
          previousVersionRef = new LocalDataReference<string>(this, "database.previousVersion", "");
          // Twenty user slots; array index i - 1 holds key suffix i, so slot 0 is stored under
          // user.name.1.
          userNamesRef = new LocalDataReference<string>[20];
          for (int i = 1; i <= 20; i++)
          {
             userNamesRef[i - 1] = new LocalDataReference<string>(this, "user.name." + i.ToString(), "");
          }
          // The admin hash default is computed at run time by UserManager.GetPasswordHash for the
          // ADMIN name rather than given as a literal.
          string adminPWHash = UserManager.GetPasswordHash("ADMIN", "");
          adminPWHashRef = new LocalDataReference<string>(this, "admin.settings", adminPWHash);
          userPWHashsRef = new LocalDataReference<string>[20];
          userLicRef = new LocalDataReference<uint>[20];
          for(int i = 1; i <= 20; i++)
          {
             // Hash and login-count references use the same slot-to-suffix mapping as the names.
             userPWHashsRef[i - 1] = new LocalDataReference<string>(this, "user.settings." + i.ToString(), "");
             userLicRef[i - 1] = new LocalDataReference<uint>(this, "user.lic." + i.ToString(), "0");
          }
          lastOperTimeStringRef = new LocalDataReference<string>(this, "system.lastOperTimeString", "");
        }

        public void UpdateAllLoginData()
        {
          // Only the admin hash, the per-user name, hash and count references, and the current
          // version are updated; the instrument settings and previous version are not.
          adminPWHashRef.Update(true);
          for(int i = 1; i <= 20; i++)
          {
             userNamesRef[i - 1].Update(true);             
             userPWHashsRef[i - 1].Update(true);
             userLicRef[i - 1].Update(true);
          }
          currentVersionRef.Update(true);
        }

        public bool FirstStartup
        {
          get { return _firstStartup; }
        }

        // ---------------------
        // DON'T REMOVE - THIS FUNCTION WORKS AS A DEBUGGING ASSIST!
        // ---------------------
        public bool ResetConfiguration()
        {
           bool retVal = false;

           // The references are rebuilt and FirstStartup forced true only when the server reports
           // success; otherwise nothing changes and false is returned.
           if(_lds.ResetConfiguration())
           {
              SetDataServer(this._lds);
              _firstStartup = true;
              retVal = true;
           }
           return retVal;
        }

        public string CurrentVersion
        {
           get { return currentVersionRef.ReadValue(); }
           set 
           {
                // Writing the same version does nothing, so PreviousVersion keeps the version that
                // was current before the last real change. Example: with current A, setting B
                // gives previous A and current B, and setting B again leaves previous at A.
                if(this.CurrentVersion.Equals(value) == false)
                {
                    // The old value must be saved before the current one is overwritten.
                    this.PreviousVersion = this.CurrentVersion;
                    currentVersionRef.WriteValue(value);
                }
           }
        }

        private string PreviousVersion
        {
           get { return previousVersionRef.ReadValue(); }
           set { previousVersionRef.WriteValue(value); }
        }

        // DateTime

        public string DateTimeToString(DateTime dt)
        {
           // Round-trip format, so DateTimeFromString can parse the text back.
           string dts = dt.ToString(DT_FORMAT);
           return dts;
        }

        public DateTime DateTimeFromString(string input)
        {
           // Throws FormatException when the text does not match the format.
           DateTime dt = DateTime.ParseExact(input, DT_FORMAT, CultureInfo.InvariantCulture);
           return dt;
        }

        public void UpdateLastOperationTime()
        {
           DateTime ldto = DateTime.Now;
           string dtos = this.DateTimeToString(ldto);
           lastOperTimeStringRef.WriteValue(dtos);
        }

        public DateTime GetLastOperationTime()
        {
           DateTime dt = DateTime.Now;
           string dts = lastOperTimeStringRef.ReadValue();
           // With no stored time the current time is returned, so GetSecondsSinceLastOperation
           // gives about 0 instead of failing to parse.
           if(!dts.Equals(""))
              dt = this.DateTimeFromString(dts);
           return dt;
        }

        public long GetSecondsSinceLastOperation()
        {
           DateTime currentTime = DateTime.Now;
           DateTime lastOperationTime = this.GetLastOperationTime();
           TimeSpan tsDiff = currentTime.Subtract(lastOperationTime);
           double seconds = tsDiff.TotalSeconds;
           // The cast drops the fraction: 59.9 seconds gives 59. A stored time later than now
           // gives a negative count.
           return (long) seconds;
        }

        public uint DefaultLanguageCode
        {
           get { return defaultLanguageCodeRef.ReadValue(); }
           set { defaultLanguageCodeRef.WriteValue(value); }
        }

        // DateFormat

        public int DateFormat
        {
           get { return dateFormatRef.ReadValue(); }
           set { dateFormatRef.WriteValue(value); }
        }

        // TimeFormat

        public int TimeFormat
        {
           get { return timeFormatRef.ReadValue(); }
           set { timeFormatRef.WriteValue(value); }
        }

        // Admin and user names

        public string GetUserName(int index)
        {
          // Indexes below 20 read a user slot, 20 returns the fixed name ADMIN, and any higher
          // index throws.
          if(index < 20)
          {
             return userNamesRef[index].ReadValue();
          }
          if(index == 20)
          {
             return "ADMIN";
          }
          throw new Exception("PipetteTerminalData.GetUserName: Invalid index: " + index.ToString());
        }

        public void SetUserName(int index, string value)
        {
          // Only user slots can be renamed; 20 and above throw.
          if(index < 20)
          {
             userNamesRef[index].WriteValue(value);
             return;
          }
          throw new Exception("PipetteTerminalData.SetUserName: Invalid index: " + index.ToString());
        }

        // Admin and user passwords 

        public string AdminPWHash
        {
           get { return adminPWHashRef.ReadValue(); }
           set { adminPWHashRef.WriteValue(value); }
        }

        public string GetUserPWHash(int index)
        {
          if(index < 20)
          {
             // Index 20 maps to the admin hash, so callers can treat the admin as a twenty-first
             // user.
             return userPWHashsRef[index].ReadValue();
          }
          if(index == 20)
          {
             return AdminPWHash;
          }
          throw new Exception("PipetteTerminalData.GetUserPWHash: Invalid index: " + index.ToString());
        }

        public void SetUserPWHash(int index, string value)
        {
          // Index 20 writes the admin hash; higher indexes throw.
          if(index < 20)
          {
             userPWHashsRef[index].WriteValue(value);
             return;
          }
          if(index == 20)
          {
             AdminPWHash = value;
             return;
          }
          throw new Exception("PipetteTerminalData.SetUserPWHash: Invalid index: " + index.ToString());
        }

        // user logins

        public uint IncUserLoginCount(int index)
        {
          if(index < 20)
          {
             // Returns the count before the increment, then stores count + 1 and calls UpdateAll.
             // Example: a stored 3 returns 3 and stores 4.
             uint current = userLicRef[index].ReadValue();
             userLicRef[index].WriteValue(current + 1);
             UpdateAll();
             return current;                          
          }
          if(index == 20)
          {
             // The admin has no stored counter, so 1 is returned and nothing is written.
             return 1;
          }
          throw new Exception("PipetteTerminalData.IncUserLoginCount: Invalid index: " + index.ToString());
        }

        public void ResetUserLoginCount(int index)
        {
          if(index < 20)
          {
             // Writes 0 and calls UpdateAll; the admin index is accepted but has no counter to
             // reset.
             userLicRef[index].WriteValue(0);
             UpdateAll();
             return;
          }
          if(index == 20)
          {
             return;
          }
          throw new Exception("PipetteTerminalData.ResetUserLoginCount: Invalid index: " + index.ToString());
        }

        // inst

        public bool InstLeftAspButtonOn
        {
          get { return instLeftAspButtonOnRef.ReadValue(); }
          set { instLeftAspButtonOnRef.WriteValue(value); }
        }

        public bool InstRightAspButtonOn
        {
          get { return instRightAspButtonOnRef.ReadValue(); }
          set { instRightAspButtonOnRef.WriteValue(value); }
        }

        public bool InstLeftDspButtonOn
        {
          get { return instLeftDspButtonOnRef.ReadValue(); }
          set { instLeftDspButtonOnRef.WriteValue(value); }
        }

        public bool InstRightDspButtonOn
        {
          get { return instRightDspButtonOnRef.ReadValue(); }
          set { instRightDspButtonOnRef.WriteValue(value); }
        }

        public bool InstLoadButtonDual
        {
          get { return instLoadButtonDualRef.ReadValue(); }
          set { instLoadButtonDualRef.WriteValue(value); }
        }

        public bool InstEjectButtonDual
        {
          get { return instEjectButtonDualRef.ReadValue(); }
          set { instEjectButtonDualRef.WriteValue(value); }
        }

        public bool BasketSensorEnabled
        {
          get { return basketSensorEnableRef.ReadValue(); }
          set { basketSensorEnableRef.WriteValue(value); }
        }

        public bool TipLoadAutomatic
        {
          get { return tipLoadAutomaticRef.ReadValue(); }
          set { tipLoadAutomaticRef.WriteValue(value); }
        }
      
        // basicModeAccess

        public int basicModeAccess    
        {
          // Mode access levels are stored as plain ints; this class attaches no meaning to their
          // values.
          get { return basicModeAccessRef.ReadValue(); }
          set { basicModeAccessRef.WriteValue(value); }
        }

        // advancedModeAccess

        public int advancedModeAccess
        {
          get { return advancedModeAccessRef.ReadValue(); }
          set { advancedModeAccessRef.WriteValue(value); }
        }

        // multidispModeAccess

        public int multidispModeAccess
        {
          get { return multidispModeAccessRef.ReadValue(); }
          set { multidispModeAccessRef.WriteValue(value); }
        }

        // reverseModeAccess

        public int reverseModeAccess
        {
          get { return reverseModeAccessRef.ReadValue(); }
          set { reverseModeAccessRef.WriteValue(value); }
        }

        // diluteModeAccess

        public int diluteModeAccess
        {
          get { return diluteModeAccessRef.ReadValue(); }
          set { diluteModeAccessRef.WriteValue(value); }
        }

        //end 			
    }
}
