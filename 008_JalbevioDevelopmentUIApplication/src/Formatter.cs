/*
 * Turns raw parameter values, boxed as object, into display strings chosen by a FormatCode.
 * FormatData does the conversion for every code, reading decimal places and the unit string from
 * PipetteDataProxy's current ModelConfiguration and taking the On, Off, Manual and seconds labels
 * from the localized resources. StringConversion is a narrower entry point that hands only
 * booleans and the zero value of AUTO_TSECS and MIX_CYCLES to FormatData. Instance lazily creates
 * a singleton, but both formatting methods are static and do not use it.
 */
using System;
using Jalbevio.Development.E4Remote;
//
using log4net;
using log4net.Config;

namespace Jalbevio.Development.UIApplication
{
    class Formatter
    {
        private static object syncRoot = new Object();

        /// <summary>
        /// Together with the lock and the two null checks in Instance, volatile ensures that
        /// concurrent first calls create only one Formatter and that every thread sees it fully
        /// constructed.
        /// </summary>
        private static volatile Formatter instance;
        public static Formatter Instance
        {
            get
            {
                if (instance == null)
                {
                    lock (syncRoot)
                    {
                        if (instance == null)
                            instance = new Formatter();
                    }
                }
                return instance;
            }
        }

        /// <summary>
        /// Formats parameter data for display
        /// </summary>
        /// <param name="data">integer data which will be formatted</param>
        /// <param name="formatType">mapsto from in-memeory integer data to string from format type</param>
        /// <returns>formatted data</returns>
        public static string StringConversion(object data, FormatCode formatType)
        {
            // Starts empty, so codes missing from this switch, and non-zero AUTO_TSECS or
            // MIX_CYCLES values, come back as an empty string.
            string retStatus = "";
            switch (formatType)
            {
                case FormatCode.BOOLEAN:
                    retStatus = FormatData(data, formatType);
                    break;

                // Both codes share the zero test, which unboxes a UInt16 as UInt16 and anything
                // else as Int32, the same way FormatData unboxes them.
                case FormatCode.AUTO_TSECS:
                case FormatCode.MIX_CYCLES:
                    // 0 data are special and do not format as a number.
                    if ((data is UInt16 ? (UInt16)data : (Int32)data) == 0)
                    {
                        // For zero, FormatData returns the Off label for AUTO_TSECS and the Manual
                        // label for MIX_CYCLES.
                        retStatus = FormatData(data, formatType);
                    }
                    break;
            }

            return (retStatus);
        }//StringConversion

