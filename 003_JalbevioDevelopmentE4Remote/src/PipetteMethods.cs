using System;
using System.Text;
using System.Text.RegularExpressions;
using System.Globalization;
using Jalbevio.Development.RAP;

namespace Jalbevio.Development.E4Remote
{
    /// <summary>
    /// Pipette Class for Remote Execute Methods - derived from LH Library Pipette Class
    /// </summary>
    public class PipetteMethods
    {
        //Member variables
        ClientConnection cc;
        MsgBuilder mb;

        /// <summary>
        /// Value sent where a command requires a current parameter it does not use.
        /// </summary>
        private const uint DEFAULT_CURRENT = 0;	//Not used, but must be passed as value on some commands
        /// <summary>
        /// Default response count: slot 0 plus the return code in slot 1; commands that return data
        /// ask for more.
        /// </summary>
        private const uint DEFAULT_RETURNS = 2;	//default max response strings

        private string[] respStrings;
        /// <summary>
        /// Size of the shared response buffer; no command in this class requests more than 12
        /// strings.
        /// </summary>
        const uint MAX_RESP_STRINGS = 20;	//maximum response strings we expect on a call

        //Constants

        private int modelCode = 4;

        //Number of E4 models
        private readonly int NUMBER_OF_MODELS;
        //Max float value supported by LH
        private const double MAX_EU_STAND = 1000.0;
        //Max float value for A96 models
        private const double MAX_EU_STAND_A96 = 1100.0;
        //Max float value for 1200 model
        private const double MAX_EU_1200 = 1010.0;

        //global vars
        private int errorCode; //Last error code from E4's
        private int overshootEU;

        #region ProgMode Enumerations
        //******************************************************************
        // Q-Bus instruction values, used by call to set modules program    *
        // mode protocols.  Defines the program mode operations modules are *
        // performing.                                                      *
        //******************************************************************
        //enum, automatically defines _PROGRAM_MODE_ defines.
        public enum PROGRAM_MODE : int
        {
            MODE_PIPETTE = 0, // Pipetting mode	
            MODE_ADVANCED = 1, // Advanced mode		
            MODE_MULTIDISPENSE = 2, // Multidispense mode	
            MODE_REVERSE = 3, // reverse pipetting mode
            MODE_DILUTE = 4, // dilution
            MODE_TITRATE = 5, // titration
            MODE_MANUAL_ASP = 6, // Aspiration during manual mode
            MODE_CUSTOM = 7, // Custom program mode
            MODE_PROTOCOL = 8,  //  PIPETMAX Protocol mode
            MODE_BLOWOUT = 9, // Blowout during manual mode
            MODE_RESET = 10, // Reset mode
            MODE_MANUAL_DSP = 11, // Dispense during manual mode
            MODE_SERVO_ASP = 12,	// Special Aspirate - Multibase
            MODE_SERVO_DSP = 13,	// Special Dispense - Multibase
            MODE_REVERSE_IN = 14,	// reverse pipetting mode - move down part of Manual Asp
            MODE_REVERSE_OUT = 15,	// reverse pipetting mode - move up part of Manual Asp
            MODE_REVERSE_BO = 16,	// reverse pipetting mode - move down part of Manual back to level 0
            MODE_REVERSE_RESET = 17, // reverse pipetting mode at level 0
            MODE_BLOWOUT_WAIT = 18,	// Blowout during manual mode - wait before returning to home position
            MODE_TIPLOAD = 100, // moves up to engage/disengage tips from tip cones
            MODE_TIPEJECT = 101, // moves down to eject tips
            MODE_HEADLOAD = 102, // moves up to engage head to gear
            MODE_HOME = 103, // returns module to home position
            MODE_STARTUP = 104, // startup mode - determine if head present
            MODE_SLEEP = 105, // sleeps module
            MODE_HOMESWITCH = 106,   // returns home switch state
            MODE_HOMESWCHECK = 107,  // check home switch status
            MODE_ERROR = 108, // Read last error code
            MODE_NONE = 109 // Unknown function

        };
        #endregion

        #region Error Codes
        //******************************************************************
        // Q-Bus error code constants                                       *
        //******************************************************************
        public enum PE_ERROR_CODE : int
        {
            OK = 0, // No error
            PROG_ACTIVE, // Program is still active!
            INVALID_PARM, // Parameter Out of Range
            PROG_OVERRUN, // Overran buffer space
            INVALID_FUNC, // Invalid function code
            NO_PROGRAM, // No valid program
            PROG_INACTIVE, // Program inactive
            ERROR_ACTIVE, // Error active...
            USER_ABORT, // Aborted by user
            MOTOR_FAIL, // Motor fail to home
            PROG_WAITING, // Waiting for continue
            INVALID_REQ,  // Invalid Request
            PROG_PAUSED, // Program is active but paused
            NOT_PAUSED, // Program is not paused
            BAD_PROG, // Bad program
            VOLUME_OR, // Volume exceeed
            BAD_INST, // Bad program instruction
            INVALID_NUM, // Invalid instruction (program) number
            AC_FAIL,	// AC brownout before operation complete
            HOME_SWITCH,  // Home switch state mismatch
            HEADID_CHANGED,  // Head was changed while instructions still pending	 
            BASKET,   //  Tip Eject Basket error	 
            BASKET_SENSOR_ACTIVE, // Tip basket is active
            NOT_HOMED,   // Module not homed
        }
        #endregion

        #region Status Call Instruction State
        //******************************************************************
        // Q-Bus State constant return values (from PE_GetAllStatus)        *
        //******************************************************************
        public string stateStr;
        public uint instNum;
        public string opcodeStr;
        public string promptText;
        public uint volumeEu;
        public double volumeFlt;
        public uint opcode;
        public uint state;
        public uint waitTimeMS;
        public int dispVolumeFx;
        #endregion

        #region Tip Pickup Status
        public const int TIPSTAT_NONE = 0;		//Unknown tip state
        public const int TIPSTAT_ASPIRATED = 1;	//Tips with liquid (aborts possible) (TIPSTATE_ASPIRATED == 1)
        public const int TIPSTAT_TIPSLOADED = 2;	//Tips loaded, ready for aspirate or dispense				 
        #endregion

        #region Public Methods

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="cc">RAP ClientConnection object to use.</param>
        public PipetteMethods(ClientConnection cc)
        {
            this.cc = cc;
            this.mb = new MsgBuilder();
            this.respStrings = new string[MAX_RESP_STRINGS];
            // Copied once at construction, so SetModelCode validates against the model count known
            // at that time.
            this.NUMBER_OF_MODELS = Pipette.NUMBER_OF_MODELS;
        }

        /// <summary>
        /// create RapException string. building a message param for Rap Exception,
        /// potentially including conversion of a E4 return code to meaningful string.
        /// <param name="methodName">method name</param>
        /// <param name="transStatus">result code of transaction</param>
        /// <param name="returnCodeString">E4 code for failure mode, to be converted using cc.DecodeReturnCode</param>
        /// <returns></returns>
        private string 
            CreateExceptionString(string methodName, uint transStatus, string returnCodeString)
        {
            // The message reads "<method> failed - <status> (<decoded status>)", with " Return
            // code: <text>" appended only when a module return code string was received.
            StringBuilder sb = new StringBuilder(methodName);
            sb.Append(" failed - ");
            sb.Append(transStatus.ToString());
            sb.Append(" (");
            sb.Append(cc.DecodeTransactionStatus(transStatus));
            sb.Append(")");
            if (returnCodeString != null)
            {
                sb.Append(" Return code: ");
                sb.Append(cc.ReturnCodeToString(cc.DecodeReturnCode(returnCodeString)));
            }

            return sb.ToString();
        }


        //******************************************************************
        // Q-Bus remote mode command call definitions                       *
        //******************************************************************

        /// <summary>
        /// FP_RemoteModeDevice()
        /// </summary>
        /// <returns>Status</returns>
        public uint FP_RemoteModeDevice()
        {
            string[] resp = new string[3];
            // Unlike every other command here, this one is sent without the "IM" function-name
            // parameter, and its status is returned to the caller rather than thrown.
            mb.StartCommandMsg("XR", cc.NextMsgNumber());
            uint status = cc.ProcessCommandTransaction(mb.GetBytes(), ref resp, 3);
            return status;
        }


