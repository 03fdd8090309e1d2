/*
 * Sets the computer's local clock from six integer command-line arguments. It fills a sequential
 * SYSTEMTIME struct and passes it by reference to the Win32 SetLocalTime function. A wrong
 * argument count prints usage and returns.
 */
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;

namespace SetLocalTime
{
    class Program
    {
        // Set local time
        [StructLayout(LayoutKind.Sequential)]
        public struct SYSTEMTIME
        {
            /// <summary>
            /// The fields are shorts in this exact order because the sequential layout must match
            /// the native structure field for field.
            /// </summary>
            public short wYear;
            public short wMonth;
            public short wDayOfWeek;
            public short wDay;
            public short wHour;
            public short wMinute;
            public short wSecond;
            public short wMilliseconds;
        }

        /// <summary>
        /// SetLastError = true keeps the call's error code, so that Marshal.GetLastWin32Error can
        /// read it after a failure.
        /// </summary>
        [DllImport("kernel32.dll", SetLastError = true)]
        public static extern bool SetLocalTime([In] ref SYSTEMTIME st);

        static void Main(string[] args)
        {
            // Program expects <year> <month> <date> <hours> <minutes> <seconds>
            SYSTEMTIME systemTime = new SYSTEMTIME();
            if (args.Length != 6) {
                Console.WriteLine("Error: invalid number of paramters");
                Console.WriteLine("Expect year month day hours minutes seconds");
                return;
            }
            try
            {
                // Int32.Parse throws on text that is not a number; the catch below reports it.
                systemTime.wYear = (short)Int32.Parse(args[0]);
                systemTime.wMonth = (short)Int32.Parse(args[1]);
                // The day of week is left at zero and is not computed from the date.
                systemTime.wDayOfWeek = 0;
                systemTime.wDay = (short)Int32.Parse(args[2]);
                systemTime.wHour = (short)Int32.Parse(args[3]);
                systemTime.wMinute = (short)Int32.Parse(args[4]);
                systemTime.wSecond = (short)Int32.Parse(args[5]);
                systemTime.wMilliseconds = 0;

                // A false return turns the last Win32 error code into a Win32Exception, so its
                // message reaches the same report as parse errors.
                if (!SetLocalTime(ref systemTime))
                {
                    throw new Win32Exception(Marshal.GetLastWin32Error());
                }
            }
            catch (Exception e)
            {
                // A parse failure or a failed call only prints this message; the program then ends
                // normally.
                Console.WriteLine("SetLocalTime FAILED: " + e.ToString());
            }
        }
    }
}
