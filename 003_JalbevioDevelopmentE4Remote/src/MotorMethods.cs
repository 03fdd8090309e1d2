using System;
using System.Text;
using Jalbevio.Development.RAP;

namespace Jalbevio.Development.E4Remote
{
    /// <summary>
    /// Wraps the "MC_" motor commands. Each call builds an "IM" message with the next message
    /// number and the command name, then sends it and waits for the reply. Response index 0 is the
    /// message number, 1 is the pipette's return code, and any data follows from index 2. The
    /// shared MsgBuilder makes an instance unsafe for concurrent calls.
    /// </summary>
    public class MotorMethods
    {
        // Indicates motor state data
        public enum MOTOR_STATUS { UNKNOWN, COMPLETE, BUSY, STOPPED, ERROR };
        // Backlash compensation
        public enum Backlash { NONE, MOTOR, PIPETTE };
        // Stepmode codes
        public enum Stepmode { FULL_STEP, HALF_STEP, QUARTER_STEP, EIGHTH_STEP };
        // Motor direction
        public enum Direction { DIR_POS, DIR_NEG };

        /// <summary>
        /// The connection is expected to be already open, because this class never connects or
        /// disconnects it.
        /// </summary>
        private ClientConnection cc;
        private MsgBuilder mb;

        // This is the constructor - create message builder object.
        // clientConnection object previously created and connected.
        public MotorMethods(ClientConnection cc)
        {

            this.cc = cc;                 // save ClientConnection object reference
            mb = new MsgBuilder();       // create instance of MsgBuilder

        }

        // Given method name, RAP status, and pipette return code string,
        // return a detailed exception message.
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

        //
        // Motor commands
        //
        public MOTOR_STATUS MC_GetStatus()
        {
            int statusCode;    // status code to return 

            string[] respStrings = new string[3];     // strings received
            string transStatStr;                      // transaction status string
            const uint RETURN_STRINGS = 3;            // number of strings returned

            // Start message and create parms
            mb.StartCommandMsg("IM", cc.NextMsgNumber());   // command with seq number
            mb.AddStringParameter("GetStatus");             // name used by pipette

            // Process command
            uint transStat = cc.ProcessCommandTransaction(mb.GetBytes(), ref respStrings, RETURN_STRINGS);

            // If transaction was successful get expected return string and convert
            if (transStat == 0)
            {
                transStatStr = respStrings[1];
                if (transStatStr.Equals("0"))
                {
                    // Convert.ToInt32 throws FormatException on text that is not a number. A null
                    // string converts to 0.
                    statusCode = Convert.ToInt32(respStrings[2]);
                }
                else
                {
                    // Create exception containing RAP status and code.
                    throw new RapException(CreateExceptionString("FP_GetStatus", transStat, transStatStr));
                }
            }
            else    // Command transmission or server failed
            {
                // Create exception containing RAP status.
                throw new RapException(CreateExceptionString("FP_GetStatus", transStat, null));
            }

            // Enum.ToObject does not check the range. A status code the enum does not list becomes
            // an unnamed MOTOR_STATUS value instead of an exception.
            MOTOR_STATUS returnStatus = (MOTOR_STATUS)Enum.ToObject(typeof(MOTOR_STATUS), statusCode);
            return (returnStatus);

        }
        public Int32 MC_GetTimeBaseKHz()
        {
            Int32 timeBase;    // time base in kHz 

            string[] respStrings = new string[3];     // strings received
            string transStatStr;                      // transaction status string
            const uint RETURN_STRINGS = 3;            // number of strings returned

            // Start message and create parms
            mb.StartCommandMsg("IM", cc.NextMsgNumber());   // command with seq number
            mb.AddStringParameter("GetTimeBaseKHz");             // name used by pipette

            // Process command
            uint transStat = cc.ProcessCommandTransaction(mb.GetBytes(), ref respStrings, RETURN_STRINGS);

            // If transaction was successful get expected return string and convert
            if (transStat == 0)
            {
                transStatStr = respStrings[1];
                if (transStatStr.Equals("0"))
                {
                    timeBase = Convert.ToInt32(respStrings[2]);
                }
                else
                {
                    // Create exception containing RAP status and code.
                    throw new RapException(CreateExceptionString("MC_GetTimeBaseKHz", transStat, transStatStr));
                }
            }
            else    // Command transmission or server failed
            {
                // Create exception containing RAP status.
                throw new RapException(CreateExceptionString("MC_GetTimeBaseKHz", transStat, null));
            }

            return (timeBase);

        }
        
        public Int32 MC_GetNumSpeeds()
        {
            Int32 numSpeeds;    // number of speeds 

            string[] respStrings = new string[3];     // strings received
            string transStatStr;                      // transaction status string
            const uint RETURN_STRINGS = 3;            // number of strings returned

            // Start message and create parms
            mb.StartCommandMsg("IM", cc.NextMsgNumber());   // command with seq number
            mb.AddStringParameter("GetNumSpeeds");             // name used by pipette

            // Process command
            uint transStat = cc.ProcessCommandTransaction(mb.GetBytes(), ref respStrings, RETURN_STRINGS);

            // If transaction was successful get expected return string and convert
            if (transStat == 0)
            {
                transStatStr = respStrings[1];
                if (transStatStr.Equals("0"))
                {
                    numSpeeds = Convert.ToInt32(respStrings[2]);
                }
                else
                {
                    // Create exception containing RAP status and code.
                    throw new RapException(CreateExceptionString("MC_GetNumSpeeds", transStat, transStatStr));
                }
            }
            else    // Command transmission or server failed
            {
                // Create exception containing RAP status.
                throw new RapException(CreateExceptionString("MC_GetNumSpeeds", transStat, null));
            }

            return (numSpeeds);

        }
        public Int32 MC_GetStepRateHz(uint speedNumber)
        {
            Int32 stepRate;    // step rate 

            string[] respStrings = new string[3];     // strings received
            string transStatStr;                      // transaction status string
            const uint RETURN_STRINGS = 3;            // number of strings returned

            // Start message and create parms
            mb.StartCommandMsg("IM", cc.NextMsgNumber());   // command with seq number
            mb.AddStringParameter("GetStepRateHz");             // name used by pipette
            mb.AddStringParameter(speedNumber.ToString());  // number

            // Process command
            uint transStat = cc.ProcessCommandTransaction(mb.GetBytes(), ref respStrings, RETURN_STRINGS);

            // If transaction was successful get expected return string and convert
            if (transStat == 0)
            {
                transStatStr = respStrings[1];
                if (transStatStr.Equals("0"))
                {
                    stepRate = Convert.ToInt32(respStrings[2]);
                }
                else
                {
                    // Create exception containing RAP status and code.
                    throw new RapException(CreateExceptionString("MC_GetStepRateHz", transStat, transStatStr));
                }
            }
            else    // Command transmission or server failed
            {
                // Create exception containing RAP status.
                throw new RapException(CreateExceptionString("MC_GetStepRateHz", transStat, null));
            }

            return (stepRate);

        }
        public Int32 MC_GetSpeedNum()
        {
            Int32 speedNum;    // speed number  

            string[] respStrings = new string[3];     // strings received
            string transStatStr;                      // transaction status string
            const uint RETURN_STRINGS = 3;            // number of strings returned

            // Start message and create parms
            mb.StartCommandMsg("IM", cc.NextMsgNumber());   // command with seq number
            mb.AddStringParameter("GetSpeedNum");             // name used by pipette

            // Process command
            uint transStat = cc.ProcessCommandTransaction(mb.GetBytes(), ref respStrings, RETURN_STRINGS);

            // If transaction was successful get expected return string and convert
            if (transStat == 0)
            {
                transStatStr = respStrings[1];
                if (transStatStr.Equals("0"))
                {
                    speedNum = Convert.ToInt32(respStrings[2]);
                }
                else
                {
                    // Create exception containing RAP status and code.
                    throw new RapException(CreateExceptionString("MC_SpeedNum", transStat, transStatStr));
                }
            }
            else    // Command transmission or server failed
            {
                // Create exception containing RAP status.
                throw new RapException(CreateExceptionString("MC_SpeedNum", transStat, null));
            }

            return (speedNum);
        }