        /// <summary>
        /// fp_GetModelCode
        /// </summary>
        /// <returns>code - idntifier for the different types of pippettes</returns>
        public int FP_GetModelCode()
        {
            string[] resp = new string[3];
            mb.StartCommandMsg("IM", cc.NextMsgNumber());
            mb.AddStringParameter("FP_GetModelCode");
            uint cp_res = cc.ProcessCommandTransaction(mb.GetBytes(), ref resp, 3);
            // resp[1] carries the module's return code and "0" means success; resp[2] holds the
            // value, so at least 3 response strings are requested.
            if (cp_res == 0 && resp[1].Equals("0"))
            {
                // The model code read here is cached and used by every microlitre-to-EU conversion
                // in this instance, so it should run before any *Volume call; until then the field
                // holds 4.
                modelCode = System.Convert.ToInt32(resp[2]);
            }
            else
            {
                // resp[1] may be null if the transaction failed before a response arrived;
                // CreateExceptionString only decodes a return code when it is non-null.
                throw new RapException(CreateExceptionString("FP_GetModelCode", cp_res, resp[1]));
            }
            return modelCode;
        }

        /// <summary>
        /// allow client to set model code of pipette.  this is useful
        /// if model code was set by a different piece of software.
        /// </summary>
        /// <param name="modelCode">Model code</param>
        public void SetModelCode(int modelCode)
        {
            // Accepts 1 through NUMBER_OF_MODELS inclusive; zero and negative codes are rejected,
            // and the value is not sent to the pipette, only cached for conversions.
            if ((modelCode > 0) && (modelCode <= NUMBER_OF_MODELS))
            {
                this.modelCode = modelCode;
            }
            else
            {
                throw new RapException("SetModelCode: invalid model code: " + modelCode.ToString());
            }
        }

        /// <summary>
        /// Returns the serial number of the E4 pipette.
        /// </summary>
        /// <returns>serial number as 5 characer code (limit of LH implementation)</returns>
        public string FP_GetSerialNumber()
        {
            string[] resp = new string[3];
            mb.StartCommandMsg("IM", cc.NextMsgNumber());
            mb.AddStringParameter("FP_GetSerialNumber");
            uint cp_res = cc.ProcessCommandTransaction(mb.GetBytes(), ref resp, 3);
            if (cp_res == 0 && resp[1].Equals("0"))
            {
            }
            else
            {
                throw new RapException(CreateExceptionString("FP_GetSerialNumber", cp_res, resp[1]));
            }
            // Returned as the raw response string; on success no conversion is applied.
            return resp[2];
        }

        /// <summary>
        ///  Converts an EU count to microliters
        /// </summary>
        /// <param name="modelCode">Model code</param>
        /// <param name="EUcounts">EU's to convert</param>
        /// <returns>Microliters</returns>
        public static double ConvertEUToMicroliters(int modelCode, int EUcounts)
        {
            double ul = Pipette.GetMaxVolume(modelCode);
            double returnVal = 0;

            // The 1200 uses different EU's 1010 = 1200ul to support 5 digits 
            if (ul == 1200)	// 1200 is the only one using 1010 counts
            {
                // The 1200 µl model maps full scale to 1010 EU instead of 1000, so 505 EU gives
                // (1200/1010)*505 = 600 µl; every other model scales linearly against 1000 EU,
                // e.g. a 300 µl model turns 500 EU into 150 µl.
                returnVal = (1200.0 / 1010) * EUcounts;
            }
            else
            {
                // This branch covers every model except the one whose maximum is exactly 1200 µl,
                // including the A96 models, whose 1100 limit is not applied here.
                returnVal = ((ul / MAX_EU_STAND) * (double)EUcounts);
            }
            return returnVal;
        }

        /// <summary>
        /// Converts an EU count (directly from entering target volume into fax map) to the type of
        /// volture expected by the FX command.  E4's use different mulitdigit integer formats (0.xxl vs xx.yyl)
        /// and this conversion method handles that for all different pippettes.  Returns volume in some
        /// kind of uint, format depends on type of pipette.
        /// </summary>
        /// <param name="modelCode">Model code</param>
        /// <param name="EUCounts">eu counts to convert</param>
        /// <returns>Volume expected by the FX command.</returns>
        public static ushort ConvertEUToFXVolume(int modelCode, int EUCounts)
        {
            double ul = Pipette.GetMaxVolume(modelCode);
            // The microlitre volume is rescaled by a factor picked from the model's maximum, and
            // the cast to ushort drops any fraction and is not range-checked, so a result above
            // 65535 wraps.
            double volume = ConvertEUToMicroliters(modelCode, EUCounts);
            ushort returnValue = 0;

            //Special Multichannel, servo-driven pipettes

            //4 decimal places
            if (ul < 100)
                returnValue = (ushort)(volume * 100);
            // 3 decimal places
            else if (ul < MAX_EU_STAND)
                returnValue = (ushort)(volume * 10);
            // return all xx.xx multichannels with 4-decimal places in ul
            // Multichannels with 3-decimal places, 1 - 1000µl
            else if (ul < 10000)
                returnValue = (ushort)volume;
            // return 2-decimal places in ul
            // multichannels in range xx.yy from 10-100µl
            else
                returnValue = (ushort)(volume / 10);

            return returnValue;
        }

        /// <summary>
        /// Converts a real number x,x-ml type volume to an unsigned integer number of EU counts.
        /// </summary>
        /// <param name="modelCode">Model code</param>
        /// <param name="microLiters">uL to convert</param>
        /// <returns>EU counts</returns>
        public int ConvertMicrolitersToEU(int modelCode, double microLiters)
        {
            double euCounts = 0;
            double tmpMax = Pipette.GetMaxVolume(modelCode);

            if (tmpMax == 1200)		// 1200 is different than all the others.... LiMiUnits = this..
            {
                // Must stay the inverse of ConvertEUToMicroliters: 600 µl on the 1200 model gives
                // 600/1200*1010 = 505 EU, and a round trip returns 600 µl.
                euCounts = (microLiters / tmpMax) * MAX_EU_1200;
            }
            else
            {
                euCounts = (microLiters / tmpMax) * MAX_EU_STAND;
            }
            // round (E4 will truncate) and take to int
            return (int)(euCounts + .5);
        }

        /// <summary>
        /// PE_GetLastReturnCode
        /// Return the last error code.  This call first performs a query to the pipette for the
        /// error code, then reads it.  Client should call this after a valid transaction
        /// to the module (call status <>0) to obtain the module's specific error code.
        /// </summary>
        /// <returns>The error code</returns>
        public int PE_GetLastReturnCode()
        {
            mb.StartCommandMsg("IM", cc.NextMsgNumber());
            mb.AddStringParameter("PE_GetLastReturnCode");
            // Queries the module rather than returning a cached value; the result is also stored
            // in errorCode.
            uint cp_res = cc.ProcessCommandTransaction(mb.GetBytes(), ref respStrings, 3);
            if (cp_res == 0 && respStrings[1].Equals("0"))
            {
                errorCode = System.Convert.ToInt32(respStrings[2]);
            }
            else
            {
                throw new RapException(CreateExceptionString("PE_GetLastReturnCode", cp_res, respStrings[1]));
            }
            return errorCode;
        }

