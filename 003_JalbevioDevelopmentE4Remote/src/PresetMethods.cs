/*
 * Sends preset commands to a connected device and turns each reply into a C# result or a
 * RapException. Every public method builds an "IM" command message whose first string parameter is
 * a command-name constant, followed by its arguments as text. It then sends the message through
 * the ClientConnection given to the constructor and reads the reply into a string array. A call
 * succeeds only when the transaction status is 0 and reply element 1 is "0". Values come back from
 * element 2 (a count, or a flag where nonzero means true) and, for some commands, element 3 (a
 * preset name or CRC).
 */
using System;
using System.Text;

using Jalbevio.Development.RAP;

namespace Jalbevio.Development.E4Remote
{
    /// <summary>
    /// PresetMethods provides access to all of the functions that affect preset behavior in the general
    /// version of the API. It uses composition to rely on a ClientConnection instance.
    /// </summary>
    public class PresetMethods
    {
        #region Construction

        /// <summary>
        /// Construct a new instance of the PresetMethods class.
        /// </summary>
        /// <param name="cc">ClientConnection instance to use</param>
        public PresetMethods(ClientConnection cc)
        {
            // Every command draws its message number from this connection and runs its transaction
            // over it, so all methods of one instance share it.
            this.cc = cc;
            // One builder per instance; every command method starts a new message on it before
            // adding parameters.
            mb = new MsgBuilder();
        }

        #endregion

        #region Internal Utility

        /// <summary>
        /// Populates a StringBuilder with method name and error codes, creates a String from the
        /// StringBuilder, and returns it.
        /// </summary>
        /// <param name="methodName">The method name to append</param>
        /// <param name="transStatus">The transaction status code to append</param>
        /// <param name="returnCodeString">The optional return code to append (use null if not applicable)</param>
        /// <returns>A String with all the elements populated</returns>
        private string CreateExceptionString(string methodName, uint transStatus, string returnCodeString)
        {
            // Example result: "PRE_GetPresetCount failed - 5 (decoded status) Return code: decoded
            // code", with both texts supplied by the connection.
            StringBuilder exceptionString = new StringBuilder(methodName);
            exceptionString.Append(" failed - ");
            exceptionString.Append(transStatus.ToString());
            exceptionString.Append(" (");
            exceptionString.Append(cc.DecodeTransactionStatus(transStatus));
            exceptionString.Append(")");
						// Callers here always pass reply element 1, so the return-code part is
						// added whenever the reply left a value there.
						if (returnCodeString != null)
						{
							 exceptionString.Append(" Return code: ");
							 exceptionString.Append(cc.ReturnCodeToString(cc.DecodeReturnCode(returnCodeString)));
						}
            return exceptionString.ToString();
        }

        #endregion

        #region Private Members

        private ClientConnection cc;
        private MsgBuilder mb;

        #endregion

        #region Text Constants

        /// <summary>
        /// Each constant is both the command name sent to the device and the method name in
        /// exception text, so changing one changes the command sent.
        /// </summary>
        private const string _PRE_GetPresetEnabled = "PRE_GetPresetEnabled";
        private const string _PRE_GetPresetCount = "PRE_GetPresetCount";
        private const string _PRE_GetPresetName = "PRE_GetPresetName";
        private const string _PRE_RestorePreset = "PRE_RestorePreset";
        private const string _PRE_SavePreset = "PRE_SavePreset";
        private const string _PRE_DeletePreset = "PRE_DeletePreset";
        private const string _PRE_GetCurrentPreset = "PRE_GetCurrentPreset";
        private const string _PRE_GetPresetCRC = "PRE_GetPresetCRC";
        private const string _PRE_DisableCurrentPreset = "PRE_DisableCurrentPreset";
        private const string _PRE_ChangeUser = "PRE_ChangeUser";

        #endregion

        #region Preset Functions

        public bool PRE_GetPresetEnabled()
        {
            // Reply layout for this command: element 1 is the device return code and element 2 is
            // the enabled flag; the size matches the count of 3 passed below.
            string[] paramArray = new string[3];

            bool isEnabled = false;

            // Message type "IM" and a fresh message number come first, then the command name, then
            // any arguments in the order the device expects them.
            mb.StartCommandMsg("IM", cc.NextMsgNumber());
            mb.AddStringParameter(_PRE_GetPresetEnabled);

            uint transStatus = cc.ProcessCommandTransaction(mb.GetBytes(), ref paramArray, 3);
            // Both checks are needed: status 0 means the transaction itself completed, and "0" in
            // element 1 means the device accepted the command. Because && short-circuits, element
            // 1 is only compared once the status is 0.
            if ((transStatus == 0) && (paramArray[1].Equals("0")))
            {
                // Any nonzero number counts as enabled: "1" gives true and "0" gives false. Text
                // that is not a number throws FormatException rather than RapException.
                isEnabled = Convert.ToInt32(paramArray[2]) != 0 ? true : false;
            }
            else
            {
                throw new RapException(this.CreateExceptionString(_PRE_GetPresetEnabled, transStatus, paramArray[1]));
            }

            return isEnabled;
        }