        /// <summary>
        /// Format with special label consideration.
        /// </summary>
        /// <param name="data">integer data which will be formatted</param>
        /// <param name="formatType">mapsto from in-memeory integer data to string from format type</param>
        /// <returns>formatted data</returns>
        public static string FormatData(object data, FormatCode formatType)
        {
            // A code with no case below returns this text unchanged.
            string retStatus = "NoFormat";
            // Read on every call, so both volume cases use the current model's decimal places and
            // unit string.
            ModelConfiguration mp = PipetteDataProxy.Instance.ModelConfiguration;
            Type dType = data.GetType();

            switch (formatType)
            {
                case FormatCode.BOOLEAN:
                    bool bPar = (bool)data;
                    if (bPar)
                    {
                        retStatus = Jalbevio.Development.UIApplication.Properties.Resources.PID_OP__On_;
                    }
                    else
                    {
                        retStatus = Jalbevio.Development.UIApplication.Properties.Resources.PID_OP__Off_;
                    }
                    break;

                // Inserts a decimal point by string position, exactly as VOLUME does, then appends
                // a space and the model's unit string; for example, 1234 with fpDecPlaces 2 gives
                // "12.34" followed by a space and the unit.
                case FormatCode.VOLUME_UNITS:
                    int p;
                    if (dType == typeof(UInt16))
                    {
                        p = (UInt16)data;
                    }
                    else
                    {
                        p = (Int32)data;
                    }
                    string temp = p.ToString();

                    // Only 2 supported decimal points
                    // decPlaces == 0 and > 2 formatting not defined for product.
                    if (mp.fpDecPlaces == 1)
                    {
                        // With one decimal place, a single digit is padded with a leading zero: 7
                        // gives "0.7", while 25 gives "2.5".
                        if (temp.Length == 1)
                        {
                            retStatus = "0." + temp;
                        }
                        else
                        {
                            retStatus = temp.Substring(0, temp.Length - 1) + "." + temp.Substring(temp.Length - 1, 1);
                        }
                    }
                    else if (mp.fpDecPlaces == 2)
                    {
                        // With two decimal places: 5 gives "0.05", 42 gives "0.42" and 1234 gives
                        // "12.34".
                        if (temp.Length == 1)
                        {
                            retStatus = "0.0" + temp;
                        }
                        else if (temp.Length == 2)
                        {
                            retStatus = "0." + temp;
                        }
                        else
                        {
                            retStatus = temp.Substring(0, temp.Length - 2) + "." + temp.Substring(temp.Length - 2, 2);
                        }
                    }
                    else
                    {
                        // Any other fpDecPlaces value leaves the integer text as it is.
                        retStatus = temp;
                    }
                    retStatus = retStatus + " " + mp.unitStr;
                    break;

                // Each integer code unboxes to exactly its own type, so a boxed value of a
                // different numeric type makes the cast throw InvalidCastException.
                case FormatCode.INT32:
                    Int32 nPar = (Int32)data;
                    retStatus = nPar.ToString();
                    break;

                case FormatCode.INT16:
                    Int16 nShortPar = (Int16)data;
                    retStatus = nShortPar.ToString();
                    break;

                case FormatCode.INT8:
                    SByte nByte = (SByte)data;
                    retStatus = nByte.ToString();
                    break;

                case FormatCode.UINT32:
                    UInt32 nuPar = (UInt32)data;
                    retStatus = nuPar.ToString();
                    break;

                case FormatCode.UINT16:
                    UInt16 nuShPar = (UInt16)data;
                    retStatus = nuShPar.ToString();
                    break;

                case FormatCode.UINT8:
                    Byte nuByte = (byte)data;
                    retStatus = nuByte.ToString();
                    break;

                // The value is in tenths of a second and may arrive boxed as UInt16 or Int32.
                case FormatCode.AUTO_TSECS:
                    Int32 n32Par;
                    if (dType == typeof(UInt16))
                    {
                        n32Par = (UInt16)data;
                    }
                    else
                    {
                        n32Par = (Int32)data;
                    }
                    if (n32Par == 0)
                    {
                        retStatus = Jalbevio.Development.UIApplication.Properties.Resources.PID_OP__Off_;
                    }
                    else
                    {
                        // 25 becomes 2.5, and the pattern "0.0 " includes the trailing space, so
                        // the result is "2.5 " followed by the seconds label.
                        float fltPar = (float)((float)n32Par / (float)10.0);
                        retStatus = fltPar.ToString("0.0 ") + Jalbevio.Development.UIApplication.Properties.Resources.PID_UN_Secs;
                    }
                    break;

                // Same tenths scaling as AUTO_TSECS, but with no unit and no Off case: 0 gives
                // "0.0" and 37 gives "3.7".
                case FormatCode.AUTO_TSECS_NU:
                    Int32 nAutPar;
                    if (dType == typeof(UInt16))
                    {
                        nAutPar = (UInt16)data;
                    }
                    else
                    {
                        nAutPar = (Int32)data;
                    }
                    float autoPar = (float)((float)nAutPar / (float)10.0);
                    retStatus = autoPar.ToString("0.0");
                    break;

                case FormatCode.TEXT:
                    retStatus = (string)data;
                    break;

                case FormatCode.MIX_CYCLES:
                    int nCycles;
                    if (dType == typeof(UInt16))
                    {
                        nCycles = (UInt16)data;
                    }
                    else
                    {
                        nCycles = (Int32)data;
                    }
                    // Zero cycles shows the Manual label instead of a count.
                    if (nCycles == 0)
                    {
                        retStatus = Jalbevio.Development.UIApplication.Properties.Resources.PID_OP_Manual;
                    }
                    else
                    {
                        retStatus = nCycles.ToString();
                    }
                    break;

                // Same decimal-point insertion as VOLUME_UNITS, but without the unit suffix.
                case FormatCode.VOLUME:

                    int n;
                    if (dType == typeof(UInt16))
                    {
                        n = (UInt16)data;
                    }
                    else
                    {
                        n = (Int32)data;
                    }
                    string strPar = n.ToString();

                    // Only 2 supported decimal points
                    // decPlaces == 0 and > 2 formatting not defined for product.
                    if (mp.fpDecPlaces == 1)
                    {
                        if (strPar.Length == 1)
                        {
                            retStatus = "0." + strPar;
                        }
                        else
                        {
                            retStatus = strPar.Substring(0, strPar.Length - 1) + "." + strPar.Substring(strPar.Length - 1, 1);
                        }
                    }
                    else if (mp.fpDecPlaces == 2)
                    {
                        if (strPar.Length == 1)
                        {
                            retStatus = "0.0" + strPar;
                        }
                        else if (strPar.Length == 2)
                        {
                            retStatus = "0." + strPar;
                        }
                        else
                        {
                            retStatus = strPar.Substring(0, strPar.Length - 2) + "." + strPar.Substring(strPar.Length - 2, 2);
                        }
                    }
                    else
                    {
                        retStatus = strPar;
                    }
                    break;
                case FormatCode.TEXTSELECTOR:
                    // The displayed text is whatever TextSelector.ToString returns.
                    TextSelector ts = (TextSelector)data;
                    retStatus = ts.ToString();
                    break;
                case FormatCode.NONE:
                    retStatus = "NONE";
                    break;
            } //switch
            return (retStatus);
        }//FormatData
    }
}