        /// <summary>
        /// PE_ProgNew
        /// called by client program to open the module for programming.
        /// </summary>
        /// <param name="progName">client program or protocol name</param>
        /// <param name="immedExec">execute program immediately?</param>
        /// <param name="abortOnVolOR">Determines if the protocol should abort on a Volume OR</param>
        public void PE_ProgNew(string progName, bool immedExec, bool abortOnVolOR)
        {
            // Programs built through this class are always opened in custom mode; the mode is sent
            // as its numeric value.
            int progMode = (int)PROGRAM_MODE.MODE_CUSTOM;

            mb.StartCommandMsg("IM", cc.NextMsgNumber());
            mb.AddStringParameter("PE_ProgNew");
            mb.AddStringParameter(progName);
            mb.AddStringParameter(progMode.ToString());
            // Booleans go over the wire as "1" or "0" strings, and the parameter order must match
            // what the module's PE_ProgNew expects.
            mb.AddStringParameter(immedExec ? "1" : "0");

            // Add whether or not we should abort progress if a volume out of range error occurs in EU map for XP step
            mb.AddStringParameter(abortOnVolOR ? "1" : "0");

            // respStrings is a shared buffer reused by most calls, so its contents are only
            // meaningful until the next command on this instance; this also makes concurrent use
            // of one instance unsafe.
            uint cp_res = cc.ProcessCommandTransaction(mb.GetBytes(), ref respStrings, DEFAULT_RETURNS);
            if (cp_res == 0 && respStrings[1].Equals("0"))
            {
            }
            else
            {
                // throw the exception
                throw new RapException(CreateExceptionString("PE_ProgNew", cp_res, respStrings[1]));
            }
        }

        /// <summary>
        /// Adds move-to-home instruction. The moduleQbusSpeed is in master step time and determines the time interval between steps
        /// </summary>
        /// <param name="speed">speed = E4: uint8 (0-255), E4-XL: float (0-256), scaled by 256*256</param>
        /// <param name="current">current = E4: uint8 (0=reduced), E4-XL: float (0-1),  scaled by 256*256</param>
        /// <param name="dispText">dispText=text to display for this instruction (not used for H program,   but handy for debugging) maximum of 20 chars</param>
        public void PE_ProgHome(uint speed, uint current, string dispText)
        {
            mb.StartCommandMsg("IM", cc.NextMsgNumber());
            mb.AddStringParameter("PE_ProgHome");
            mb.AddStringParameter(speed.ToString());
            mb.AddStringParameter(current.ToString());
            mb.AddStringParameter(dispText);
            uint cp_res = cc.ProcessCommandTransaction(mb.GetBytes(), ref respStrings, DEFAULT_RETURNS);
            if (cp_res == 0 && respStrings[1].Equals("0"))
            {
            }
            else
            {
                // throw the exception
                throw new RapException(CreateExceptionString("PE_ProgHome", cp_res, respStrings[1]));
            }
        }

        /// <summary>
        /// PE_ProgDelay
        /// Adds delay instruction.
        /// </summary>
        /// <param name="milliseconds">milliseconds (65535 max)</param>
        /// <param name="dispText">diplay text (not used for H program, but handy for debugging)</param>
        public void PE_ProgDelay(uint milliseconds, string dispText)
        {
            // Some commands use a fresh local response array instead of the shared buffer, so
            // respStrings keeps the previous command's reply after these calls.
            string[] resp = new string[DEFAULT_RETURNS];
            mb.StartCommandMsg("IM", cc.NextMsgNumber());
            mb.AddStringParameter("PE_ProgDelay");
            mb.AddStringParameter(milliseconds.ToString());
            mb.AddStringParameter(dispText);
            uint cp_res = cc.ProcessCommandTransaction(mb.GetBytes(), ref resp, DEFAULT_RETURNS);
            if (cp_res == 0 && resp[1].Equals("0"))
            {
            }
            else
            {
                // throw the exception
                throw new RapException(CreateExceptionString("PE_ProgDelay", cp_res, resp[1]));
            }
        }

        /// <summary>
        /// PE_ProgSound
        /// Adds sound instruction.
        /// </summary>
        /// <param name="sound">sound kludge: E4=0 means 'use Error/Warning Volume'</param>
        /// <param name="level">87 for both running man or 91 for tap | add 1 for dipper features turned on</param>
        /// <param name="repeats">dispText: is display text for debug</param>
        /// <param name="dispText">diplay text (not used for H program, but handy for debugging)</param>
        public void PE_ProgSound(uint sound, uint level, uint repeats, string dispText)
        {
            string[] resp = new string[DEFAULT_RETURNS];
            mb.StartCommandMsg("IM", cc.NextMsgNumber());
            mb.AddStringParameter("PE_ProgSound");
            mb.AddStringParameter(sound.ToString());
            mb.AddStringParameter(level.ToString());
            mb.AddStringParameter(repeats.ToString());
            mb.AddStringParameter(dispText);
            uint cp_res = cc.ProcessCommandTransaction(mb.GetBytes(), ref resp, DEFAULT_RETURNS);
            if (cp_res == 0 && resp[1].Equals("0"))
            {
            }
            else
            {
                // throw the exception
                throw new RapException(CreateExceptionString("PE_ProgSound", cp_res, resp[1]));
            }
        }

        /// <summary>
        /// PE_ProgMotor
        /// </summary>
        /// <param name="command"></param>
        /// <param name="parameter"></param>
        public void PE_ProgMotor(uint command, uint parameter)
        {
            string[] resp = new string[DEFAULT_RETURNS];
            mb.StartCommandMsg("IM", cc.NextMsgNumber());
            mb.AddStringParameter("PE_ProgMotorCmd");
            mb.AddStringParameter(command.ToString());
            mb.AddStringParameter(parameter.ToString());
            uint cp_res = cc.ProcessCommandTransaction(mb.GetBytes(), ref resp, DEFAULT_RETURNS);
            if (cp_res == 0 && resp[1].Equals("0"))
            {
            }
            else
            {
                // throw the exception
                throw new RapException(CreateExceptionString("PE_ProgMotorCmd", cp_res, resp[1]));
            }
        }

        /// <summary>
        /// PE_ProgAspirate
        /// Specify volume to aspirate.
        /// </summary>
        /// <param name="speed">speed = E4: uint8 (0-255), E4-XL: float (0-256),  scaled by 256*256</param>
        /// <param name="current">current = E4: uint8 (0=reduced), E4-XL: float (0-1),  scaled by 256*256</param>
        /// <param name="waitToStart">wait indicates that the X motor should  move down to the liquid surface level   in X and W directions to Level 0</param>
        /// <param name="volumeEU"></param>
        /// <param name="overshootEU"></param>
        /// <param name="dispText">diplay text (not used for H program, but handy for debugging)</param>
        public void PE_ProgAspirate(uint speed, uint current, bool waitToStart, int volumeEU, int overshootEU, string dispText)
        {
            mb.StartCommandMsg("IM", cc.NextMsgNumber());

            mb.AddStringParameter("PE_ProgAspirate");
            mb.AddStringParameter(speed.ToString());
            mb.AddStringParameter(current.ToString());	// default current
            mb.AddStringParameter(waitToStart ? "1" : "0");     // wait until motor gets to Level 0 position, activate gripper lever, begin to suck gripper lever
            mb.AddStringParameter(volumeEU.ToString());
            mb.AddStringParameter(overshootEU.ToString());    // overshoot count added as requested
            mb.AddStringParameter(dispText);

            uint cp_res = cc.ProcessCommandTransaction(mb.GetBytes(), ref respStrings, DEFAULT_RETURNS);
            if (cp_res == 0 && respStrings[1].Equals("0"))
            {
            }
            else
            {
                // throw the exception
                throw new RapException(CreateExceptionString("PE_ProgAspirate", cp_res, respStrings[1]));
            }
        }

        /// <summary>
        /// ProgAspirateVolume
        /// Aspirates the specified volume.
        /// Uses the EU conversion tables to determine the equivalent volume in eu counts.
        /// </summary>
        /// <param name="speed">speed = E4: uint8 (0-255), E4-XL: float (0-256), scaled by 256*256</param>
        /// <param name="current">current = E4: uint8 (0=reduced), E4-XL: float (0-1),   scaled by 256*256</param>
        /// <param name="waitToStart">wait indicates that the X motor should   move down to the liquid surface level   in X and W directions to Level 0</param>
        /// <param name="volumeUL">dispText: is display text for debug</param>
        /// <param name="overshootUL"></param>
        /// <param name="dispText"></param>
        public void ProgAspirateVolume(uint speed, uint current, bool waitToStart, double volumeUL, double overshootUL, string dispText)
        {
            // Both volumes are converted with the cached modelCode, so a wrong or unset model code
            // scales the EU counts wrongly without any error.
            int volumeEU = ConvertMicrolitersToEU(modelCode, volumeUL);
            // The converted overshoot is kept in a field as well as sent, so it remains the last
            // value programmed after this call returns.
            overshootEU = ConvertMicrolitersToEU(modelCode, overshootUL);
            PE_ProgAspirate(speed, current, waitToStart, volumeEU, overshootEU, dispText);
        }

