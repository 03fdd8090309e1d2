using System;
using System.Text;

using Jalbevio.Development.RAP;

namespace Jalbevio.Development.E4Remote
{
    /// <summary>
    /// ServiceMethods provides access to all of the functions that directly affect pipettes in
    /// the general version of the API. It uses composition to rely on a ClientConnection instance.
    /// </summary>
    public class ServiceMethods
    {
        #region Construction

        /// <summary>
        /// Construct a new instance of the ServiceMethods class.
        /// </summary>
        /// <param name="cc">ClientConnection instance to use</param>
        public ServiceMethods(ClientConnection cc)
        {
            this.cc = cc;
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
            StringBuilder exceptionString = new StringBuilder(methodName);
            exceptionString.Append(" failed - ");
            exceptionString.Append(transStatus.ToString());
            exceptionString.Append(" (");
            exceptionString.Append(cc.DecodeTransactionStatus(transStatus));
            exceptionString.Append(")");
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

        #region Functions

        /// <summary>
        /// Get the pipette model code
        /// </summary>
        /// <returns>The model code</returns>
        public int FP_GetModelCode()
        {
            // Each command is an "IM" message numbered by the connection, with the command name as
            // the first string parameter.
            string[] paramArray = new string[3];

            int modelCode = 0;

			mb.StartCommandMsg("IM", cc.NextMsgNumber());
            mb.AddStringParameter("FP_GetModelCode");

			uint transStatus = cc.ProcessCommandTransaction(mb.GetBytes(), ref paramArray, 3);
            if ((transStatus == 0) && (paramArray[1].Equals("0")))
            {
                modelCode = Convert.ToInt32(paramArray[2]);
            }
            else
            {
                throw new RapException(this.CreateExceptionString("FP_GetModelCode", transStatus, paramArray[1]));
            }

            return modelCode;
        }

        /// <summary>
        /// Retrieve the "model string" equivalent to the model code
        /// </summary>
        /// <param name="modelCode">Model code (1 thru Pipette.NUMBER_OF_MODELS)</param>
        /// <returns>Model string (or "UNKNOWN" if modelCode is out of range)</returns>

        public String FP_GetModelString(int modelCode)
        {
            // Range check done locally; for example 0 or NUMBER_OF_MODELS + 1 gives "UNKNOWN"
            // without contacting the pipette.
            if ((modelCode < 1) || (modelCode > Pipette.NUMBER_OF_MODELS ))
            {
                return "UNKNOWN";
            }
            else
            {
                return Pipette.GetModelString(modelCode);
            }
        }

		/// <summary>
		/// Get the pipette serial number
		/// </summary>
		/// <returns>The serial number</returns>

		public string FP_GetSerialNumber()
		{
			string[] paramArray = new string[3];

			mb.StartCommandMsg("IM", cc.NextMsgNumber());
			mb.AddStringParameter("FP_GetSerialNumber");

			uint transStatus = cc.ProcessCommandTransaction(mb.GetBytes(), ref paramArray, 3);
			// This is the inverted form of the success test used elsewhere; any failure throws
			// before slot 2 is read.
			if ((transStatus != 0) || (!paramArray[1].Equals("0"))) 
			{
                throw new RapException(this.CreateExceptionString("FP_GetSerialNumber", transStatus, paramArray[1]));
			}

			// Returned as raw text with no parsing, so the format is whatever the pipette sends.
			return paramArray[2];
		}

        /// <summary>
        /// Get the pipette manufacture date
        /// </summary>
        /// <returns>Date string</returns>

        public string FP_GetManufDate()
        {
			string[] paramArray = new string[3];

			mb.StartCommandMsg("IM", cc.NextMsgNumber());
			mb.AddStringParameter("FP_GetManufDate");

			uint transStatus = cc.ProcessCommandTransaction(mb.GetBytes(), ref paramArray, 3);
			if ((transStatus != 0) || (!paramArray[1].Equals("0"))) 
			{
				throw new RapException(this.CreateExceptionString("FP_GetManufDate", transStatus, paramArray[1]));
			}

			// The date text is passed through unchanged.
			return paramArray[2];
        }

        /// <summary>
        /// Get the pipette manufacture time
        /// </summary>
        /// <returns>Time string</returns>

        public string FP_GetManufTime()
        {
			string[] paramArray = new string[3];

			mb.StartCommandMsg("IM", cc.NextMsgNumber());
			mb.AddStringParameter("FP_GetManufTime");

			uint transStatus = cc.ProcessCommandTransaction(mb.GetBytes(), ref paramArray, 3);
			if ((transStatus != 0) || (!paramArray[1].Equals("0"))) 
			{
				throw new RapException(this.CreateExceptionString("FP_GetManufTime", transStatus, paramArray[1]));
			}

			return paramArray[2];
        }

        /// <summary>
        /// Retrieve the number of service records present on the pipette
        /// </summary>
        /// <returns>Number of service records</returns>

        public int FP_GetServiceRecordCount()
        {
            string[] paramArray = new string[3];

            int recordCount = 0;

            mb.StartCommandMsg("IM", cc.NextMsgNumber());
            mb.AddStringParameter("FP_GetServiceRecordCount");

            uint transStatus = cc.ProcessCommandTransaction(mb.GetBytes(), ref paramArray, 3);
            if ((transStatus == 0) && (paramArray[1].Equals("0")))
            {
                recordCount = Convert.ToInt32(paramArray[2]);
            }
            else
            {
                throw new RapException(this.CreateExceptionString("FP_GetServiceRecordCount", transStatus, paramArray[1]));
            }

            return recordCount;
        }

        /// <summary>
        /// Get the service date associated with a given service record
        /// </summary>
        /// <param name="recordNumber">Service record number</param>
        /// <returns>The date string</returns>

        public string FP_GetServiceRecordDate(int recordNumber)
        {
            string[] paramArray = new string[3];

            mb.StartCommandMsg("IM", cc.NextMsgNumber());
            mb.AddStringParameter("FP_GetServiceRecordDate");
            // The record number goes to the device as text; a bad index comes back as a device
            // return code and becomes a RapException.
            mb.AddStringParameter(recordNumber.ToString());

            uint transStatus = cc.ProcessCommandTransaction(mb.GetBytes(), ref paramArray, 3);
            if ((transStatus != 0) || (!paramArray[1].Equals("0"))) 
            {
                throw new RapException(this.CreateExceptionString("FP_GetServiceRecordDate", transStatus, paramArray[1]));
            }

            return paramArray[2];
        }

        /// <summary>
        /// Get the service time associated with a given service record
        /// </summary>
        /// <param name="recordNumber">Service record number</param>
        /// <returns>The time string</returns>

        public string FP_GetServiceRecordTime(int recordNumber)
        {
            string[] paramArray = new string[3];

            mb.StartCommandMsg("IM", cc.NextMsgNumber());
            mb.AddStringParameter("FP_GetServiceRecordTime");
            mb.AddStringParameter(recordNumber.ToString());

            uint transStatus = cc.ProcessCommandTransaction(mb.GetBytes(), ref paramArray, 3);
            if ((transStatus != 0) || (!paramArray[1].Equals("0")))
            {
                throw new RapException(this.CreateExceptionString("FP_GetServiceRecordTime", transStatus, paramArray[1]));
            }

            return paramArray[2];
        }

        /// <summary>
        /// Get the technician ID or number associated with a given service record
        /// </summary>
        /// <param name="recordNumber">Service record number</param>
        /// <returns>The ID/number as a string</returns>

        public string FP_GetServiceRecordTechId(int recordNumber)
        {
            string[] paramArray = new string[3];

            mb.StartCommandMsg("IM", cc.NextMsgNumber());
            mb.AddStringParameter("FP_GetServiceRecordTechId");
            mb.AddStringParameter(recordNumber.ToString());

            uint transStatus = cc.ProcessCommandTransaction(mb.GetBytes(), ref paramArray, 3);
            if ((transStatus != 0) || (!paramArray[1].Equals("0")))
            {
                throw new RapException(this.CreateExceptionString("FP_GetServiceRecordTechId", transStatus, paramArray[1]));
            }

            return paramArray[2];
        }

        /// <summary>
        /// Get the pipette cycles count of a given service record
        /// </summary>
        /// <param name="recordNumber">Service record number</param>
        /// <returns>The cycles count</returns>

        public int FP_GetServiceRecordCycles(int recordNumber)
        {
            string[] paramArray = new string[3];

            int cycles = 0;

            mb.StartCommandMsg("IM", cc.NextMsgNumber());
            mb.AddStringParameter("FP_GetServiceRecordCycles");
            mb.AddStringParameter(recordNumber.ToString());

            uint transStatus = cc.ProcessCommandTransaction(mb.GetBytes(), ref paramArray, 3);
            if ((transStatus == 0) && (paramArray[1].Equals("0")))
            {
                // Cycles at this record, as opposed to FP_GetServiceTotalCycles, which reports the
                // running total stored with the record.
                cycles = Convert.ToInt32(paramArray[2]);
            }
            else
            {
                throw new RapException(this.CreateExceptionString("FP_GetServiceRecordCycles", transStatus, paramArray[1]));
            }

            return cycles;
        }

        /// <summary>
        /// Get the total cycles count associated with a given service record
        /// </summary>
        /// <param name="recordNumber">Service record number</param>
        /// <returns>The total cycles count</returns>

        public int FP_GetServiceTotalCycles(int recordNumber)
        {
            string[] paramArray = new string[3];

            int count = 0;

            mb.StartCommandMsg("IM", cc.NextMsgNumber());
            mb.AddStringParameter("FP_GetServiceTotalCycles");
            mb.AddStringParameter(recordNumber.ToString());

            uint transStatus = cc.ProcessCommandTransaction(mb.GetBytes(), ref paramArray, 3);
            if ((transStatus == 0) && (paramArray[1].Equals("0")))
            {
                count = Convert.ToInt32(paramArray[2]);
            }
            else
            {
                throw new RapException(this.CreateExceptionString("FP_GetServiceTotalCycles", transStatus, paramArray[1]));
            }

            return count;
        }

        /// <summary>
        /// Reset the pipette flash page with the provided model code, serial number,
        /// manufacture date, and manufacture time.
        /// </summary>
        /// <param name="modelCode">Model code to write into flash page</param>
        /// <param name="serialNumber">Serial number to write into flash page</param>
        /// <param name="manfDateStr">Manufacture date to write into flash page</param>
        /// <param name="manfTimeStr">Manufacture time to write into flash page</param>

        public void FP_ResetFlashPage(int modelCode, string serialNumber, string manfDateStr, string manfTimeStr)
        {
            // Commands with no payload expect only two fields: the message header slot and the
            // return code.
            string[] paramArray = new string[2];

            mb.StartCommandMsg("IM", cc.NextMsgNumber());
            mb.AddStringParameter("FP_ResetFlashPage");
            // The fields are written in the order model, serial, date, time; the device reads them
            // by position.
            mb.AddStringParameter(modelCode.ToString());
            mb.AddStringParameter(serialNumber);
            mb.AddStringParameter(manfDateStr);
            mb.AddStringParameter(manfTimeStr);

            uint transStatus = cc.ProcessCommandTransaction(mb.GetBytes(), ref paramArray, 2);
            if ((transStatus != 0) || (!paramArray[1].Equals("0"))) 
            {
                throw new RapException(this.CreateExceptionString("FP_ResetFlashPage", transStatus, paramArray[1]));
            }

            return;
        }

        /// <summary>
        /// Add a service record associating the pipette with the supplied 
        /// service date, service time, technician ID, and total pipette cycles
        /// </summary>
        /// <param name="pSvcDate">Service date</param>
        /// <param name="pSvcTime">Service time</param>
        /// <param name="pTechId">Technician ID</param>
        /// <param name="cycles">Pipette cycles count</param>

        public void FP_AddServiceRecord(string pSvcDate, string pSvcTime, string pTechId, int cycles)
        {
            string[] paramArray = new string[2];

            mb.StartCommandMsg("IM", cc.NextMsgNumber());
            // Parameter order on the wire is date, time, technician ID, cycles.
            mb.AddStringParameter("FP_AddServiceRecord");
            mb.AddStringParameter(pSvcDate);
            mb.AddStringParameter(pSvcTime);
            mb.AddStringParameter(pTechId);
            mb.AddStringParameter(cycles.ToString());

            uint transStatus = cc.ProcessCommandTransaction(mb.GetBytes(), ref paramArray, 2);
            if ((transStatus != 0) || (!paramArray[1].Equals("0")))
            {
                throw new RapException(this.CreateExceptionString("FP_AddServiceRecord", transStatus, paramArray[1]));
            }

            return;
        }

        /// <summary>
        /// Get the number of days since the pipette's most recent service date
        /// </summary>
        /// <returns>The days count</returns>
        public int FP_DaysSinceLastService()
        {
			int days = 0;
            string[] paramArray = new string[3];

            mb.StartCommandMsg("IM", cc.NextMsgNumber());
            mb.AddStringParameter("FP_DaysSinceLastService");

            uint transStatus = cc.ProcessCommandTransaction(mb.GetBytes(), ref paramArray, 3);
            if ((transStatus == 0) && (paramArray[1].Equals("0")))
            {
                days = Convert.ToInt32(paramArray[2]);
            }
            else
            {
                throw new RapException(this.CreateExceptionString("FP_DaysSinceLastService", transStatus, paramArray[1]));
            }

			return days;
        }

        /// <summary>
        /// Switch the display device to remote mode and open the pipette's Basic Mode.
        /// </summary>

        public void FP_OpenBasicMode()
        {
            string[] paramArray = new string[3];

			// Set the display device mode first
			cc.RemoteModeDevice();

            mb.StartCommandMsg("IM", cc.NextMsgNumber());
            mb.AddStringParameter("FP_OpenBasicMode");

            // Two fields are expected even though the array holds three.
            uint transStatus = cc.ProcessCommandTransaction(mb.GetBytes(), ref paramArray, 2);
            if ((transStatus != 0) || (!paramArray[1].Equals("0")))
            {
                throw new RapException(this.CreateExceptionString("FP_OpenBasicMode", transStatus, paramArray[1]));
            }
            
            return;
        }

        /// <summary>
        /// Loads the model with the specified model code. A model code outside the range
        /// 1 thru Pipette.NUMBER_OF_MODELS raises an exception without contacting the pipette.
        /// </summary>
        /// <param name="modelCode">Model code to load</param>

        public void FP_LoadModel(int modelCode)
        {
            String[] paramArray = new string[3];

            // Out-of-range codes are rejected before any message is built, so no message number is
            // used up.
            if ((modelCode > 0) && (modelCode <= Pipette.NUMBER_OF_MODELS))
            {
                mb.StartCommandMsg("IM", cc.NextMsgNumber());
                mb.AddStringParameter("FP_LoadModel");
                mb.AddStringParameter(modelCode.ToString());

                uint transStatus = cc.ProcessCommandTransaction(mb.GetBytes(), ref paramArray, 3);
                if ((transStatus == 0) && (paramArray[1].Equals("0")))
                {
                    // The echoed code only overwrites the local parameter and is never returned.
                    modelCode = Convert.ToInt32(paramArray[2]);
                }
                else
                {
                    // Error text names FP_LoadModelParameters, not the FP_LoadModel command that
                    // was sent.
                    throw new RapException(this.CreateExceptionString("FP_LoadModelParameters", transStatus, paramArray[1]));
                }
            }
            else
            {
                // Status 0 with a text reason; DecodeReturnCode gets this free text instead of a
                // device code.
                throw new RapException(this.CreateExceptionString("FP_LoadModelParameters", 0, "model code out of range"));
            }

            return;
        }

        /// <summary>
        /// Store persistent data on the pipette immediately.
        /// </summary>

        public void PS_SavePersistData()
        {
            // Sent without the disconnect flag.
            PM_CommandOnlyMethod("PS_SavePersistData");
        }

        /// <summary>
        /// Get the current number of mode-resident cycle counters present
        /// </summary>
        /// <returns>The number of mode counters</returns>
        public int CC_GetNumModeCounters()
        {
            string[] paramArray = new string[3];

            int counter = 0;

            mb.StartCommandMsg("IM", cc.NextMsgNumber());
            mb.AddStringParameter("CC_GetNumModeCounters");

            uint transStatus = cc.ProcessCommandTransaction(mb.GetBytes(), ref paramArray, 3);
            if ((transStatus == 0) && (paramArray[1].Equals("0")))
            {
                counter = Convert.ToInt32(paramArray[2]);
            }
            else
            {
                throw new RapException(this.CreateExceptionString("CC_GetNumModeCounters", transStatus, paramArray[1]));
            }

            return counter;
        }

        /// <summary>
        /// Get the mode-resident cycle counter for a given pipette mode
        /// </summary>
        /// <param name="mode">Mode code</param>
        /// <returns>The cycles count for the given mode</returns>
        public int CC_GetModeCounter(int mode)
        {
            string[] paramArray = new string[3];

            int counter = 0;

            mb.StartCommandMsg("IM", cc.NextMsgNumber());
            mb.AddStringParameter("CC_GetModeCounter");
            mb.AddStringParameter(mode.ToString());

            uint transStatus = cc.ProcessCommandTransaction(mb.GetBytes(), ref paramArray, 3);
            if ((transStatus == 0) && (paramArray[1].Equals("0")))
            {
                counter = Convert.ToInt32(paramArray[2]);
            }
            else
            {
                throw new RapException(this.CreateExceptionString("CC_GetModeCounter", transStatus, paramArray[1]));
            }

            return counter;
        }

        /// <summary>
        /// Reset all mode counters to zero.
        /// </summary>
        public void CC_ResetModeCounters()
        {
            string[] paramArray = new string[2];

            mb.StartCommandMsg("IM", cc.NextMsgNumber());
            mb.AddStringParameter("CC_ResetModeCounters");

            uint transStatus = cc.ProcessCommandTransaction(mb.GetBytes(), ref paramArray, 2);
            if ((transStatus != 0) || (!paramArray[1].Equals("0")))
            {
                throw new RapException(this.CreateExceptionString("CC_ResetModeCounters", transStatus, paramArray[1]));
            }

            return;
        }

        /// <summary>
        /// Get the cycles count since the most recent service record
        /// </summary>
        /// <returns>The cycles count</returns>

        public int CC_GetServiceCounter()
        {
            string[] paramArray = new string[3];

			int count = 0;

            mb.StartCommandMsg("IM", cc.NextMsgNumber());
            mb.AddStringParameter("CC_GetServiceCounter");

            uint transStatus = cc.ProcessCommandTransaction(mb.GetBytes(), ref paramArray, 3);
            if ((transStatus == 0) && (paramArray[1].Equals("0")))
            {
				count = Convert.ToInt32(paramArray[2]);
            }
            else
            {
                throw new RapException(this.CreateExceptionString("CC_GetServiceCounter", transStatus, paramArray[1]));
            }

			return count;
		}

        /// <summary>
        /// This method resets the service counter to zero.
        /// </summary>
        public void CC_ResetServiceCounter()
        {
            string[] paramArray = new string[2];

            mb.StartCommandMsg("IM", cc.NextMsgNumber());
            mb.AddStringParameter("CC_ResetServiceCounter");

            uint transStatus = cc.ProcessCommandTransaction(mb.GetBytes(), ref paramArray, 2);
            if ((transStatus != 0) || (!paramArray[1].Equals("0")))
            {
                throw new RapException(this.CreateExceptionString("CC_ResetServiceCounter", transStatus, paramArray[1]));
            }

            return;
        }

        #endregion

        #region Private Utility

        /// <summary>
        /// Shared path for commands that return only a status; disconnect is forwarded to the
        /// connection for commands after which the pipette drops the link.
        /// </summary>
        private void PM_CommandOnlyMethod(string commandID, bool disconnect)
        {
            string[] paramArray = new string[2];

            mb.StartCommandMsg("IM", cc.NextMsgNumber());
            mb.AddStringParameter(commandID);

            // The four-argument overload carries the disconnect flag.
            uint transStatus = cc.ProcessCommandTransaction(mb.GetBytes(), ref paramArray, 2, disconnect);
            if ((transStatus != 0) || (!paramArray[1].Equals("0")))
            {
                throw new RapException(this.CreateExceptionString(commandID, transStatus, paramArray[1]));
            }

            return;
        }

        private void PM_CommandOnlyMethod(string commandID)
        {
            PM_CommandOnlyMethod(commandID, false);
        }

        public void PM_RangeCheckAllSettings()
        {
            PM_CommandOnlyMethod("PM_RangeCheckAllSettings");
        }

        public void PM_DefaultAllSettings()
        {
            PM_CommandOnlyMethod("PM_DefaultAllSettings");
        }

        public void SE_ExecFactoryReset()
        {
            // A factory reset ends the session, so the connection is told to disconnect.
            PM_CommandOnlyMethod("SE_ExecFactoryReset", true);
        }

        public void SE_ExecBootloader()
        {
            // Entering the bootloader also ends the session, so it disconnects as well.
            PM_CommandOnlyMethod("SE_ExecBootloader", true);
        }

        /// <summary>
        /// This method is used to set the real-time clock in the pipette.
        /// </summary>
        /// <param name="year">2010 thru 2065</param>
        /// <param name="month">1 thru 12</param>
        /// <param name="day">Day of the current month</param>
        /// <param name="hours">0 thru 23 (24-hour format)</param>
        /// <param name="minutes">0 thru 59</param>
        /// <param name="seconds">0 thru 59</param>
        public void TM_SetClock(UInt32 year, UInt32 month, UInt32 day,
                                 UInt32 hours, UInt32 minutes, UInt32 seconds)
        {
            string[] paramArray = new string[2];

            // Shifting by 4 years keeps the leap-year pattern the same; for example 2070 becomes
            // 2066 and then 2062, and 2000 becomes 2004 and then 2012.
            while (year > 2065)		// only valid in the range 2010.. 2065, for leap-year sanity
            {
                year -= 4;
            }
            // Other fields are sent unchecked; only the year is folded into range.
            while (year < 2010)
            {
                year += 4;
            }

            mb.StartCommandMsg("IM", cc.NextMsgNumber());
            mb.AddStringParameter("TM_SetClock");
            // Year, month, day, hours, minutes and seconds are sent in that order as decimal text.
            mb.AddStringParameter(year.ToString());
            mb.AddStringParameter(month.ToString());
            mb.AddStringParameter(day.ToString());
            mb.AddStringParameter(hours.ToString());
            mb.AddStringParameter(minutes.ToString());
            mb.AddStringParameter(seconds.ToString());

            uint transStatus = cc.ProcessCommandTransaction(mb.GetBytes(), ref paramArray, 2);
            if ((transStatus != 0) || (!paramArray[1].Equals("0")))
            {
                throw new RapException(this.CreateExceptionString("TM_SetClock", transStatus, paramArray[1]));
            }

            return;
        }

        public void JS_CalbCenterOnly()
        {
            PM_CommandOnlyMethod("JS_CalbCenterOnly");
        }

        public void JS_SaveCalbToFlash()
        {
            PM_CommandOnlyMethod("JS_SaveCalbToFlash");
        }

        /// <summary>
        /// This method sets the LCD backlight level and timeout. Levels above 10
        /// are limited to 10.
        /// </summary>
        /// <param name="level">0 (dim) thru 10 (bright)</param>
        /// <param name="timeout">Backlight timeout</param>

        public void LCD_BacklightLevel(UInt16 level, Int16 timeout)
        {
            String[] paramArray = new string[3];

            // Clamped, not rejected: a level of 25 is sent as 10.
            if (level > 10)
            {
                level = 10;
            }

            mb.StartCommandMsg("IM", cc.NextMsgNumber());
            mb.AddStringParameter("LCD_BacklightLevel");
            mb.AddStringParameter(level.ToString());
            // The timeout is signed and passed through, so negative values reach the device.
            mb.AddStringParameter(timeout.ToString());

            uint transStatus = cc.ProcessCommandTransaction(mb.GetBytes(), ref paramArray, 2);
            if ((transStatus != 0) || (!paramArray[1].Equals("0")))
            {
                throw new RapException(this.CreateExceptionString("LCD_BacklightLevel", transStatus, paramArray[1]));
            }

            return;

        }

        /// <summary>
        /// This method sets the display state of the pipette soft keys. Values above 2
        /// are limited to 2.
        /// </summary>
        /// <param name="key_left">Display state code for left-hand soft key</param>
        /// <param name="key_right">Display state code for right-hand soft key</param>

        public void MF_EnableSoftKey(UInt16 key_left, UInt16 key_right)
        {
            String[] paramArray = new string[3];

            // Each key is clamped to 2 on its own; for example (5, 1) is sent as (2, 1).
            if (key_left > 2)
            {
                key_left = 2;
            }

            if (key_right > 2)
            {
                key_right = 2;
            }

            mb.StartCommandMsg("IM", cc.NextMsgNumber());
            mb.AddStringParameter("MF_EnableSoftKey");
            mb.AddStringParameter(key_left.ToString());
            mb.AddStringParameter(key_right.ToString());

            uint transStatus = cc.ProcessCommandTransaction(mb.GetBytes(), ref paramArray, 2);
            if ((transStatus != 0) || (!paramArray[1].Equals("0")))
            {
                throw new RapException(this.CreateExceptionString("MF_EnableSoftKey", transStatus, paramArray[1]));
            }

            return;
        }

        public void US_UpdateUserSetup()
        {
            string[] paramArray = new string[2];

            mb.StartCommandMsg("IM", cc.NextMsgNumber());
            mb.AddStringParameter("US_UpdateUserSetup");

            uint transStatus = cc.ProcessCommandTransaction(mb.GetBytes(), ref paramArray, 2);
            if ((transStatus != 0) || (!paramArray[1].Equals("0")))
            {
                throw new RapException(this.CreateExceptionString("US_UpdateUserSetup", transStatus, paramArray[1]));
            }

            return;
        }

        /// <summary>
        /// This method gets the current calibration mode
        /// </summary>
        public UInt32 PD_GetCalibrationMode()
        {
            string[] paramArray = new string[3];

            UInt32 count = 0;

            mb.StartCommandMsg("IM", cc.NextMsgNumber());
            mb.AddStringParameter("PD_GetCalibrationMode");

            uint transStatus = cc.ProcessCommandTransaction(mb.GetBytes(), ref paramArray, 3);
            if ((transStatus == 0) && (paramArray[1].Equals("0")))
            {
                // The value is parsed unsigned, so a negative reply throws an OverflowException.
                count = Convert.ToUInt32(paramArray[2]);
            }
            else
            {
                throw new RapException(this.CreateExceptionString("PD_GetCalibrationMode", transStatus, paramArray[1]));
            }

            return count;
        }

        /// <summary>
        /// This method loads the factory calibration
        /// </summary>
        public void PD_LoadFactoryCalibration()
        {
            PM_CommandOnlyMethod("PD_LoadFactoryCalibration");
        }

        /// <summary>
        /// This method checks to see if the custom calibration is valid
        /// </summary>
        /// <returns>returns true or false</returns>
        public bool PD_CustomCalibrationValid()
        {
            bool bVal = false;

            string[] paramArray = new string[3];

            mb.StartCommandMsg("IM", cc.NextMsgNumber());
            mb.AddStringParameter("PD_CustomCalibrationValid");

            uint transStatus = cc.ProcessCommandTransaction(mb.GetBytes(), ref paramArray, 3);
            if ((transStatus == 0) && (paramArray[1].Equals("0")))
            {
                // Convert.ToBoolean on a string accepts only "True" or "False", ignoring case; "1"
                // or "0" would throw a FormatException.
                bVal = Convert.ToBoolean(paramArray[2]);
            }
            else
            {
                throw new RapException(this.CreateExceptionString("PD_CustomCalibrationValid", transStatus, paramArray[1]));
            }

            return bVal;
        }

        /// <summary>
        /// This method loads the custom calibration
        /// </summary>
        public void PD_LoadCustomCalibration()
        {
            PM_CommandOnlyMethod("PD_LoadCustomCalibration");
        }

        /// <summary>
        /// This method resets the custom calibration
        /// </summary>
        public void PD_ResetCustomCalibration()
        {
            PM_CommandOnlyMethod("PD_ResetCustomCalibration");
        }

        /// <summary>
        /// This method stores the custom calibration
        /// </summary>
        public void PD_StoreCustomCalibration()
        {
            PM_CommandOnlyMethod("PD_StoreCustomCalibration");
        }

        /// <summary>
        /// This method exec's the HID USB bootloader
        /// </summary>
        public void HL_ExecHidFwLoader()
        {
            // Sent without the disconnect flag, unlike SE_ExecBootloader.
            PM_CommandOnlyMethod("HL_ExecHidFwLoader");
        }

        /// <summary>
        /// This is an internal method used for testing
        /// </summary>
        public void TestMethod()
        {
            PM_CommandOnlyMethod("TestFunc");
        }

        /// <summary>
        /// This method deletes bt pairings
        /// </summary>
        public void BT_DeleteParings()
        {
            // The method name reads "Parings" while the command string sent is
            // "BT_DeletePairings".
            PM_CommandOnlyMethod("BT_DeletePairings");
        }

        /// <summary>
        /// This method resets bt back to factory mode
        /// </summary>
        public void BT_ResetFactory()
        {
            PM_CommandOnlyMethod("BT_ResetFactory");
        }

        /// <summary>
        /// This method formats the flash file system
        /// </summary>
        /// <returns>The result code returned by the pipette</returns>
        public UInt32 SD_Format()
        {
            string[] paramArray = new string[3];

            // The MaxValue start is always overwritten by the transaction status below.
            UInt32 iVal = UInt32.MaxValue;

            mb.StartCommandMsg("IM", cc.NextMsgNumber());
            mb.AddStringParameter("SD_Format");

            // iVal first holds the transaction status and, on success, the pipette's result code
            // from slot 2.
            iVal = cc.ProcessCommandTransaction(mb.GetBytes(), ref paramArray, 3);
            if ((iVal == 0) && (paramArray[1].Equals("0")))
            {
                iVal = Convert.ToUInt32(paramArray[2]);
            }
            else
            {
                throw new RapException(this.CreateExceptionString("SD_Format", iVal, paramArray[1]));
            }

            return iVal;
        }

        #endregion
    }
}