        public Int32 MC_GetPositionNBL()
        {
            Int32 nblPosition;    // position to return 

            string[] respStrings = new string[3];     // strings received
            string transStatStr;                      // transaction status string
            const uint RETURN_STRINGS = 3;            // number of strings returned

            // Start message and create parms
            mb.StartCommandMsg("IM", cc.NextMsgNumber());   // command with seq number
            mb.AddStringParameter("GetPositionNBL");             // name used by pipette

            // Process command
            uint transStat = cc.ProcessCommandTransaction(mb.GetBytes(), ref respStrings, RETURN_STRINGS);

            // If transaction was successful get expected return string and convert
            if (transStat == 0)
            {
                transStatStr = respStrings[1];
                if (transStatStr.Equals("0"))
                {
                    nblPosition = Convert.ToInt32(respStrings[2]);
                }
                else
                {
                    // Create exception containing RAP status and code.
                    throw new RapException(CreateExceptionString("MC_GetPosition", transStat, transStatStr));
                }
            }
            else    // Command transmission or server failed
            {
                // Create exception containing RAP status.
                throw new RapException(CreateExceptionString("MC_GetPosition", transStat, null));
            }

            return (nblPosition);
        }
        public Int32 MC_GetPosition()
        {
            Int32 rawPosition;    // position to return 

            string[] respStrings = new string[3];     // strings received
            string transStatStr;                      // transaction status string
            const uint RETURN_STRINGS = 3;            // number of strings returned

            // Start message and create parms
            mb.StartCommandMsg("IM", cc.NextMsgNumber());   // command with seq number
            mb.AddStringParameter("GetPosition");             // name used by pipette

            // Process command
            uint transStat = cc.ProcessCommandTransaction(mb.GetBytes(), ref respStrings, RETURN_STRINGS);

            // If transaction was successful get expected return string and convert
            if (transStat == 0)
            {
                transStatStr = respStrings[1];
                if (transStatStr.Equals("0"))
                {
                    rawPosition = Convert.ToInt32(respStrings[2]);
                }
                else
                {
                    // Create exception containing RAP status and code.
                    throw new RapException(CreateExceptionString("MC_GetPosition", transStat, transStatStr));
                }
            }
            else    // Command transmission or server failed
            {
                // Create exception containing RAP status.
                throw new RapException(CreateExceptionString("MC_GetPosition", transStat, null));
            }

            return (rawPosition);
        }
        public Int32 MC_GetStepMode()
        {
            // Same numbering as the Stepmode enum (0 FULL_STEP to 3 EIGHTH_STEP), but it is
            // returned as a raw Int32 and not checked against that range.
            Int32 stepMode;    // step mode (0: full, 1: half, 2: quarter, 3: eighth) 

            string[] respStrings = new string[3];     // strings received
            string transStatStr;                      // transaction status string
            const uint RETURN_STRINGS = 3;            // number of strings returned

            // Start message and create parms
            mb.StartCommandMsg("IM", cc.NextMsgNumber());   // command with seq number
            mb.AddStringParameter("GetStepMode");             // name used by pipette

            // Process command
            uint transStat = cc.ProcessCommandTransaction(mb.GetBytes(), ref respStrings, RETURN_STRINGS);

            // If transaction was successful get expected return string and convert
            if (transStat == 0)
            {
                transStatStr = respStrings[1];
                if (transStatStr.Equals("0"))
                {
                    stepMode = Convert.ToInt32(respStrings[2]);
                }
                else
                {
                    // Create exception containing RAP status and code.
                    throw new RapException(CreateExceptionString("MC_GetStepMode", transStat, transStatStr));
                }
            }
            else    // Command transmission or server failed
            {
                // Create exception containing RAP status.
                throw new RapException(CreateExceptionString("MC_GetStepMode", transStat, null));
            }

            return (stepMode);
        }
        public Int32 MC_GetDriveCurrent()
        {
            Int32 current;    // drive current 

            string[] respStrings = new string[3];     // strings received
            string transStatStr;                      // transaction status string
            const uint RETURN_STRINGS = 3;            // number of strings returned

            // Start message and create parms
            mb.StartCommandMsg("IM", cc.NextMsgNumber());   // command with seq number
            mb.AddStringParameter("GetDriveCurrent");             // name used by pipette

            // Process command
            uint transStat = cc.ProcessCommandTransaction(mb.GetBytes(), ref respStrings, RETURN_STRINGS);

            // If transaction was successful get expected return string and convert
            if (transStat == 0)
            {
                transStatStr = respStrings[1];
                if (transStatStr.Equals("0"))
                {
                    current = Convert.ToInt32(respStrings[2]);
                }
                else
                {
                    // Create exception containing RAP status and code.
                    throw new RapException(CreateExceptionString("MC_GetDriveCurrent", transStat, transStatStr));
                }
            }
            else    // Command transmission or server failed
            {
                // Create exception containing RAP status.
                throw new RapException(CreateExceptionString("MC_GetDriveCurrent", transStat, null));
            }

            return (current);
        }
        public void MC_SetSpeed(uint speed)
        {

            string[] respStrings = new string[3];     // strings received
            string transStatStr;                      // transaction status string
            // Set commands expect only the message number and the return code back, so two strings
            // are enough.
            const uint RETURN_STRINGS = 2;            // number of strings returned

            // Start message and create parms
            mb.StartCommandMsg("IM", cc.NextMsgNumber());   // command with seq number
            mb.AddStringParameter("SetSpeed");             // name used by pipette
            mb.AddStringParameter(speed.ToString());          // number

            // Process command
            uint transStat = cc.ProcessCommandTransaction(mb.GetBytes(), ref respStrings, RETURN_STRINGS);

            // If transaction was successful get expected return string and convert
            if (transStat == 0)
            {
                transStatStr = respStrings[1];
                if (transStatStr.Equals("0"))
                {
                    // SUCCESS
                }
                else
                {
                    // Create exception containing RAP status and code.
                    throw new RapException(CreateExceptionString("MC_SetSpeed", transStat, transStatStr));
                }
            }
            else    // Command transmission or server failed
            {
                // Create exception containing RAP status.
                throw new RapException(CreateExceptionString("MC_SetSpeed", transStat, null));
            }

        }
        public void MC_SetSpeed0Hz(uint speed)
        {

            string[] respStrings = new string[3];     // strings received
            string transStatStr;                      // transaction status string
            const uint RETURN_STRINGS = 2;            // number of strings returned

            // Start message and create parms
            mb.StartCommandMsg("IM", cc.NextMsgNumber());   // command with seq number
            mb.AddStringParameter("SetSpeed0Hz");             // name used by pipette
            mb.AddStringParameter(speed.ToString());          // number

            // Process command
            uint transStat = cc.ProcessCommandTransaction(mb.GetBytes(), ref respStrings, RETURN_STRINGS);

            // If transaction was successful get expected return string and convert
            if (transStat == 0)
            {
                transStatStr = respStrings[1];
                if (transStatStr.Equals("0"))
                {
                    // SUCCESS
                }
                else
                {
                    // Create exception containing RAP status and code.
                    throw new RapException(CreateExceptionString("MC_SetSpeed0Hz", transStat, transStatStr));
                }
            }
            else    // Command transmission or server failed
            {
                // Create exception containing RAP status.
                throw new RapException(CreateExceptionString("MC_SetSpeed0Hz", transStat, null));
            }

        }
        /// <summary>
        /// The raw number is sent without checking it. Values 0 to 3 match the Stepmode enum.
        /// </summary>
        public void MC_SetStepMode(uint stepMode)
        {

            string[] respStrings = new string[3];     // strings received
            string transStatStr;                      // transaction status string
            const uint RETURN_STRINGS = 2;            // number of strings returned

            // Start message and create parms
            mb.StartCommandMsg("IM", cc.NextMsgNumber());   // command with seq number
            mb.AddStringParameter("SetStepMode");             // name used by pipette
            mb.AddStringParameter(stepMode.ToString());        // number

            // Process command
            uint transStat = cc.ProcessCommandTransaction(mb.GetBytes(), ref respStrings, RETURN_STRINGS);

            // If transaction was successful get expected return string and convert
            if (transStat == 0)
            {
                transStatStr = respStrings[1];
                if (transStatStr.Equals("0"))
                {
                    // SUCCESS
                }
                else
                {
                    // Create exception containing RAP status and code.
                    throw new RapException(CreateExceptionString("MC_SetStepMode", transStat, transStatStr));
                }
            }
            else    // Command transmission or server failed
            {
                // Create exception containing RAP status.
                throw new RapException(CreateExceptionString("MC_SetStepMode", transStat, null));
            }

        }
        /// <summary>
        /// Sent to the pipette as "SetTargetPosition". This only sets the target; the Set* target
        /// commands never call MC_StartMove themselves.
        /// </summary>
        public void MC_SetTargetPositionAbs(Int32 targetPosition)
        {

            string[] respStrings = new string[3];     // strings received
            string transStatStr;                      // transaction status string
            const uint RETURN_STRINGS = 2;            // number of strings returned

            // Start message and create parms
            mb.StartCommandMsg("IM", cc.NextMsgNumber());   // command with seq number
            mb.AddStringParameter("SetTargetPosition");             // name used by pipette
            mb.AddStringParameter(targetPosition.ToString());          // number

            // Process command
            uint transStat = cc.ProcessCommandTransaction(mb.GetBytes(), ref respStrings, RETURN_STRINGS);

            // If transaction was successful get expected return string and convert
            if (transStat == 0)
            {
                transStatStr = respStrings[1];
                if (transStatStr.Equals("0"))
                {
                    // SUCCESS
                }
                else
                {
                    // Create exception containing RAP status and code.
                    throw new RapException(CreateExceptionString("MC_SetTargetPosition", transStat, transStatStr));
                }
            }
            else    // Command transmission or server failed
            {
                // Create exception containing RAP status.
                throw new RapException(CreateExceptionString("MC_SetTargetPosition", transStat, null));
            }

        }
        public void MC_SetTargetRelative(Int32 targetRelative)
        {

            string[] respStrings = new string[3];     // strings received
            string transStatStr;                      // transaction status string
            const uint RETURN_STRINGS = 2;            // number of strings returned

            // Start message and create parms
            mb.StartCommandMsg("IM", cc.NextMsgNumber());   // command with seq number
            mb.AddStringParameter("SetTargetRelative");             // name used by pipette
            mb.AddStringParameter(targetRelative.ToString());          // number

            // Process command
            uint transStat = cc.ProcessCommandTransaction(mb.GetBytes(), ref respStrings, RETURN_STRINGS);

            // If transaction was successful get expected return string and convert
            if (transStat == 0)
            {
                transStatStr = respStrings[1];
                if (transStatStr.Equals("0"))
                {
                    
                }
                else
                {
                    // Create exception containing RAP status and code.
                    throw new RapException(CreateExceptionString("MC_SetTargetRelative", transStat, transStatStr));
                }
            }
            else    // Command transmission or server failed
            {
                // Create exception containing RAP status.
                throw new RapException(CreateExceptionString("MC_SetTargetRelative", transStat, null));
            }

        }
        /// <summary>
        /// Each bool is sent as "1" for true or "0" for false. The switch flags come after the
        /// target, in the order the command expects.
        /// </summary>
        public void MC_SetTargetPositionSwitch(Int32 targetPosition, Boolean useSwitch, Boolean switchState)
        {

            string[] respStrings = new string[3];     // strings received
            string transStatStr;                      // transaction status string
            const uint RETURN_STRINGS = 2;            // number of strings returned

            // Start message and create parms
            mb.StartCommandMsg("IM", cc.NextMsgNumber());   // command with seq number
            mb.AddStringParameter("SetTargetPositionSw");             // name used by pipette
            mb.AddStringParameter(targetPosition.ToString());          // number
            mb.AddStringParameter(Convert.ToInt16( useSwitch).ToString());  // set target switch
            mb.AddStringParameter(Convert.ToInt16(switchState).ToString());  // switch state

            // Process command
            uint transStat = cc.ProcessCommandTransaction(mb.GetBytes(), ref respStrings, RETURN_STRINGS);

            // If transaction was successful get expected return string and convert
            if (transStat == 0)
            {
                transStatStr = respStrings[1];
                if (transStatStr.Equals("0"))
                {
                    // SUCCESS
                }
                else
                {
                    // Create exception containing RAP status and code.
                    throw new RapException(CreateExceptionString("MC_SetTargetPositionSw", transStat, transStatStr));
                }
            }
            else    // Command transmission or server failed
            {
                // Create exception containing RAP status.
                throw new RapException(CreateExceptionString("MC_SetTargetPositionSw", transStat, null));
            }

        }
        public void MC_SetTargetRelativeSwitch(Int32 targetRelative, Boolean useSwitch, Boolean switchState)
        {

            string[] respStrings = new string[3];     // strings received
            string transStatStr;                      // transaction status string
            const uint RETURN_STRINGS = 2;            // number of strings returned

            // Start message and create parms
            mb.StartCommandMsg("IM", cc.NextMsgNumber());   // command with seq number
            mb.AddStringParameter("SetTargetRelativeSw");             // name used by pipette
            mb.AddStringParameter(targetRelative.ToString());          // number
            mb.AddStringParameter(Convert.ToInt16(useSwitch).ToString());              // boolean
            mb.AddStringParameter(Convert.ToInt16(switchState).ToString());            // boolean
            // Process command
            uint transStat = cc.ProcessCommandTransaction(mb.GetBytes(), ref respStrings, RETURN_STRINGS);

            // If transaction was successful get expected return string and convert
            if (transStat == 0)
            {
                transStatStr = respStrings[1];
                if (transStatStr.Equals("0"))
                {
                    // SUCCESS
                }
                else
                {
                    // Create exception containing RAP status and code.
                    throw new RapException(CreateExceptionString("MC_SetTargetRelativeSw", transStat, transStatStr));
                }
            }
            else    // Command transmission or server failed
            {
                // Create exception containing RAP status.
                throw new RapException(CreateExceptionString("MC_SetTargetRelativeSw", transStat, null));
            }

        }
        public void MC_SetPosition(Int32 position)
        {

            string[] respStrings = new string[3];     // strings received
            string transStatStr;                      // transaction status string
            const uint RETURN_STRINGS = 2;            // number of strings returned

            // Start message and create parms
            mb.StartCommandMsg("IM", cc.NextMsgNumber());   // command with seq number
            mb.AddStringParameter("SetPosition");             // name used by pipette
            mb.AddStringParameter(position.ToString());          // number

            // Process command
            uint transStat = cc.ProcessCommandTransaction(mb.GetBytes(), ref respStrings, RETURN_STRINGS);

            // If transaction was successful get expected return string and convert
            if (transStat == 0)
            {
                transStatStr = respStrings[1];
                if (transStatStr.Equals("0"))
                {
                }
                else
                {
                    // Create exception containing RAP status and code.
                    throw new RapException(CreateExceptionString("MC_SetPosition", transStat, transStatStr));
                }
            }
            else    // Command transmission or server failed
            {
                // Create exception containing RAP status.
                throw new RapException(CreateExceptionString("MC_SetPosition", transStat, null));
            }
        }
        