        /// <summary>
        /// PE_ProgDispense
        /// Specify volume to dispense.
        /// </summary>
        /// <param name="speed">speed = E4: uint8 (0-255), E4-XL: float (0-256), scaled by 256*256</param>
        /// <param name="current">current = E4: uint8 (0=reduced), E4-XL: float (0-1),   scaled by 256*256</param>
        /// <param name="waitToStart">wait indicates that the X motor   should move down to the liquid surface   level in X and W directions to Level 0</param>
        /// <param name="volumeEU">dispText: is display text for debug</param>
        /// <param name="dispText">display text (not used for H program, but handy for debugging)</param>
        public void PE_ProgDispense(uint speed, uint current, bool waitToStart, int volumeEU, string dispText)
        {
            mb.StartCommandMsg("IM", cc.NextMsgNumber());

            mb.AddStringParameter("PE_ProgDispense");

            mb.AddStringParameter(speed.ToString());
            mb.AddStringParameter(current.ToString());
            mb.AddStringParameter(waitToStart ? "1" : "0");
            mb.AddStringParameter(volumeEU.ToString());
            mb.AddStringParameter(dispText);

            uint cp_res = cc.ProcessCommandTransaction(mb.GetBytes(), ref respStrings, DEFAULT_RETURNS);
            if (cp_res == 0 && respStrings[1].Equals("0"))
            {
            }
            else
            {
                // throw the exception
                throw new RapException(CreateExceptionString("PE_ProgDispense", cp_res, respStrings[1]));
            }
        }

        /// <summary>
        /// ProgDispenseVolume
        /// </summary>
        /// <param name="speed">speed = E4: uint8 (0-255), E4-XL: float (0-256),   scaled by 256*256</param>
        /// <param name="current">current = E4: uint8 (0=reduced), E4-XL: float (0-1),   scaled by 256*256</param>
        /// <param name="waitToStart">wait indicates that the X motor   should move down to the liquid surface level   in X and W directions to Level 0</param>
        /// <param name="volumeUL"></param>
        /// <param name="dispText"></param>
        public void ProgDispenseVolume(uint speed, uint current, bool waitToStart, double volumeUL, string dispText)
        {
            // Converted with the cached model code, the same as aspirate, so matching microlitre
            // volumes give matching EU counts.
            int volumeEU = ConvertMicrolitersToEU(modelCode, volumeUL);
            PE_ProgDispense(speed, current, waitToStart, volumeEU, dispText);
        }

        /// <summary>
        /// PE_ProgMix
        /// Sets mix instruction into the outgoing Q-bus buffer (up until programNew called, this performs single instruction)
        /// </summary>
        /// <param name="speed">speed = E4: uint8 (0-255), E4-XL: float (0-256),  scaled by 256*256</param>
        /// <param name="current">current = E4: uint8 (0=reduced), E4-XL: float (0-1), scaled by 256*256</param>
        /// <param name="waitToStart">wait indicates that the X motor should  move down to the liquid surface level   in X and W directions to Level 0</param>
        /// <param name="volumeEU"></param>
        /// <param name="turnDelayMS">turnDelay = milliseconds to delay between   half cycles (aspirate-to-dispense   transition, dispense-to-aspirate transition)</param>
        /// <param name="cycles">cycles = each aspirate-to-dispense and dispense-to-aspirate transition    is counted as 1/2 cycle</param>
        /// <param name="dispText">diplay text (not used for H program,          but handy for debugging)</param>
        public void PE_ProgMix(uint speed, uint current, bool waitToStart, int volumeEU, uint turnDelayMS, uint cycles, string dispText)
        {
            mb.StartCommandMsg("IM", cc.NextMsgNumber());
            mb.AddStringParameter("PE_ProgMix");
            mb.AddStringParameter(speed.ToString());
            mb.AddStringParameter(current.ToString());
            mb.AddStringParameter(waitToStart ? "1" : "0");
            mb.AddStringParameter(volumeEU.ToString());
            mb.AddStringParameter(turnDelayMS.ToString());
            mb.AddStringParameter(cycles.ToString());
            mb.AddStringParameter(dispText);
            uint cp_res = cc.ProcessCommandTransaction(mb.GetBytes(), ref respStrings, DEFAULT_RETURNS);
            if (cp_res == 0 && respStrings[1].Equals("0"))
            {
            }
            else
            {
                // throw the exception
                throw new RapException(CreateExceptionString("PE_ProgMix", cp_res, respStrings[1]));
            }
        }

        /// <summary>
        /// PE_ProgMixVolume
        /// </summary>
        /// <param name="speed">speed = E4: uint8 (0-255), E4-XL: float (0-256),  scaled by 256*256</param>
        /// <param name="current">current = E4: uint8 (0=reduced), E4-XL: float (0-1), scaled by 256*256</param>
        /// <param name="waitToStart">wait indicates that the X motor should  move down to the liquid surface level   in X and W directions to Level 0</param>
        /// <param name="volumeUL"></param>
        /// <param name="turnDelayMS"></param>
        /// <param name="cycles"></param>
        /// <param name="dispText"></param>
        public void PE_ProgMixVolume(uint speed, uint current, bool waitToStart, double volumeUL, uint turnDelayMS, uint cycles, string dispText)
        {
            // The mix volume is converted once and used for every half cycle of the mix.
            int volumeEU = ConvertMicrolitersToEU(modelCode, volumeUL);
            PE_ProgMix(speed, current, waitToStart, volumeEU, turnDelayMS, cycles, dispText);
        }

        /// <summary>
        /// PE_ProgBlowout
        /// specify blowout
        /// </summary>
        /// <param name="speed">speed = E4: uint8 (0-255), E4-XL: float (0-256), scaled by 256*256</param>
        /// <param name="current">current = E4: uint8 (0=reduced), E4-XL: float (0-1), scaled by 256*256</param>
        /// <param name="waitToStart">wait indicates that the X motor   should move down to the liquid surface level   in X and W directions to Level 0</param>
        /// <param name="homeDelayMS">0 to 65535</param>
        /// <param name="holdDelayMS">0 to 65535</param>
        /// <param name="waitAtHold"></param>
        /// <param name="dispText">display text (not used for H program,   but handy for debugging)</param>
        public void PE_ProgBlowout(uint speed, uint current, bool waitToStart, uint homeDelayMS, uint holdDelayMS, bool waitAtHold, string dispText)
        {
            mb.StartCommandMsg("IM", cc.NextMsgNumber());
            mb.AddStringParameter("PE_ProgBlowout");
            mb.AddStringParameter(speed.ToString());
            mb.AddStringParameter(current.ToString());
            mb.AddStringParameter(waitToStart ? "1" : "0");
            mb.AddStringParameter(homeDelayMS.ToString());
            mb.AddStringParameter(holdDelayMS.ToString());
            mb.AddStringParameter(waitAtHold ? "1" : "0");
            mb.AddStringParameter(dispText);
            uint cp_res = cc.ProcessCommandTransaction(mb.GetBytes(), ref respStrings, DEFAULT_RETURNS);
            if (cp_res == 0 && respStrings[1].Equals("0"))
            {
            }
            else
            {
                // throw the exception
                throw new RapException(CreateExceptionString("PE_ProgBlowout", cp_res, respStrings[1]));
            }
        }

        /// <summary>
        /// PE_ExecuteProgram
        /// called by firmware to start executing instructions	(private for, public here...)
        /// </summary>
        public void PE_ExecuteProgram()
        {
            mb.StartCommandMsg("IM", cc.NextMsgNumber());
            mb.AddStringParameter("PE_ExecuteProgram");
            uint cp_res = cc.ProcessCommandTransaction(mb.GetBytes(), ref respStrings, DEFAULT_RETURNS);
            if (cp_res == 0 && respStrings[1].Equals("0"))
            {
            }
            else
            {
                // throw the exception
                throw new RapException(CreateExceptionString("PE_ExecuteProgram", cp_res, respStrings[1]));
            }
        }