        public Int32 PRE_GetPresetCount(Int32 modeId)
        {
            string[] paramArray = new string[3];

            Int32 presetCount = 0;

            mb.StartCommandMsg("IM", cc.NextMsgNumber());
            mb.AddStringParameter(_PRE_GetPresetCount);
            // The mode is sent as decimal text, so mode 3 goes out as "3".
            mb.AddStringParameter(modeId.ToString());

            uint transStatus = cc.ProcessCommandTransaction(mb.GetBytes(), ref paramArray, 3);
            if ((transStatus == 0) && (paramArray[1].Equals("0")))
            {
                // A count that does not parse as a 32-bit integer surfaces as FormatException or
                // OverflowException from Convert, not as RapException.
                presetCount = Convert.ToInt32(paramArray[2]);
            }
            else
            {
                throw new RapException(this.CreateExceptionString(_PRE_GetPresetCount, transStatus, paramArray[1]));
            }

            return presetCount;
        }

        // get the string name of the index'th preset
        // returns whether the returned string is valid
        public bool PRE_GetPresetName(Int32 modeId, Int32 index, out String presetName)
        {
            // Four elements, because this reply also carries the preset name in element 3.
            string[] paramArray = new string[4];

            bool valid = false;

            mb.StartCommandMsg("IM", cc.NextMsgNumber());
            mb.AddStringParameter(_PRE_GetPresetName);
            mb.AddStringParameter(modeId.ToString());
            mb.AddStringParameter(index.ToString());

            uint transStatus = cc.ProcessCommandTransaction(mb.GetBytes(), ref paramArray, 4);
            if ((transStatus == 0) && (paramArray[1].Equals("0")))
            {
                // The validity flag and the name are read independently, so a name is returned
                // even when the flag is false; callers should check the return value before using
                // it.
                valid = Convert.ToInt32(paramArray[2]) != 0 ? true : false;
                // The out value is assigned only on success; the failure path throws, so a caller
                // never receives an unassigned name.
                presetName = paramArray[3];
            }
            else
            {
                throw new RapException(this.CreateExceptionString(_PRE_GetPresetName, transStatus, paramArray[1]));
            }

            return valid;
        }

        public bool PRE_RestorePreset(Int32 modeId, String presetName, out UInt16 presetCRC)
        {
            string[] paramArray = new string[3];

            mb.StartCommandMsg("IM", cc.NextMsgNumber());
            mb.AddStringParameter(_PRE_RestorePreset);
            mb.AddStringParameter(modeId.ToString());
            // The preset name is sent unchanged as a string parameter, with no trimming or
            // validation here.
            mb.AddStringParameter(presetName);

            bool valid;

            uint transStatus = cc.ProcessCommandTransaction(mb.GetBytes(), ref paramArray, 4);
            if ((transStatus == 0) && (paramArray[1].Equals("0")))
            {
                valid = Convert.ToInt32(paramArray[2]) != 0 ? true : false;
                // The CRC is parsed as UInt16, so "65535" is accepted, while "65536" or a negative
                // value throws OverflowException.
                presetCRC = Convert.ToUInt16(paramArray[3]);
            }
            else
            {
                throw new RapException(this.CreateExceptionString(_PRE_RestorePreset, transStatus, paramArray[1]));
            }

            return valid;

        }

        /// <summary>
        /// Sends the mode and preset name and reads the same reply shape as restore: a validity
        /// flag in element 2 and a CRC in element 3.
        /// </summary>
        public bool PRE_GetPresetCRC(Int32 modeId, String presetName, out UInt16 presetCRC)
        {
            string[] paramArray = new string[3];

            mb.StartCommandMsg("IM", cc.NextMsgNumber());
            mb.AddStringParameter(_PRE_GetPresetCRC);
            mb.AddStringParameter(modeId.ToString());
            mb.AddStringParameter(presetName);

            bool valid;

            uint transStatus = cc.ProcessCommandTransaction(mb.GetBytes(), ref paramArray, 4);
            if ((transStatus == 0) && (paramArray[1].Equals("0")))
            {
                // As in the other flag replies, "2" also yields true; only "0" yields false.
                valid = Convert.ToInt32(paramArray[2]) != 0 ? true : false;
                presetCRC = Convert.ToUInt16(paramArray[3]);
            }
            else
            {
                throw new RapException(this.CreateExceptionString(_PRE_GetPresetCRC, transStatus, paramArray[1]));
            }

            return valid;
        }

