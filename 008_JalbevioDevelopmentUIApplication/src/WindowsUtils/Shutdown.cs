using System;
using System.Runtime.InteropServices;
using log4net;

namespace Jalbevio.WindowsUtils
{
    /// <summary>
    /// Keeps the system and display awake while the terminal needs them, through kernel32's
    /// SetThreadExecutionState. Where kernel32 is missing (not Windows) the calls do nothing and
    /// report 0 as the earlier state.
    /// </summary>
    public static class Shutdown
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(Shutdown));
        private static bool missingLogged = false;

        private const uint ES_SYSTEM_REQUIRED = 0x00000001;
        private const uint ES_DISPLAY_REQUIRED = 0x00000002;
        private const uint ES_CONTINUOUS = 0x80000000;

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern uint SetThreadExecutionState(uint esFlags);

        /// <summary>
        /// Returns the execution state before the call, for RestoreExecState.
        /// </summary>
        public static uint PreventSleep()
        {
            return SetExecState(ES_CONTINUOUS | ES_SYSTEM_REQUIRED | ES_DISPLAY_REQUIRED);
        }

        public static void AllowSleep()
        {
            SetExecState(ES_CONTINUOUS);
        }

        public static void RestoreExecState(uint execState)
        {
            SetExecState(execState);
        }

        private static uint SetExecState(uint esFlags)
        {
            try
            {
                return SetThreadExecutionState(esFlags);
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
                log.Warn("Sleep control not available: " + e.Message);
            }
        }
    }
}