        /// <summary>
        /// PE_ClearErrorStatus.
        /// Clear the pipette error status.    Returns the current pipette status info when an out of 
        /// range command is received. Command only valid when the program has completed in error or 
        /// no program is loaded, and z_wait has become true.  When the status information is read, 
        /// the PM will clear out all error information & blanks the display.
        /// </summary>
        /// <returns></returns>
        public uint PE_ClearErrorStatus()
        {
            uint returnValue = 0;
            mb.StartCommandMsg("IM", cc.NextMsgNumber());
            mb.AddStringParameter("PE_ClearErrorStatus");
            uint cp_res = cc.ProcessCommandTransaction(mb.GetBytes(), ref respStrings, 3);
            if (cp_res == 0 && respStrings[1].Equals("0"))
            {
                // On success the current pipette status is returned as an unsigned number; the
                // module clears its error information once this is read.
                returnValue = System.Convert.ToUInt32(respStrings[2]);
            }
            else
            {
                // throw the exception
                throw new RapException(CreateExceptionString("PE_ClearErrorStatus", cp_res, respStrings[1]));
            }
            return returnValue;
        }
        #region PE_GetAllStatus

        /// <summary>
        /// returns the state of the instruction pointer (PROGRAM ACTIVE, WAITING TO CONTINUE, ERROR),
        /// the instruction number, the operation code, display prompt (not used), the amount remaining to aspirate (or dispense),
        /// last operation, state machine loop state, total wait time remaining until the software contnue is allowed,
        /// and the volume display Fx based on mapped values.
        /// </summary>
        /// <param name="stateStr">string of - 
        /// 		"PE_IP_PROG_ACTIVE"=Program is active> 
        /// 		"PE_IP_WAIT_TO_CONTINUE"=Program paused waiting to continue 
        /// 		"PE_IP_ERROR" - program error 
        /// 		"PE_IP_INACTIVE"; Program Inactive</param>
        /// <param name="instNum">the instruction number.</param>
        /// <param name="opcodeStr">Text name of current instruction.</param>
        /// <param name="promptText">prompt text for this instruction.</param>
        /// <param name="volume">volume remaining in current per EU map.</param>     
        /// <param name="volFlt">FP version of the mapped remaining volume.</param>
        /// <param name="opcode">instruction number.</param>
        /// <param name="state">state machine loop state</param>
        /// <param name="waitTimeMS">MS remaining until continue is allowed.</param>
        /// <param name="displayVolFX"></param>
        public void PE_GetAllStatus(ref string stateStr, ref uint instNum, ref string opcodeStr, ref string promptText, ref uint volume, ref double volFlt, ref uint opcode, ref uint state, ref uint waitTimeMS, ref int displayVolFX)
        {
            mb.StartCommandMsg("IM", cc.NextMsgNumber());
            mb.AddStringParameter("PE_GetAllStatus2");
            // The extended status request asks for 12 response strings: slot 1 is the return code
            // and slots 2 to 11 are the status fields in a fixed order.
            uint cp_res = cc.ProcessCommandTransaction(mb.GetBytes(), ref respStrings, 12);
            if (cp_res == 0 && respStrings[1].Equals("0"))
            {
                stateStr = respStrings[2];
                instNum = System.Convert.ToUInt32(respStrings[3]);
                opcodeStr = respStrings[4];
                promptText = Regex.Replace(respStrings[5],
                    @"\\u(?<Value>[a-zA-Z0-9]{4})",
                    m =>
                        ((char)int.Parse(m.Groups["Value"].Value, NumberStyles.HexNumber)).ToString());
                volume = System.Convert.ToUInt32(respStrings[6]);
                volFlt = System.Convert.ToDouble(respStrings[7], CultureInfo.InvariantCulture);
                opcode = System.Convert.ToUInt32(respStrings[8]);
                state = System.Convert.ToUInt32(respStrings[9]);
                waitTimeMS = System.Convert.ToUInt32(respStrings[10]);
                displayVolFX = System.Convert.ToInt32(respStrings[11]);
            }
            else
            {
                // throw the exception
                throw new RapException(
                    CreateExceptionString("PE_GetAllStatus2",
                    cp_res,
                    respStrings[1]));
            }
        }

        /// <summary>
        /// returns the state of the instruction pointer (PROGRAM ACTIVE, WAITING TO CONTINUE, ERROR),
        /// the instruction number, the operation code, display prompt (not used), the amount remaining to aspirate (or dispense),
        /// last operation, state machine loop state, & total wait time remaining until the software contnue is allowed.
        /// </summary>
        /// <param name="stateStr">string of - 
        /// 		"PE_IP_PROG_ACTIVE"=Program is active> 
        /// 		"PE_IP_WAIT_TO_CONTINUE"=Program paused waiting to continue 
        /// 		"PE_IP_ERROR" - program error 
        /// 		"PE_IP_INACTIVE"; Program Inactive</param>
        /// <param name="instNum">the instruction number.</param>
        /// <param name="opcodeStr">Text name of current instruction.</param>
        /// <param name="promptText">prompt text for this instruction.</param>
        /// <param name="volume">volume remaining in current per EU map.</param>     
        /// <param name="volFlt">FP version of the mapped remaining volume.</param>
        /// <param name="opcode">instruction number.</param>
        /// <param name="state">state machine loop state</param>
        /// <param name="waitTimeMS">MS remaining until continue is allowed</param>
        public void PE_GetAllStatus(ref string stateStr, ref uint instNum, ref string opcodeStr, ref string promptText, ref uint volume, ref double volFlt, ref uint opcode, ref uint state, ref uint waitTimeMS)
        {
            mb.StartCommandMsg("IM", cc.NextMsgNumber());
            mb.AddStringParameter("PE_GetAllStatus");
            // The older status command returns one field fewer (no display FX volume), so only 11
            // response strings are requested.
            uint cp_res = cc.ProcessCommandTransaction(mb.GetBytes(), ref respStrings, 11);
            if (cp_res == 0 && respStrings[1].Equals("0"))
            {
                stateStr = respStrings[2];
                instNum = System.Convert.ToUInt32(respStrings[3]);
                opcodeStr = respStrings[4];
                promptText = Regex.Replace(respStrings[5],
                    @"\\u(?<Value>[a-zA-Z0-9]{4})",
                    m =>
                        ((char)int.Parse(m.Groups["Value"].Value, NumberStyles.HexNumber)).ToString());
                volume = System.Convert.ToUInt32(respStrings[6]);
                volFlt = System.Convert.ToDouble(respStrings[7], CultureInfo.InvariantCulture);
                opcode = System.Convert.ToUInt32(respStrings[8]);
                state = System.Convert.ToUInt32(respStrings[9]);
                waitTimeMS = System.Convert.ToUInt32(respStrings[10]);
            }
            else
            {
                // throw the exception
                throw new RapException(
                    CreateExceptionString("PE_GetAllStatus",
                    cp_res,
                    respStrings[1]));
            }
        }



        /// <summary>
        /// Handler for status update
        /// </summary>
        public void PE_UpdateStatusVars()
        {
            // Refreshes the public status fields through the extended status command, so
            // dispVolumeFx is updated too.
            PE_GetAllStatus(ref stateStr, ref instNum, ref opcodeStr, ref promptText, ref volumeEu, ref volumeFlt, ref opcode, ref state, ref waitTimeMS, ref dispVolumeFx);
        }

        #endregion

        /// <summary>
        /// PE_ContinueNotify
        /// called by firmware continue until the instruction's wait time is reached
        /// </summary>
        public void PE_ContinueNotify()
        {
            mb.StartCommandMsg("IM", cc.NextMsgNumber());
            mb.AddStringParameter("PE_ContinueNotify");
            uint cp_res = cc.ProcessCommandTransaction(mb.GetBytes(), ref respStrings, DEFAULT_RETURNS);
            if (cp_res == 0 && respStrings[1].Equals("0"))
            {
            }
            else
            {
                // throw the exception
                throw new RapException(CreateExceptionString("PE_ContinueNotify", cp_res, respStrings[1]));
            }
        }