        /// <summary>
        /// Sends the mode and the name to save under; the reply carries a validity flag and the CRC
        /// of the saved preset, parsed the same way as in restore.
        /// </summary>
        public bool PRE_SavePreset(Int32 modeId, String presetName, out UInt16 presetCRC)
        {
            string[] paramArray = new string[3];

            mb.StartCommandMsg("IM", cc.NextMsgNumber());
            mb.AddStringParameter(_PRE_SavePreset);
            mb.AddStringParameter(modeId.ToString());
            mb.AddStringParameter(presetName);

            bool valid;

            uint transStatus = cc.ProcessCommandTransaction(mb.GetBytes(), ref paramArray, 4);
            if ((transStatus == 0) && (paramArray[1].Equals("0")))
            {
                // The flag is returned to the caller rather than thrown, so a false result still
                // counts as a completed transaction.
                valid = Convert.ToInt32(paramArray[2]) != 0 ? true : false;
                presetCRC = Convert.ToUInt16(paramArray[3]);
            }
            else
            {
                throw new RapException(this.CreateExceptionString(_PRE_SavePreset, transStatus, paramArray[1]));
            }

            return valid;

        }

        /// <summary>
        /// Sends only the mode; the reply names the current preset in element 3 and flags in
        /// element 2 whether that name is valid.
        /// </summary>
        public bool PRE_GetCurrentPreset(Int32 modeId, out String presetName)
        {
            string[] paramArray = new string[4];

            mb.StartCommandMsg("IM", cc.NextMsgNumber());
            mb.AddStringParameter(_PRE_GetCurrentPreset);
            mb.AddStringParameter(modeId.ToString());

            bool valid;

            uint transStatus = cc.ProcessCommandTransaction(mb.GetBytes(), ref paramArray, 4);
            if ((transStatus == 0) && (paramArray[1].Equals("0")))
            {
                // A false flag still assigns presetName from element 3, so the out value must be
                // judged by the return value.
                valid = Convert.ToInt32(paramArray[2]) != 0 ? true : false;
                presetName = paramArray[3];
            }
            else
            {
                throw new RapException(this.CreateExceptionString(_PRE_GetCurrentPreset, transStatus, paramArray[1]));
            }

            return valid;

        }

        /// <summary>
        /// Sends only the mode; element 2 of the reply is the only value returned.
        /// </summary>
        public bool PRE_DisableCurrentPreset(Int32 modeId)
        {
            string[] paramArray = new string[3];

            mb.StartCommandMsg("IM", cc.NextMsgNumber());
            mb.AddStringParameter(_PRE_DisableCurrentPreset);
            mb.AddStringParameter(modeId.ToString());

            bool valid;

            uint transStatus = cc.ProcessCommandTransaction(mb.GetBytes(), ref paramArray, 3);
            if ((transStatus == 0) && (paramArray[1].Equals("0")))
            {
                // Returns whether the device reports the disable as valid; a device-side refusal
                // with a nonzero return code throws instead.
                valid = Convert.ToInt32(paramArray[2]) != 0 ? true : false;
            }
            else
            {
                throw new RapException(this.CreateExceptionString(_PRE_DisableCurrentPreset, transStatus, paramArray[1]));
            }

            return valid;

        }

        /// <summary>
        /// Sends the mode and the preset name; the result is the flag in element 2, so deleting a
        /// name the device does not know may come back as false rather than as an exception.
        /// </summary>
        public bool PRE_DeletePreset(Int32 modeId, String presetName)
        {
            string[] paramArray = new string[3];

            mb.StartCommandMsg("IM", cc.NextMsgNumber());
            mb.AddStringParameter(_PRE_DeletePreset);
            mb.AddStringParameter(modeId.ToString());
            mb.AddStringParameter(presetName);

            bool valid;

            uint transStatus = cc.ProcessCommandTransaction(mb.GetBytes(), ref paramArray, 3);
            if ((transStatus == 0) && (paramArray[1].Equals("0")))
            {
                valid = Convert.ToInt32(paramArray[2]) != 0 ? true : false;
            }
            else
            {
                throw new RapException(this.CreateExceptionString(_PRE_DeletePreset, transStatus, paramArray[1]));
            }

            return valid;
        }

        /// <summary>
        /// The only command here without a mode argument; the user name is sent alone after the
        /// command name.
        /// </summary>
        public bool PRE_ChangeUser(string userName)
        {
            string[] paramArray = new string[3];

            mb.StartCommandMsg("IM", cc.NextMsgNumber());
            mb.AddStringParameter(_PRE_ChangeUser);
            mb.AddStringParameter(userName);

            bool valid;

            uint transStatus = cc.ProcessCommandTransaction(mb.GetBytes(), ref paramArray, 3);
            if ((transStatus == 0) && (paramArray[1].Equals("0")))
            {
                // Same flag rule as the other commands: nonzero text gives true, "0" gives false.
                valid = Convert.ToInt32(paramArray[2]) != 0 ? true : false;
            }
            else
            {
                // The exception text names PRE_ChangeUser and includes the decoded transaction
                // status and return code.
                throw new RapException(this.CreateExceptionString(_PRE_ChangeUser, transStatus, paramArray[1]));
            }

            return valid;

        }
        #endregion
    }
}