        public void MC_SetDriveCurrent(uint driveCurrent)
        {

            string[] respStrings = new string[3];     // strings received
            string transStatStr;                      // transaction status string
            const uint RETURN_STRINGS = 2;            // number of strings returned

            // Start message and create parms
            mb.StartCommandMsg("IM", cc.NextMsgNumber());   // command with seq number
            mb.AddStringParameter("SetDriveCurrent");             // name used by pipette
            mb.AddStringParameter(driveCurrent.ToString());  // number

            // Process command
            uint transStat = cc.ProcessCommandTransaction(mb.GetBytes(), ref respStrings, RETURN_STRINGS);

            // If transaction was successful get expected return string 
            if (transStat == 0)
            {
                transStatStr = respStrings[1];
                if (transStatStr.Equals("0"))
                {
                    // SUCCESS
                }
                else
                {
                    // Create exception containing RAP status and code.
                    throw new RapException(CreateExceptionString("MC_SetDriveCurrent", transStat, transStatStr));
                }
            }
            else    // Command transmission or server failed
            {
                // Create exception containing RAP status.
                throw new RapException(CreateExceptionString("MC_SetDriveCurrent", transStat, null));
            }

        }
        public void MC_StartMove()
        {

            string[] respStrings = new string[3];     // strings received
            string transStatStr;                      // transaction status string
            const uint RETURN_STRINGS = 2;            // number of strings returned

            // Start message and create parms
            mb.StartCommandMsg("IM", cc.NextMsgNumber());   // command with seq number
            mb.AddStringParameter("StartMove");             // name used by pipette

            // Process command
            uint transStat = cc.ProcessCommandTransaction(mb.GetBytes(), ref respStrings, RETURN_STRINGS);

            // If transaction was successful get expected return string 
            if (transStat == 0)
            {
                transStatStr = respStrings[1];
                if (transStatStr.Equals("0"))
                {
                    // SUCCESS
                }
                else
                {
                    // Create exception containing RAP status and code.
                    throw new RapException(CreateExceptionString("MC_StartMove", transStat, transStatStr));
                }
            }
            else    // Command transmission or server failed
            {
                // Create exception containing RAP status.
                throw new RapException(CreateExceptionString("MC_StartMove", transStat, null));
            }

        }
                                    