        /// <summary>
        /// PE_SkipInstruction
        /// firmware call of pass to instruction following currently executing instruction
        /// </summary>
        public void PE_SkipInstruction()
        {
            mb.StartCommandMsg("IM", cc.NextMsgNumber());
            mb.AddStringParameter("PE_SkipInstruction");
            uint cp_res = cc.ProcessCommandTransaction(mb.GetBytes(), ref respStrings, DEFAULT_RETURNS);
            if (cp_res == 0 && respStrings[1].Equals("0"))
            {
            }
            else
            {
                // throw the exception
                throw new RapException(CreateExceptionString("PE_SkipInstruction", cp_res, respStrings[1]));
            }
        }

        ///<summary>
        /// PE_AbortProgram
        /// aborts the program proceeding in the same manner as before	the PE_SkipInstruction call
        /// </summary>
        public void PE_AbortProgram()
        {
            mb.StartCommandMsg("IM", cc.NextMsgNumber());
            mb.AddStringParameter("PE_AbortProgram");
            uint cp_res = cc.ProcessCommandTransaction(mb.GetBytes(), ref respStrings, DEFAULT_RETURNS);
            if (cp_res == 0 && respStrings[1].Equals("0"))
            {
            }
            else
            {
                // throw the exception - Abort overrides the response string so pass cp_res back to client
                throw new RapException(CreateExceptionString("PE_AbortProgram", cp_res, respStrings[1]), cp_res, respStrings[1]);
            }
        }

        ///<summary>
        /// PE_PauseProgram
        /// firmware call to immediately stop all movement & display Paused on display
        /// </summary>
        public void PE_PauseProgram()
        {
            mb.StartCommandMsg("IM", cc.NextMsgNumber());
            mb.AddStringParameter("PE_PauseProgram");
            uint cp_res = cc.ProcessCommandTransaction(mb.GetBytes(), ref respStrings, DEFAULT_RETURNS);
            if (cp_res == 0 && respStrings[1].Equals("0"))
            {
            }
            else
            {
                // throw the exception
                throw new RapException(CreateExceptionString("PE_PauseProgram", cp_res, respStrings[1]));
            }
        }

        /// <summary>
        /// PE_ResumeProgram
        /// firmware call to resume paused program from where the pause occured (not the same as PE_ContinueNotify)
        /// </summary>
        public void PE_ResumeProgram()
        {
            mb.StartCommandMsg("IM", cc.NextMsgNumber());
            mb.AddStringParameter("PE_ResumeProgram");
            uint cp_res = cc.ProcessCommandTransaction(mb.GetBytes(), ref respStrings, DEFAULT_RETURNS);
            if (cp_res == 0 && respStrings[1].Equals("0"))
            {
            }
            else
            {
                // throw the exception
                throw new RapException(
                    CreateExceptionString("PE_ResumeProgram", cp_res, respStrings[1]));
            }
        }

        /// <summary>
        /// Eject the tip using a parameterized program eject, and only the specified
        /// number of ejectSteps. (Used for fine tuning of tip eject)
        /// </summary>
        /// <param name="speed">speed = E4: uint8 (0-255), E4-XL: float (0-256),scaled by 256*256</param>
        /// <param name="current">current = E4: uint8 (0=reduced), E4-XL: float (0-1), scaled by 256*256</param>
        /// <param name="waitTime">extra wait time after ejecting</param>
        /// <param name="ejectSteps">how many steps to progress before returning home.</param>
        /// <param name="dispText">diplay text (not used for H program, but handy for debugging)</param>
        public void PE_ProgEject(uint speed, uint current, uint waitTime, uint ejectSteps, string dispText)
        {
            mb.StartCommandMsg("IM", cc.NextMsgNumber());
            mb.AddStringParameter("PE_ProgEject");
            mb.AddStringParameter(speed.ToString());
            mb.AddStringParameter(current.ToString());
            mb.AddStringParameter(waitTime.ToString());
            mb.AddStringParameter(ejectSteps.ToString());
            mb.AddStringParameter(dispText);
            uint cp_res = cc.ProcessCommandTransaction(mb.GetBytes(), ref respStrings, DEFAULT_RETURNS);
            if (cp_res == 0 && respStrings[1].Equals("0"))
            {
            }
            else
            {
                // throw the exception
                throw new RapException(CreateExceptionString("PE_ProgEject", cp_res, respStrings[1]));
            }
        }

        /// <summary>
        /// PE_ProgTipload
        /// Engage the tip with specific number of steps used in tiploading.
        /// </summary>
        /// <param name="speed">speed = E4: uint8 (0-255), E4-XL: float (0-256), scaled by 256*256</param>
        /// <param name="current">current = E4: uint8 (0=reduced), E4-XL: float (0-1), scaled by 256*256 </param>
        /// <param name="preSteps">how many prep steps to progress before tiploading.  number is determined by the pipette's state</param>
        /// <param name="tipSteps">how many steps to progress after engaging tips before clamping up (which seals the tips and should make picking up the tip from the tip apparatus easier)</param>
        /// <param name="postSteps">how many steps to progress after tiploading to complete the tiploader hold operation and return home.</param>
        /// <param name="dispText">display text (not used for H program, but handy for debugging)</param>
        public void PE_ProgTipload(uint speed, uint current, uint preSteps, uint tipSteps, uint postSteps, string dispText)
        {
            mb.StartCommandMsg("IM", cc.NextMsgNumber());
            mb.AddStringParameter("PE_ProgTipload");
            mb.AddStringParameter(speed.ToString());
            mb.AddStringParameter(current.ToString());
            // preSteps, tipSteps and postSteps follow current, in that order.
            mb.AddStringParameter(preSteps.ToString());
            mb.AddStringParameter(tipSteps.ToString());
            mb.AddStringParameter(postSteps.ToString());
            mb.AddStringParameter(dispText);
            uint cp_res = cc.ProcessCommandTransaction(mb.GetBytes(), ref respStrings, DEFAULT_RETURNS);
            if (cp_res == 0 && respStrings[1].Equals("0"))
            {
            }
            else
            {
                // throw the exception
                throw new RapException(CreateExceptionString("PE_ProgTipload", cp_res, respStrings[1]));
            }
        }

        /// <summary>
        /// PE_ProgAutoTipload
        /// Engage the tip with specific number of steps used in tiploading.
        /// Auto tipload requires that the pip be positioned in level 0 while clamping, and will return to level 0 when completed
        /// </summary>
        /// <param name="speed">speed = E4: uint8 (0-255), E4-XL: float (0-256), scaled by 256*256</param>
        /// <param name="current">current = E4: uint8 (0=reduced), E4-XL: float (0-1), scaled by 256*256</param>
        /// <param name="preSteps">how many prep steps to progress before tiploading.  number is determined by the pipette's state</param>
        /// <param name="tipSteps">how many steps to progress after engaging tips before clamping up (which seals the tips and should make picking up the tip from the tip apparatus easier)</param>
        /// <param name="postSteps">how many steps to progress after tiploading to complete the tiploader hold operation and return to level 0.</param>
        /// <param name="dispText">display text (not used for H program, but handy for debugging)</param>
        public void PE_ProgAutoTipload(uint speed, uint current, uint preSteps, uint tipSteps, uint postSteps, string dispText)
        {
            mb.StartCommandMsg("IM", cc.NextMsgNumber());
            mb.AddStringParameter("PE_ProgAutoTipload");
            mb.AddStringParameter(speed.ToString());
            mb.AddStringParameter(current.ToString());
            mb.AddStringParameter(preSteps.ToString());
            mb.AddStringParameter(tipSteps.ToString());
            mb.AddStringParameter(postSteps.ToString());
            mb.AddStringParameter(dispText);
            uint cp_res = cc.ProcessCommandTransaction(mb.GetBytes(), ref respStrings, DEFAULT_RETURNS);
            if (cp_res == 0 && respStrings[1].Equals("0"))
            {
            }
            else
            {
                // throw the exception
                throw new RapException(CreateExceptionString("PE_ProgAutoTipload", cp_res, respStrings[1]));
            }
        }

