using System;
using Jalbevio.Development.RAP;
using log4net;

namespace Jalbevio.WindowsUtils
{
    /// <summary>
    /// USB look-ups for the terminal.
    /// </summary>
    public static class UsbUtils
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(UsbUtils));
        private static bool missingLogged = false;

        /// <summary>
        /// Device interface class of an instrument in DFU (firmware download) mode; the same GUID
        /// as dfuWrapper.GUID_DFU_JALBEVIO in dfuLib.
        /// </summary>
        private static readonly Guid GUID_DFU_JALBEVIO = new Guid(0xBB35127A, 0x9075, 0x42BC, 0x81, 0x9D, 0x54, 0x02, 0xD8, 0x79, 0xF6, 0x78);

        private const int MAX_DEVICES = 10;

        /// <summary>
        /// Counts the attached instruments in DFU mode, through the SetupDi calls of RAP's
        /// DeviceManagement. Where those are missing (not Windows) it reports none.
        /// </summary>
        public static int JalbevioDfuDevicesFound()
        {
            string[] devicePaths = new string[MAX_DEVICES];
            try
            {
                return (int)new DeviceManagement().FindDeviceFromGuid(GUID_DFU_JALBEVIO, ref devicePaths);
            }
            catch (DllNotFoundException e)
            {
                LogMissing(e);
            }
            catch (EntryPointNotFoundException e)
            {
                LogMissing(e);
            }
            return 0;
        }

        /// <summary>
        /// The terminal calls this often, so a missing call is logged the first time only.
        /// </summary>
        private static void LogMissing(Exception e)
        {
            if (!missingLogged)
            {
                missingLogged = true;
                log.Warn("USB device look-up not available: " + e.Message);
            }
        }
    }
}
