using System;
using System.Runtime.InteropServices;
using log4net;

namespace Jalbevio.WindowsUtils
{
    /// <summary>
    /// Sets the terminal's wave output volume through winmm's waveOutSetVolume. Where winmm is
    /// missing (not Windows) the volume stays as it is.
    /// </summary>
    public static class SoundLevel
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(SoundLevel));
        private static bool missingLogged = false;

        [DllImport("winmm.dll")]
        private static extern int waveOutSetVolume(IntPtr hwo, uint dwVolume);

        /// <summary>
        /// Sets both channels to volume, 0 (silent) to 65535 (full).
        /// </summary>
        public static void SetSoundVolume(int volume)
        {
            uint channel = (uint)volume & 0xFFFF;
            try
            {
                waveOutSetVolume(IntPtr.Zero, channel | (channel << 16));
            }
            catch (DllNotFoundException e)
            {
                LogMissing(e);
            }
            catch (EntryPointNotFoundException e)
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
                log.Warn("Sound volume not available: " + e.Message);
            }
        }
    }
}