        /// <summary>
        /// PE_ProgTiploadPrep
        /// Tiploader position prep in level 0 - use with PE_ProgAutoTipload
        /// </summary>
        /// <param name="speed">speed = E4: uint8 (0-255), E4-XL: float (0-256), scaled by 256*256</param>
        /// <param name="current">current = E4: uint8 (0=reduced), E4-XL: float (0-1), scaled by 256*256</param>
        /// <param name="preSteps">how many prep steps to progress before tiploading.  number is determined by the pipette's state</param>
        /// <param name="dispText">display text (not used for H program, but handy for debugging)</param>
        public void PE_ProgTiploadPrep(uint speed, uint current, uint preSteps, string dispText)
        {
            mb.StartCommandMsg("IM", cc.NextMsgNumber());
            mb.AddStringParameter("PE_ProgTiploadPrep");
            mb.AddStringParameter(speed.ToString());
            mb.AddStringParameter(current.ToString());
            mb.AddStringParameter(preSteps.ToString());
            mb.AddStringParameter(dispText);
            uint cp_res = cc.ProcessCommandTransaction(mb.GetBytes(), ref respStrings, DEFAULT_RETURNS);
            if (cp_res == 0 && respStrings[1].Equals("0"))
            {
            }
            else
            {
                // throw the exception
                throw new RapException(CreateExceptionString("PE_ProgTipload", cp_res, respStrings[1]));
            }
        }

        /// <summary>
        /// PE_ProgHeadload
        /// use 'Parameterized' ejectsteps as input, and to update the module's QV_EJECTSTEPS variable.
        /// </summary>
        /// <param name="speed">speed = E4: uint8 (0-255), E4-XL: float (0-256),scaled by 256*256</param>
        /// <param name="current">current = E4: uint8 (0=reduced), E4-XL: float (0-1), scaled by 256*256</param>
        /// <param name="ejectSteps">how many steps to progress before returning home.</param>
        /// <param name="dispText">display text (not used for H program, but handy for debugging)</param>
        public void PE_ProgHeadload(uint speed, uint current, uint ejectSteps, string dispText)
        {
            mb.StartCommandMsg("IM", cc.NextMsgNumber());
            mb.AddStringParameter("PE_ProgHeadload");
            mb.AddStringParameter(speed.ToString());
            mb.AddStringParameter(current.ToString());
            mb.AddStringParameter(ejectSteps.ToString());
            mb.AddStringParameter(dispText);
            uint cp_res = cc.ProcessCommandTransaction(mb.GetBytes(), ref respStrings, DEFAULT_RETURNS);
            if (cp_res == 0 && respStrings[1].Equals("0"))
            {
            }
            else
            {
                // throw the exception
                throw new RapException(CreateExceptionString("PE_ProgHeadload", cp_res, respStrings[1]));
            }
        }

        ///<summary>
        /// PE_ProgHeadload2 - like prog headload, execpt Adds option that tells the command whether to return to pip EjectState position (I.e load pos) or LOAD_NEW.
        /// </summary>
        /// <param name="speed">speed = E4: uint8 (0-255), E4-XL: float (0-256),scaled by 256*256</param>
        /// <param name="current">current = E4: uint8 (0=reduced), E4-XL: float (0-1), scaled by 256*256</param>
        /// <param name="ejectSteps">how many steps to progress before returning home.</param>
        /// <param name="stayAtLoadpos">if true, returns home by way of LOADPOS, using number of steps
        /// 		defined by EjectState - if false, returns home by way of LOADNEW, using number of 
        /// 		steps defined by EjectState--for use with Eject program</param>
        /// <param name="dispText">dispText = text to display for this instruction (not used for H program, but handy for debugging) maximum of 20 chars</param>
        public void PE_ProgHeadload(uint speed, uint current, uint ejectSteps, bool stayAtLoadpos, string dispText)
        {
            mb.StartCommandMsg("IM", cc.NextMsgNumber());
            mb.AddStringParameter("PE_ProgHeadload2");
            mb.AddStringParameter(speed.ToString());
            mb.AddStringParameter(current.ToString());
            mb.AddStringParameter(ejectSteps.ToString());
            // The boolean is sent as "1" or "0" by way of ToInt32.
            mb.AddStringParameter(Convert.ToInt32(stayAtLoadpos).ToString());
            mb.AddStringParameter(dispText);
            uint cp_res = cc.ProcessCommandTransaction(mb.GetBytes(), ref respStrings, DEFAULT_RETURNS);
            if (cp_res == 0 && respStrings[1].Equals("0"))
            {
            }
            else
            {
                // throw the exception
                throw new RapException(
                    CreateExceptionString(
                        "PE_ProgHeadload2",
                        cp_res,
                        respStrings[1]));
            }
        }

        /// <summary>
        /// PE_ProgStartup
        /// Add startup instruction to outbound Q-Bus buffer
        /// </summary>
        /// <param name="speed">speed = E4: uint8 (0-255), E4-XL: float (0-256), scaled by 256*256</param>
        /// <param name="current">current = E4: uint8 (0=reduced), E4-XL: float (0-1),  scaled by 256*256</param>
        /// <param name="dispText">dispText = text to display for this instruction (not used for H program, but handy for debugging) maximum of 20 chars</param>
        public void PE_ProgStartup(uint speed, uint current, string dispText)
        {
            mb.StartCommandMsg("IM", cc.NextMsgNumber());
            mb.AddStringParameter("PE_ProgStartup");
            mb.AddStringParameter(speed.ToString());
            mb.AddStringParameter(current.ToString());
            mb.AddStringParameter(dispText);
            uint cp_res = cc.ProcessCommandTransaction(mb.GetBytes(), ref respStrings, DEFAULT_RETURNS);
            if (cp_res == 0 && respStrings[1].Equals("0"))
            {
            }
            else
            {
                // throw the exception
                throw new RapException(CreateExceptionString("PE_ProgStartup", cp_res, respStrings[1]));
            }
        }

        /// <summary>
        /// A call to the PIC that expects to receive no sequential
        /// parameters upon its receipt.  Some calls call this type of call
        /// with the PIC function name to call, to avoid all the duplicate code.
        /// </summary>
        /// <param name="remoteFunctionName"></param>
        void CallRemoteNoParm(string remoteFunctionName)
        {
            // Sends only the remote function name; any failure is thrown with that name, so each
            // default-parameter wrapper below reports the firmware function it called.
            mb.StartCommandMsg("IM", cc.NextMsgNumber());
            mb.AddStringParameter(remoteFunctionName);

            // execute it on the intelligent module
            uint cp_res = cc.ProcessCommandTransaction(mb.GetBytes(), ref respStrings, DEFAULT_RETURNS);

            // throw the exception if we don't get what we wanted
            if (cp_res == 0 && respStrings[1].Equals("0"))
            {
            }
            else
            {
                throw new RapException(CreateExceptionString(remoteFunctionName, cp_res, respStrings[1]));
            }
        }

        /// <summary>
        /// PE_ProgHomeSwitch
        /// Adds move-to-home instruction using speed and current values and parameterized program home (which attempts to home using 1/1 mstep mode, than if the mstep mode is instead specified by var (just in case the pip prgram instruction were not complete), switches to the specified mstep and homes).
        /// The speed is in master step time and determines the time interval between steps.
        /// </summary>
        /// <param name="speed">speed = E4: uint8 (0-255), E4-XL: float (0-256)</param>
        /// <param name="current">current = E4: uint8 (0=reduced), E4-XL: float (0-1)</param>
        /// <param name="dispText">dispText = text to display for this instruction (not used for H program, but handy for debugging) maximum of 20 chars</param>
        public void PE_ProgHomeSwitch(uint speed, uint current, string dispText)
        {
            mb.StartCommandMsg("IM", cc.NextMsgNumber());
            mb.AddStringParameter("PE_ProgHomeSwitch");
            mb.AddStringParameter(speed.ToString());
            mb.AddStringParameter(current.ToString());
            // The fixed "1" sits between current and dispText and is always sent; callers cannot
            // change it.
            mb.AddStringParameter("1");
            mb.AddStringParameter(dispText);
            uint cp_res = cc.ProcessCommandTransaction(mb.GetBytes(), ref respStrings, DEFAULT_RETURNS);
            if (cp_res == 0 && respStrings[1].Equals("0"))
            {
            }
            else
            {
                // throw the exception
                throw new RapException(CreateExceptionString("PE_ProgHome", cp_res, respStrings[1]));
            }
        }

