/*
 * Reports the local clock as six unsigned fields.
 */
using System;

namespace Jalbevio.WindowsUtils
{
    /// <summary>
    /// The terminal's local date and time.
    /// </summary>
    public static class LocalTime
    {
        public static void GetDateTime(ref uint year, ref uint month, ref uint day, ref uint hour, ref uint min, ref uint sec)
        {
            // Read once, so all six fields come from the same instant even across a minute or day
            // change.
            DateTime now = DateTime.Now;
            year = (uint)now.Year;
            month = (uint)now.Month;
            day = (uint)now.Day;
            hour = (uint)now.Hour;
            min = (uint)now.Minute;
            sec = (uint)now.Second;
        }
    }
}