        public void MC_StopMove()
        {

            string[] respStrings = new string[3];     // strings received
            string transStatStr;                      // transaction status string
            const uint RETURN_STRINGS = 2;            // number of strings returned

            // Start message and create parms
            mb.StartCommandMsg("IM", cc.NextMsgNumber());   // command with seq number
            mb.AddStringParameter("StopMove");             // name used by pipette

            // Process command
            uint transStat = cc.ProcessCommandTransaction(mb.GetBytes(), ref respStrings, RETURN_STRINGS);

            // If transaction was successful get expected return string 
            if (transStat == 0)
            {
                transStatStr = respStrings[1];
                if (transStatStr.Equals("0"))
                {
                    // SUCCESS
                }
                else
                {
                    // Create exception containing RAP status and code.
                    throw new RapException(CreateExceptionString("MC_StopMove", transStat, transStatStr));
                }
            }
            else    // Command transmission or server failed
            {
                // Create exception containing RAP status.
                throw new RapException(CreateExceptionString("MC_StopMove", transStat, null));
            }

        }
        public void MC_SetHome()
        {

            string[] respStrings = new string[3];     // strings received
            string transStatStr;                      // transaction status string
            const uint RETURN_STRINGS = 2;            // number of strings returned

            // Start message and create parms
            mb.StartCommandMsg("IM", cc.NextMsgNumber());   // command with seq number
            mb.AddStringParameter("SetHome");             // name used by pipette

            // Process command
            uint transStat = cc.ProcessCommandTransaction(mb.GetBytes(), ref respStrings, RETURN_STRINGS);

            // If transaction was successful get expected return string 
            if (transStat == 0)
            {
                transStatStr = respStrings[1];
                if (transStatStr.Equals("0"))
                {
                    // SUCCESS
                }
                else
                {
                    // Create exception containing RAP status and code.
                    throw new RapException(CreateExceptionString("MC_SetHome", transStat, transStatStr));
                }
            }
            else    // Command transmission or server failed
            {
                // Create exception containing RAP status.
                throw new RapException(CreateExceptionString("MC_SetHome", transStat, null));
            }

        }
        /// <summary>
        /// Direction and mode are sent as raw numbers. The Direction enum gives 0 for DIR_POS and 1
        /// for DIR_NEG.
        /// </summary>
        public void MC_JogMotor(uint direction, uint mode)
        {

            string[] respStrings = new string[3];     // strings received
            string transStatStr;                      // transaction status string
            const uint RETURN_STRINGS = 2;            // number of strings returned

            // Start message and create parms
            mb.StartCommandMsg("IM", cc.NextMsgNumber());   // command with seq number
            mb.AddStringParameter("JogMotor");             // name used by pipette
            mb.AddStringParameter(direction.ToString());  // number
            mb.AddStringParameter(mode.ToString());       // number

            // Process command
            uint transStat = cc.ProcessCommandTransaction(mb.GetBytes(), ref respStrings, RETURN_STRINGS);

            // If transaction was successful get expected return string 
            if (transStat == 0)
            {
                transStatStr = respStrings[1];
                if (transStatStr.Equals("0"))
                {
                    // SUCCESS
                }
                else
                {
                    // Create exception containing RAP status and code.
                    throw new RapException(CreateExceptionString("MC_JogMotor", transStat, transStatStr));
                }
            }
            else    // Command transmission or server failed
            {
                // Create exception containing RAP status.
                throw new RapException(CreateExceptionString("MC_JogMotor", transStat, null));
            }

        }
        public void MC_Sleep()
        {

            string[] respStrings = new string[3];     // strings received
            string transStatStr;                      // transaction status string
            const uint RETURN_STRINGS = 2;            // number of strings returned

            // Start message and create parms
            mb.StartCommandMsg("IM", cc.NextMsgNumber());   // command with seq number
            mb.AddStringParameter("Sleep");             // name used by pipette

            // Process command
            uint transStat = cc.ProcessCommandTransaction(mb.GetBytes(), ref respStrings, RETURN_STRINGS);

            // If transaction was successful get expected return string 
            if (transStat == 0)
            {
                transStatStr = respStrings[1];
                if (transStatStr.Equals("0"))
                {
                    // SUCCESS
                }
                else
                {
                    // Create exception containing RAP status and code.
                    throw new RapException(CreateExceptionString("MC_Sleep", transStat, transStatStr));
                }
            }
            else    // Command transmission or server failed
            {
                // Create exception containing RAP status.
                throw new RapException(CreateExceptionString("MC_Sleep", transStat, null));
            }

        }
        public void MC_Wake()
        {

            string[] respStrings = new string[3];     // strings received
            string transStatStr;                      // transaction status string
            const uint RETURN_STRINGS = 2;            // number of strings returned

            // Start message and create parms
            mb.StartCommandMsg("IM", cc.NextMsgNumber());   // command with seq number
            mb.AddStringParameter("Wake");             // name used by pipette

            // Process command
            uint transStat = cc.ProcessCommandTransaction(mb.GetBytes(), ref respStrings, RETURN_STRINGS);

            // If transaction was successful get expected return string 
            if (transStat == 0)
            {
                transStatStr = respStrings[1];
                if (transStatStr.Equals("0"))
                {
                    // SUCCESS
                }
                else
                {
                    // Create exception containing RAP status and code.
                    throw new RapException(CreateExceptionString("MC_Wake", transStat, transStatStr));
                }
            }
            else    // Command transmission or server failed
            {
                // Create exception containing RAP status.
                throw new RapException(CreateExceptionString("MC_Wake", transStat, null));
            }

        }
        public void MC_Reset()
        {

            string[] respStrings = new string[3];     // strings received
            string transStatStr;                      // transaction status string
            const uint RETURN_STRINGS = 2;            // number of strings returned

            // Start message and create parms
            mb.StartCommandMsg("IM", cc.NextMsgNumber());   // command with seq number
            mb.AddStringParameter("Reset");             // name used by pipette

            // Process command
            uint transStat = cc.ProcessCommandTransaction(mb.GetBytes(), ref respStrings, RETURN_STRINGS);

            // If transaction was successful get expected return string 
            if (transStat == 0)
            {
                transStatStr = respStrings[1];
                if (transStatStr.Equals("0"))
                {
                    // SUCCESS
                }
                else
                {
                    // Create exception containing RAP status and code.
                    throw new RapException(CreateExceptionString("MC_Reset", transStat, transStatStr));
                }
            }
            else    // Command transmission or server failed
            {
                // Create exception containing RAP status.
                throw new RapException(CreateExceptionString("MC_Reset", transStat, null));
            }

        }