        /// <summary>
        /// PE_ProgEject - Eject (AKA TipUnload) the tip using standard/default mode - Speed 1, Current 32, X,W road speed, default steps
        /// </summary>
        public void PE_ProgEject()
        {
            // The DP variant runs the firmware's default eject parameters; use the parameterized
            // overload to control speed, current or steps.
            CallRemoteNoParm("PE_ProgEjectDP");
        }

        /// <summary>
        /// PE_ProgTipload
        /// Tipload (Tip Engage) the tip using standard/default mode - Speed 1, Current 32, X,W road speed, default steps.
        /// default for E4:   "1", "32", preSteps = "1", tipSteps = "25", postSteps = "181"
        /// default for E4XL: "1", "32", preSteps = "[51,205]", tipSteps = "[189,77]", postSteps = "[100,45]",  dispText = "TipLoad").
        /// </summary>
        public void PE_ProgTipload()
        {
            CallRemoteNoParm("PE_ProgTiploadDP");
        }

        /// <summary>
        /// PE_ProgAutoTipload
        /// SPECIAL VERSION OF TIPLOAD - only works if A) pre-positioned at/near tip, clamps automatically, ends at level 0. 
        /// </summary>
        public void PE_ProgAutoTipload()
        {
            CallRemoteNoParm("PE_ProgAutoTiploadDP");
        }

        /// <summary>
        /// PE_ProgTiploadPrep
        /// Optional call for PE_ProgAutoTipload - Tip lod prep in level 0
        /// </summary>
        public void PE_ProgTiploadPrep()
        {
            CallRemoteNoParm("PE_ProgTiploadPrepDP");
        }

        /// <summary>
        /// PE_ProgReturnHome
        /// Return to home, goes to LOADPOS first if not there already
        /// </summary>
        public void PE_ProgReturnHome()
        {
            CallRemoteNoParm("PE_ProgRetHomeDP");
        }

        /// <summary>
        /// PE_ProgHeadload - Tip eject to LOADPOS, or stay at loadpos, from tip state. use after PE_ProgEject.  default values of speed 32 and current 32 etc 
        /// </summary>
        /// <remarks>PE_ProgHeadload() with no parameters is rather pointless because
        /// will return to loadPosWithTip, which will feel odd - "why eject the tip just to put it back on?") 
        /// </remarks>
        public void PE_ProgHeadload()
        {
            CallRemoteNoParm("PE_ProgHeadloadDP");
        }

        /// <summary>
        /// PE_ProgHeadout = Tip eject to eject position, stay at looadpos, from tip state. use after PE_ProgEject. default values of speed 1 and current 32 etc 
        /// </summary>
        /// <remarks>
        /// PE_ProgHeadloadPos() with no parameters is rather pointless because
        /// will return to loadPosWithTip, which will feel odd - "why eject the tip just to put it back on?") 	
        /// </remarks>
        public void PE_ProgHeadloadPos()
        {
            CallRemoteNoParm("PE_ProgHeadldposDP");
        }

        /// <summary>
        /// PE_ProgStartup
        /// startup cycle with default speed and current. 
        /// </summary>
        public void PE_ProgStartup()
        {
            CallRemoteNoParm("PE_ProgStartupDP");
        }

        /// <summary>
        /// PE_ProgHome 
        /// "home the pip": default speed and current, no more parameters added
        /// </summary>
        public void PE_ProgHome()
        {
            CallRemoteNoParm("PE_ProgHomeDP");
        }

        /// <summary>
        /// PE_ProgHomeSwitch
        /// "home the pip": default speed and current, no more parameters added.
        /// begins at 1/1 microstep mode and if home fails, goes to 1/8
        /// </summary>
        public void PE_ProgHomeSwitch()
        {
            CallRemoteNoParm("PE_ProgHomeSwitchDP");
        }

        ///<summary>
        /// PE_ProgHomepos
        /// "eject the tip": default speed and current, no more parameters added - allows utilization of a tip really easily
        /// after PE_ProgEject.  Performs loadpos wrt# eject steps
        /// </summary>
        public void PE_ProgHomepos(uint speed, uint current, string dispText)
        {
            mb.StartCommandMsg("IM", cc.NextMsgNumber());
            mb.AddStringParameter("PE_ProgHomepos");
            mb.AddStringParameter(speed.ToString());
            mb.AddStringParameter(current.ToString());
            mb.AddStringParameter(dispText);
            uint cp_res = cc.ProcessCommandTransaction(mb.GetBytes(), ref respStrings, DEFAULT_RETURNS);
            if (cp_res == 0 && respStrings[1].Equals("0"))
            {
            }
            else
            {
                // throw the exception
                throw new RapException(
                    CreateExceptionString(
                    "PE_ProgHomeDP",
                    cp_res,
                    respStrings[1]));
            }
        }

        /// <summary>
        /// PE_ResetState
        /// Firmware function that resets the pipette state machine
        /// </summary>
        /// <param name="renewModel">True - wipe out module classes and recalc from originals</param>
        public void PE_ResetState(bool renewModel)
        {
            mb.StartCommandMsg("IM", cc.NextMsgNumber());
            mb.AddStringParameter("PE_ResetState");
            // The flag is sent as "1" or "0".
            mb.AddStringParameter(Convert.ToInt16(renewModel).ToString());
            uint cp_res = cc.ProcessCommandTransaction(mb.GetBytes(), ref respStrings, DEFAULT_RETURNS);
            if (cp_res == 0 && respStrings[1].Equals("0"))
            {
            }
            else
            {
                // throw the exception
                throw new RapException(CreateExceptionString("PE_ResetState", cp_res, respStrings[1]));
            }
        }

        /// <summary>
        /// PE_ProgMotorMove
        /// </summary>
        /// <param name="speed">speed = E4: uint8 (0-255), E4-XL: float (0-256), scaled by 256*256</param>
        /// <param name="current">current = E4: uint8 (0=reduced), E4-XL: float (0-1), scaled by 256*256</param>
        /// <param name="location">amount to move in steps</param>
        /// <param name="useAbsolute"> useAbsolute  -Data will be positive, if true, the motor will move to the position specified - actual number of steps moved may be greater than input due to rounding.  if False, the motor will move the specified number of steps from current position</param>
        /// <param name="dispText">display text (not used for H program, but handy for debugging)</param>
        public void PE_ProgMotorMove(uint speed, uint current, short location, bool useAbsolute, string dispText)
        {
            mb.StartCommandMsg("IM", cc.NextMsgNumber());
            mb.AddStringParameter("PE_ProgMotorMove");
            mb.AddStringParameter(speed.ToString());
            mb.AddStringParameter(current.ToString());
            mb.AddStringParameter(location.ToString());
            // Sent as "1" for an absolute target position and "0" for a move relative to the
            // current position.
            mb.AddStringParameter(Convert.ToInt16(useAbsolute).ToString());
            mb.AddStringParameter(dispText);
            uint cp_res = cc.ProcessCommandTransaction(mb.GetBytes(), ref respStrings, DEFAULT_RETURNS);
            if (cp_res == 0 && respStrings[1].Equals("0"))
            {
            }
            else
            {
                // throw the exception
                throw new RapException(
                    CreateExceptionString("PE_ProgMotorMove", cp_res, respStrings[1]));
            }
        }

        /// <summary>
        /// PE_ProgMotorMove - Shortcut - Uses Speed 1, Current 80
        /// </summary>
        /// <param name="location">amount to move in steps</param>
        public void PE_ProgMotorMove(short location)
        {
            // Always a relative move at speed 1 and current 80; a negative location moves in the
            // opposite direction.
            PE_ProgMotorMove(1, 80, location, false, "MotMove");
        }
        #endregion

    }
}
