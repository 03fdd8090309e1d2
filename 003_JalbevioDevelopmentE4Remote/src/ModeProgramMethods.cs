using System;
using System.Text;
using Jalbevio.Development.RAP;

namespace Jalbevio.Development.E4Remote
{
    /// <summary>
    /// Wraps the "PM_" pipette commands for program modes. One MsgBuilder and one response array
    /// are shared by every call, so an instance must not be used by more than one thread at a time.
    /// </summary>
    public class ModeProgramMethods
    {
        /// <summary>
        /// The size must be at least the largest count of strings any call here asks for.
        /// GetParmPrefix reads three, so 20 leaves room to spare.
        /// </summary>
        private const uint MAX_RESP_STRINGS = 20;         // sets size of respStrings array
        private const uint DEFAULT_RETURNS = 2;              // Number of parameters normally returned from command transaction (msgnumber value, return code)
        private ClientConnection cc;
        private MsgBuilder mb;
        private string[] respStrings;

        public ModeProgramMethods(ClientConnection cc)
        {
            this.cc = cc;                 // save ClientConnection object reference
            mb = new MsgBuilder();       // create instance of MsgBuilder
            // Create large enough array to hold request parameters and return strings 
            respStrings = new string[MAX_RESP_STRINGS];
        }

        /// <summary>
        /// Builds the exception text from the transaction status and, when one was received, the
        /// pipette's return code. Pass null when the transaction itself failed, because then there
        /// is no return code to decode.
        /// </summary>
        private string CreateExceptionString(string methodName, uint transStatus, string returnCodeString)
        {
            StringBuilder exceptString = new StringBuilder(methodName);
            exceptString.Append(" failed - ");
            exceptString.Append(transStatus.ToString());
            exceptString.Append(" (");
            exceptString.Append(cc.DecodeTransactionStatus(transStatus));
            exceptString.Append(")");
            if (returnCodeString != null)
            {
                exceptString.Append(" Return code: ");
                exceptString.Append(cc.ReturnCodeToString(cc.DecodeReturnCode(returnCodeString)));
            }
            return (exceptString.ToString());
        }

        /// <summary>
        /// Shared path for the mode commands that take only a mode and return no data. It succeeds
        /// only when the transaction status is 0 and the pipette's return string is "0".
        /// </summary>
        private void ProcessModeCommand(string commandId, ProgramMode mode)
        {
            string transStatStr;   // transaction status code
            // The mode is sent as its integer value in decimal text, so the enum values must match
            // the numbering the pipette uses.
            int modeCode = (int)mode;

            // Start building message and assign string parameters
            mb.StartCommandMsg("IM", cc.NextMsgNumber());
            mb.AddStringParameter(commandId);
            mb.AddStringParameter(modeCode.ToString());

            // Send command and receive response or transaction status
            uint transStat = cc.ProcessCommandTransaction(mb.GetBytes(), ref respStrings, DEFAULT_RETURNS);

            // Index 1 holds the pipette's return code and index 0 the message number. This read
            // happens before the status check, so respStrings[1] may still be left over from the
            // previous call when the transaction failed.
            transStatStr = respStrings[1];
            // If command succeeded...
            if ((transStat == 0) && (transStatStr.Equals("0")))
            {              
                return;
            }
            // Create exception containing RAP status and code.             
            throw new RapException(CreateExceptionString(commandId, transStat, transStatStr));
        }

        public void SetDefaultParms(ProgramMode mode)
        {
            const string commandID = "PM_SetDefaultParms";
            this.ProcessModeCommand(commandID, mode);
        }

        public void UpdateParms(ProgramMode mode)
        {
            const string commandID = "PM_UpdateParms";
            this.ProcessModeCommand(commandID, mode);
        }

        public void RangeCheckParms(ProgramMode mode)
        {
            const string commandID = "PM_RangeCheckParms";
            this.ProcessModeCommand(commandID, mode);
        }
        public void ProgramEngine(ProgramMode mode)
        {
            const string commandID = "PM_ProgramEngine";
            this.ProcessModeCommand(commandID, mode);
        }


        /// <summary>
        /// Sends the mode and the group as integer text. On success the third response string is
        /// the prefix.
        /// </summary>
        public string GetParmPrefix(ProgramMode mode, ParmGroup groupId)
        {
            string transStatStr;   // transaction status string
            const string commandID = "PM_GetParmPrefix";
            int modeCode = (int)mode;
            int groupCode = (int)groupId;

            // Start building message and assign string parameters
            mb.StartCommandMsg("IM", cc.NextMsgNumber());
            mb.AddStringParameter(commandID);
            mb.AddStringParameter(modeCode.ToString());
            mb.AddStringParameter(groupCode.ToString());

            // Send command and receive response or transaction status
            const uint RETURN_STRINGS = 3;
            uint transStat = cc.ProcessCommandTransaction(mb.GetBytes(), ref respStrings, RETURN_STRINGS);

            transStatStr = respStrings[1];
            // If command succeeded...
            if ((transStat == 0) && (transStatStr.Equals("0")))
            {
                // A missing third string is returned as an empty string, so callers never get null
                // back on success.
                if (respStrings[2] == null)
                {
                    return ("");
                }
                return (respStrings[2]);
            }
            // Create exception containing RAP status and code.
            throw new RapException(CreateExceptionString(commandID, transStat, transStatStr)); 
        }



    } // end class
} // end namespace