        /// <summary>
        /// Sent as "GetLastMoveMS". Convert.ToUInt32 throws OverflowException on a negative reply.
        /// </summary>
        public uint MC_GetTimeIntervallSinceLastMoveMS()
        {
            UInt32 timeInterval;    // time interval since the last movement of the motor in ms

            string[] respStrings = new string[3];     // strings received
            string transStatStr;                      // transaction status string
            const uint RETURN_STRINGS = 3;            // number of strings returned

            // Start message and create parms
            mb.StartCommandMsg("IM", cc.NextMsgNumber());   // command with seq number
            mb.AddStringParameter("GetLastMoveMS");             // name used by pipette

            // Process command
            uint transStat = cc.ProcessCommandTransaction(mb.GetBytes(), ref respStrings, RETURN_STRINGS);

            // If transaction was successful get expected return string and convert
            if (transStat == 0)
            {
                transStatStr = respStrings[1];
                if (transStatStr.Equals("0"))
                {
                    timeInterval = Convert.ToUInt32(respStrings[2]);
                }
                else
                {
                    // Create exception containing RAP status and code.
                    throw new RapException(CreateExceptionString("GetLastMoveMS", transStat, transStatStr));
                }
            }
            else    // Command transmission or server failed
            {
                // Create exception containing RAP status.
                throw new RapException(CreateExceptionString("GetLastMoveMS", transStat, null));
            }
            return (timeInterval);
        }

