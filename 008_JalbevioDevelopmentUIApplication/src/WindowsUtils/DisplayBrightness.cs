using System;
using System.Management;
using log4net;

namespace Jalbevio.WindowsUtils
{
    /// <summary>
    /// Sets the brightness of the terminal's built-in display through WMI
    /// (WmiMonitorBrightnessMethods). Where WMI or such a display is missing the brightness stays
    /// as it is.
    /// </summary>
    public class DisplayBrightness
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(DisplayBrightness));
        private static bool missingLogged = false;

        public void SetBrightnessPercent(byte percent)
        {
            try
            {
                using (ManagementObjectSearcher searcher = new ManagementObjectSearcher("root\\WMI", "SELECT * FROM WmiMonitorBrightnessMethods"))
                {
                    foreach (ManagementObject monitor in searcher.Get())
                    {
                        // Arguments: timeout in seconds, brightness in percent.
                        monitor.InvokeMethod("WmiSetBrightness", new object[] { (uint)1, percent });
                    }
                }
            }
            catch (Exception e)
            {
                LogMissing(e);
            }
        }

        /// <summary>
        /// The terminal calls this often, so a missing call is logged the first time only.
        /// </summary>
        private static void LogMissing(Exception e)
        {
            if (!missingLogged)
            {
                missingLogged = true;
                log.Warn("Display brightness not available: " + e.Message);
            }
        }
    }
}