        public void MC_ResetBacklash(uint maxBL)
        {

            // This array holds only the two strings asked for, unlike the three-element arrays in
            // the other methods.
            string[] respStrings = new string[2];
            string transStatStr;
            const uint RETURN_STRINGS = 2;

            // Start message and create parms
            mb.StartCommandMsg("IM", cc.NextMsgNumber());   // command with seq number
            mb.AddStringParameter("ResetBacklash");         // name used by pipette
            mb.AddStringParameter(maxBL.ToString());        // number of overcorrections

            // Process command
            uint transStat = cc.ProcessCommandTransaction(mb.GetBytes(), ref respStrings, RETURN_STRINGS);

            // If transaction was successful get expected return string 
            if (transStat == 0)
            {
                transStatStr = respStrings[1];
                if (transStatStr.Equals("0"))
                {
                    // SUCCESS
                }
                else
                {
                    // Create exception containing RAP status and code.
                    throw new RapException(CreateExceptionString("MC_ResetBacklash", transStat, transStatStr));
                }
            }
            else    // Command transmission or server failed
            {
                // Create exception containing RAP status.
                throw new RapException(CreateExceptionString("MC_ResetBacklash", transStat, null));
            }

        }
        public Backlash MC_GetBLCompOn()
        {
            Backlash blCompState;

            string[] respStrings = new string[3];     // strings received
            string transStatStr;                      // transaction status string
            const uint RETURN_STRINGS = 3;            // number of strings returned

            // Start message and create parms
            mb.StartCommandMsg("IM", cc.NextMsgNumber());   // command with seq number
            mb.AddStringParameter("GetBLCompOn");             // name used by pipette

            // Process command
            uint transStat = cc.ProcessCommandTransaction(mb.GetBytes(), ref respStrings, RETURN_STRINGS);

            // If transaction was successful get expected return string and convert

            if (transStat == 0)
            {
                transStatStr = respStrings[1];
                if (transStatStr.Equals("0"))
                {
                    // A plain cast, so a value outside 0 to 2 gives an unnamed Backlash value and
                    // does not throw.
                    int index = Convert.ToInt32(respStrings[2]);
                    blCompState =(Backlash) index;
                }
                else
                {
                    // Create exception containing RAP status and code.
                    throw new RapException(CreateExceptionString("MC_GetBLCompOn", transStat, transStatStr));
                }
            }
            else    // Command transmission or server failed
            {
                // Create exception containing RAP status.
                throw new RapException(CreateExceptionString("MC_GetBLCompOn", transStat, null));
            }

            return (blCompState);
        }
        public void MC_SetBLCompOn(Backlash blComp)
        {
            string[] respStrings = new string[2];
            string transStatStr;
            int value=0;
            const uint RETURN_STRINGS = 2;

            
            // convert enum val to int
            value = System.Convert.ToInt16(blComp);
            

            // Start message and create parms
            mb.StartCommandMsg("IM", cc.NextMsgNumber());   // command with seq number
            mb.AddStringParameter("SetBLCompOn");           // name used by pipette
            mb.AddStringParameter(value.ToString());        // compensation

            // Process command
            uint transStat = cc.ProcessCommandTransaction(mb.GetBytes(), ref respStrings, RETURN_STRINGS);

            // If transaction was successful get expected return string 
            if (transStat == 0)
            {
                transStatStr = respStrings[1];
                if (transStatStr.Equals("0"))
                {
                    // SUCCESS
                }
                else
                {
                    // Create exception containing RAP status and code.
                    throw new RapException(CreateExceptionString("MC_SetBLCompOn", transStat, transStatStr));
                }
            }
            else    // Command transmission or server failed
            {
                // Create exception containing RAP status.
                throw new RapException(CreateExceptionString("MC_SetBLCompOn", transStat, null));
            }
        }
        /// <summary>
        /// Returns the number of ramp steps. The three ref outputs come back in milliseconds, each
        /// raw reply value divided by 1000.
        /// </summary>
        public Int32 MC_ProgramRamps(uint maxStepRate, uint maxAccel, uint maxDecel, uint jerkLimit, byte current,
                                     ref double minDelayMs, ref double maxDelayMs, ref double totalRampTimeMs)
        {
            string[] respStrings = new string[3];
            string transStatStr;
            // This asks for six strings (message number, return code, ramp count and three times),
            // but respStrings has only three elements. The call relies on
            // ProcessCommandTransaction to resize the array through the ref parameter.
            const uint RETURN_STRINGS = 6;
            int rampCount = 0;
            
            // Create msg params
            mb.StartCommandMsg("IM", cc.NextMsgNumber());   // command with seq number
            mb.AddStringParameter("ProgramRamps");           // name used by pipette
            mb.AddStringParameter(maxStepRate.ToString());   // parm 1
            mb.AddStringParameter(maxAccel.ToString());      // parm 2
            mb.AddStringParameter(maxDecel.ToString());      // parm 3
            mb.AddStringParameter(jerkLimit.ToString());     // parm 4
            mb.AddStringParameter(current.ToString());       // parm 5

            // Process command
            uint transStat = cc.ProcessCommandTransaction(mb.GetBytes(), ref respStrings, RETURN_STRINGS);

            // If transaction was successful get expected return strings
            if (transStat == 0)
            {
                transStatStr = respStrings[1];
                if (transStatStr.Equals("0"))
                {
                    rampCount = Convert.ToInt32(respStrings[2]);
                    // The delay replies must fit in a UInt16, or Convert throws OverflowException.
                    // A reply of 2500 gives 2.5.
                    minDelayMs = Convert.ToUInt16(respStrings[3]) / 1000.0;
                    maxDelayMs = Convert.ToUInt16(respStrings[4]) / 1000.0;
                    // The total ramp time is read as a UInt32, so it can be larger than the
                    // delays. A reply of 150000 gives 150.0.
                    totalRampTimeMs = Convert.ToUInt32(respStrings[5]) / 1000.0;

                    // per pipette F/W, rampcount is the sum of pairs of [steprate, dead time]
                    return (rampCount / 2);
                }
                else
                {
                    // Create exception containing RAP status and code.
                    throw new RapException(CreateExceptionString("MC_ProgramRamps", transStat, transStatStr));
                }
            }
            else    // Command transmission or server failed
            {
                // Create exception containing RAP status.
                throw new RapException(CreateExceptionString("MC_ProgramRamps", transStat, null));
            }
        }
        /// <summary>
        /// Starts DC control mode and returns the minimum speed the pipette reports.
        /// </summary>
        public uint MC_DCStart()
        {
            UInt32 minSpeed;    // DC minimum speed 

            string[] respStrings = new string[3];     // strings received
            string transStatStr;                      // transaction status string
            const uint RETURN_STRINGS = 3;            // number of strings returned

            // Start message and create parms
            mb.StartCommandMsg("IM", cc.NextMsgNumber());   // command with seq number
            mb.AddStringParameter("DCStart");             // name used by pipette

            // Process command
            uint transStat = cc.ProcessCommandTransaction(mb.GetBytes(), ref respStrings, RETURN_STRINGS);

            // If transaction was successful get expected return string and convert
            if (transStat == 0)
            {
                transStatStr = respStrings[1];
                if (transStatStr.Equals("0"))
                {
                    minSpeed = Convert.ToUInt32(respStrings[2]);
                }
                else
                {
                    // Create exception containing RAP status and code.
                    throw new RapException(CreateExceptionString("MC_DCStart", transStat, transStatStr));
                }
            }
            else    // Command transmission or server failed
            {
                // Create exception containing RAP status.
                throw new RapException(CreateExceptionString("MC_DCStart", transStat, null));
            }

            return (minSpeed);
        }
        public uint MC_DCGetNSpds()
        {
            UInt32 numspds;    // number of DC speeds 

            string[] respStrings = new string[3];     // strings received
            string transStatStr;                      // transaction status string
            const uint RETURN_STRINGS = 3;            // number of strings returned

            // Start message and create parms
            mb.StartCommandMsg("IM", cc.NextMsgNumber());   // command with seq number
            mb.AddStringParameter("DCGetNSpds");             // name used by pipette

            // Process command
            uint transStat = cc.ProcessCommandTransaction(mb.GetBytes(), ref respStrings, RETURN_STRINGS);

            // If transaction was successful get expected return string and convert
            if (transStat == 0)
            {
                transStatStr = respStrings[1];
                if (transStatStr.Equals("0"))
                {
                    numspds = Convert.ToUInt32(respStrings[2]);
                }
                else
                {
                    // Create exception containing RAP status and code.
                    throw new RapException(CreateExceptionString("MC_DCGetNSpds", transStat, transStatStr));
                }
            }
            else    // Command transmission or server failed
            {
                // Create exception containing RAP status.
                throw new RapException(CreateExceptionString("MC_DCGetNSpds", transStat, null));
            }

            return (numspds);
        }
        public uint MC_DCGetState()
        {
            UInt32 dcState;    // DC control state
            string[] respStrings = new string[3];     // strings received
            string transStatStr;                      // transaction status string
            const uint RETURN_STRINGS = 3;            // number of strings returned

            // Start message and create parms
            mb.StartCommandMsg("IM", cc.NextMsgNumber());   // command with seq number
            mb.AddStringParameter("DCGetState");             // name used by pipette

            // Process command
            uint transStat = cc.ProcessCommandTransaction(mb.GetBytes(), ref respStrings, RETURN_STRINGS);

            // If transaction was successful get expected return string and convert
            if (transStat == 0)
            {
                transStatStr = respStrings[1];
                if (transStatStr.Equals("0"))
                {
                    dcState = Convert.ToUInt32(respStrings[2]);
                }
                else
                {
                    // Create exception containing RAP status and code.
                    throw new RapException(CreateExceptionString("MC_DCGetState", transStat, transStatStr));
                }
            }
            else    // Command transmission or server failed
            {
                // Create exception containing RAP status.
                throw new RapException(CreateExceptionString("MC_DCGetState", transStat, null));
            }

            return (dcState);
        }
        public uint MC_DCGetDir()
        {
            UInt32 direction;    // direction

            string[] respStrings = new string[3];     // strings received
            string transStatStr;                      // transaction status string
            const uint RETURN_STRINGS = 3;            // number of strings returned

            // Start message and create parms
            mb.StartCommandMsg("IM", cc.NextMsgNumber());   // command with seq number
            mb.AddStringParameter("DCGetDir");             // name used by pipette

            // Process command
            uint transStat = cc.ProcessCommandTransaction(mb.GetBytes(), ref respStrings, RETURN_STRINGS);

            // If transaction was successful get expected return string and convert
            if (transStat == 0)
            {
                transStatStr = respStrings[1];
                if (transStatStr.Equals("0"))
                {
                    direction = Convert.ToUInt32(respStrings[2]);
                }
                else
                {
                    // Create exception containing RAP status and code.
                    throw new RapException(CreateExceptionString("MC_DCGetDir", transStat, transStatStr));
                }
            }
            else    // Command transmission or server failed
            {
                // Create exception containing RAP status.
                throw new RapException(CreateExceptionString("MC_DCGetDir", transStat, null));
            }

            return (direction);
        }
        public Int32 MC_DCGetTarg()
        {
            Int32 target;    // target position

            string[] respStrings = new string[3];     // strings received
            string transStatStr;                      // transaction status string
            const uint RETURN_STRINGS = 3;            // number of strings returned

            // Start message and create parms
            mb.StartCommandMsg("IM", cc.NextMsgNumber());   // command with seq number
            mb.AddStringParameter("DCGetTarg");             // name used by pipette

            // Process command
            uint transStat = cc.ProcessCommandTransaction(mb.GetBytes(), ref respStrings, RETURN_STRINGS);

            // If transaction was successful get expected return string and convert
            if (transStat == 0)
            {
                transStatStr = respStrings[1];
                if (transStatStr.Equals("0"))
                {
                    target = Convert.ToInt32(respStrings[2]);
                }
                else
                {
                    // Create exception containing RAP status and code.
                    throw new RapException(CreateExceptionString("MC_DCGetTarg", transStat, transStatStr));
                }
            }
            else    // Command transmission or server failed
            {
                // Create exception containing RAP status.
                throw new RapException(CreateExceptionString("MC_DCGetTarg", transStat, null));
            }

            return (target);
        }
        public uint MC_DCGetSpeed()
        {
            UInt32 squawkSpeed;    // current speed in DC mode

            string[] respStrings = new string[3];     // strings received
            string transStatStr;                      // transaction status string
            const uint RETURN_STRINGS = 3;            // number of strings returned

            // Start message and create parms
            mb.StartCommandMsg("IM", cc.NextMsgNumber());   // command with seq number
            mb.AddStringParameter("DCGetSpd");             // name used by pipette

            // Process command
            uint transStat = cc.ProcessCommandTransaction(mb.GetBytes(), ref respStrings, RETURN_STRINGS);

            // If transaction was successful get expected return string and convert
            if (transStat == 0)
            {
                transStatStr = respStrings[1];
                if (transStatStr.Equals("0"))
                {
                    squawkSpeed = Convert.ToUInt32(respStrings[2]);
                }
                else
                {
                    // Create exception containing RAP status and code.
                    throw new RapException(CreateExceptionString("MC_DCGetSpeed", transStat, transStatStr));
                }
            }
            else    // Command transmission or server failed
            {
                // Create exception containing RAP status.
                throw new RapException(CreateExceptionString("MC_DCGetSpeed", transStat, null));
            }

            return (squawkSpeed);
        }
        /// <summary>
        /// Sent as "DCUpSpd". The reply is stored as the next lower speed available.
        /// </summary>
        public uint MC_DCUpdateMaxSpeed(uint speed)
        {
            uint minspeed;        // next available lower speed

            string[] respStrings = new string[3];     // strings received
            string transStatStr;                      // transaction status string
            const uint RETURN_STRINGS = 3;            // number of strings returned

            // Start message and create parms
            mb.StartCommandMsg("IM", cc.NextMsgNumber());   // command with seq number
            mb.AddStringParameter("DCUpSpd");             // name used by pipette
            mb.AddStringParameter(speed.ToString());   // speed

            // Process command
            uint transStat = cc.ProcessCommandTransaction(mb.GetBytes(), ref respStrings, RETURN_STRINGS);

            // If transaction was successful get expected return string and convert
            if (transStat == 0)
            {
                transStatStr = respStrings[1];
                if (transStatStr.Equals("0"))
                {
                    
                    minspeed = Convert.ToUInt32(respStrings[2]);
                }
                else
                {
                    // Create exception containing RAP status and code.
                    throw new RapException(CreateExceptionString("MC_DCUpdateMaxSpeed", transStat, transStatStr));
                }
            }
            else    // Command transmission or server failed
            {
                // Create exception containing RAP status.
                throw new RapException(CreateExceptionString("MC_DCUpdateMaxSpeed", transStat, null));
            }

            return(minspeed);
        }
        /// <summary>
        /// Sent as "DCUpTarg". Returns the target direction the pipette reports for the new
        /// position.
        /// </summary>
        public uint MC_DCUpdateTargetPosition(Int32 position)
        {
            uint targetdir;      // target direction

            string[] respStrings = new string[3];     // strings received
            string transStatStr;                      // transaction status string
            const uint RETURN_STRINGS = 3;            // number of strings returned

            // Start message and create parms
            mb.StartCommandMsg("IM", cc.NextMsgNumber());   // command with seq number
            mb.AddStringParameter("DCUpTarg");             // name used by pipette
            mb.AddStringParameter(position.ToString());   // position

            // Process command
            uint transStat = cc.ProcessCommandTransaction(mb.GetBytes(), ref respStrings, RETURN_STRINGS);

            // If transaction was successful get expected return string and convert
            if (transStat == 0)
            {
                transStatStr = respStrings[1];
                if (transStatStr.Equals("0"))
                {
                    targetdir = Convert.ToUInt32(respStrings[2]);
                }
                else
                {
                    // Create exception containing RAP status and code.
                    throw new RapException(CreateExceptionString("MC_DCUpdateTargetPosition", transStat, transStatStr));
                }
            }
            else    // Command transmission or server failed
            {
                // Create exception containing RAP status.
                throw new RapException(CreateExceptionString("MC_DCUpdateTargetPosition", transStat, null));
            }

            return (targetdir);
        }
        public void MC_DCEndControlMode()
        {
            string[] respStrings = new string[3];

            string transStatStr;
            // DCEnd expects a third string back. It is converted only to check that it is a
            // number; a reply that is not a number throws FormatException.
            const uint RETURN_STRINGS = 3;

            // Start message and create parms
            mb.StartCommandMsg("IM", cc.NextMsgNumber());   // command with seq number
            mb.AddStringParameter("DCEnd");           // name used by pipette

            // Process command
            uint transStat = cc.ProcessCommandTransaction(mb.GetBytes(), ref respStrings, RETURN_STRINGS);

            // If transaction was successful get expected return string 
            if (transStat == 0)
            {
                transStatStr = respStrings[1];
                if (transStatStr.Equals("0"))
                {
                    uint success = Convert.ToUInt32(respStrings[2]);
                    // SUCCESS
                }
                else
                {
                    // Create exception containing RAP status and code.
                    throw new RapException(CreateExceptionString("MC_DCEndControlMode", transStat, transStatStr));
                }
            }
            else    // Command transmission or server failed
            {
                // Create exception containing RAP status.
                throw new RapException(CreateExceptionString("MC_DCEndControlMode", transStat, null));
            }
        }

    }
}
