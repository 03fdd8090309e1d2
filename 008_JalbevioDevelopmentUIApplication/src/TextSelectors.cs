/*
 * Holds lookup tables that pair an integer setting value with a resource key for its display text,
 * plus static helpers the setup screens use to turn a stored value into localized text or step it
 * to the next entry. The int helpers take the first entry whose value is at least the input, so
 * each table must stay sorted by ascending value. The bool overload reads entry 0 for false and
 * entry 1 for true, so any table passed to it needs at least two entries.
 */
using System;
using System.Linq;
using System.Windows.Forms;

using Jalbevio.Development.UIEngine;
using Jalbevio.Development.UIApplication.Properties;

namespace Jalbevio.Development.UIApplication
{
	public class TextSelectors
	{
#region Constants

		public const int MAX_SOUND_LEVEL = 10;

		/// <summary>
		/// Each count equals the number of entries in the table of the same name below.
		/// </summary>
		public const int OffLowMediumHigh_COUNT = 4;
		public const int LampOffLowMediumHigh_COUNT = 4;
		public const int LowMediumHigh_COUNT = 3;

		/// <summary>
		/// The time, date and access codes below match the values in the TimeFormat, DateFormat and
		/// ModeAccess tables, so a stored code can be passed straight to the helpers.
		/// </summary>
		public const int TIME_12HR_FORMAT = 0;
		public const int TIME_24HR_FORMAT = 1;
		public const int TIME_DEFAULT_FORMAT = 1;

		public const int DATE_MDY_FORMAT = 0;
		public const int DATE_DMY_FORMAT = 1;
		public const int DATE_YMD_FORMAT = 2;
		public const int DATE_DEFAULT_FORMAT = 0;
		
		public const int ACCESS_UNLOCKED = 0;
		public const int ACCESS_LOCKED = 1;
		public const int ACCESS_DISABLED = 2;

#endregion

		/// <summary>
		/// Rounds value up to the first entry at least as large, then returns the entry after it.
		/// If that entry is the last, or no entry qualifies, it wraps to the first. With
		/// OffLowMediumHigh, 4 gives 7, 5 (rounded up to 7) gives 10, and 10 wraps to 0.
		/// </summary>
		public static int Increment(SetupTextSelector[] selector, int value)
		{
			int incre = selector[0].value;

			//  Use for..loop in here to account for non-sequential values
			int i = 0;
			for( ; i < selector.Count(); i++)			
			{
				if (value <= selector[i].value)
				{
					if ((i + 1) < selector.Count())
					{
						incre = selector[i + 1].value;
					}
					break;
				}
			}

			return incre;
		}

		/// <summary>
		/// Values between entries round up, so OffLowMediumHigh with 5 gives the Medium text. A
		/// value above the last entry yields the literal "Unknown", which is not localized.
		/// </summary>
		public static string GetStringForValue(SetupTextSelector[] selector, int value)
		{
			string str = "Unknown";

			for (int i = 0; i < selector.Count(); i++)
			{
				if (value <= selector[i].value)
				{
					str = Localizer.Localize(selector[i].dispString);
					break;
				}
			}

			return str;
		}

		/// <summary>
		/// Unlike Increment, this needs an exact match and returns the value after it. It wraps to
		/// the first value when the match is the last entry or nothing matches, so DateFormat with
		/// 2 returns 0. The loop doesn't stop early, so with duplicate values the last non-final
		/// match wins.
		/// </summary>
		public static int GetNextIntValue(SetupTextSelector[] selector, int currentValue)
		{
			int nextValue = selector[0].value;

			for (int i = 0; i < selector.Length; i++)
			{
				if ((selector[i].value == currentValue) && (i < (selector.Length - 1)))
				{
					nextValue = selector[i + 1].value;
				}
			}

			return nextValue;
		}

		public static string GetStringForValue(SetupTextSelector[] selector, bool value)
		{
			string str = selector[0].dispString;

			if (value == true)
			{
				str = selector[1].dispString;
			}

			return Localizer.Localize(str);
		}


		private String str1 = Resources.PID_OP_Off;
        private String str2 = Resources.PID_OP_Low;
        private String str3 = Resources.PID_OP_Medium;
        private String str4 = Resources.PID_OP_High;
        private String str5 = Resources.PID_OP_Off;
        private String str6 = Resources.PID_OP_On;
        private String str7 = Resources.PID_OP_12_Hour;
        private String str8 = Resources.PID_OP_24_Hour;
        private String str9 = Resources.PID_OP_M_D_Y;
        private String strA = Resources.PID_OP_D_M_Y;
        private String strB = Resources.PID_OP_Y_M_D;
        private String strC = Resources.PID_OP_1_Min;
        private String strD = Resources.PID_OP_5_Mins;
        private String strE = Resources.PID_OP_10_Mins;
        private String strF = Resources.PID_OP_Unlocked_2;
        private String strG = Resources.PID_OP_Locked_2;
        private String strH = Resources.PID_OP_Disabled;

        //Balance module choices
        private String strI = Resources.PID_OP_Single;
        private String strJ = Resources.PID_OP_Dual;
        private String strK = Resources.PID_OP_Automatic;
        private String strL = Resources.PID_OP_Manual;

        /// <summary>
        /// A level from 1 to 4 reads as Low, 5 to 7 as Medium and 8 to 10 as High. The top value
        /// equals MAX_SOUND_LEVEL.
        /// </summary>
        public static SetupTextSelector[] OffLowMediumHigh = new SetupTextSelector[]
        {
            new SetupTextSelector (0, "PID_OP_Off"),
            new SetupTextSelector (4, "PID_OP_Low"),
            new SetupTextSelector (7, "PID_OP_Medium"),
            new SetupTextSelector (10, "PID_OP_High")
		};

		/// <summary>
		/// These are the same labels on a smaller scale: 1 is Low, 2 to 4 Medium and 5 to 7 High.
		/// </summary>
		public static SetupTextSelector[] LampOffLowMediumHigh = new SetupTextSelector[]
		{
			new SetupTextSelector (0, "PID_OP_Off"),
			new SetupTextSelector (1, "PID_OP_Low"),
			new SetupTextSelector (4, "PID_OP_Medium"),
			new SetupTextSelector (7, "PID_OP_High")
		};

		public static SetupTextSelector[] LowMediumHigh = new SetupTextSelector[]
		{
			new SetupTextSelector (0, "PID_OP_Low"),
			new SetupTextSelector (1, "PID_OP_Medium"),
			new SetupTextSelector (2, "PID_OP_High")
		};

        public static SetupTextSelector[] OnOff = new SetupTextSelector[]
        {
            new SetupTextSelector (0, "PID_OP_Off"),
            new SetupTextSelector (1, "PID_OP_On")
        };

        public static SetupTextSelector[] TimeFormat = new SetupTextSelector[]
        {
            new SetupTextSelector (0, "PID_OP_12_Hour"),
            new SetupTextSelector (1, "PID_OP_24_Hour")
        };

        public static SetupTextSelector[] DateFormat = new SetupTextSelector[]
        {
            new SetupTextSelector (0, "PID_OP_M_D_Y"),
            new SetupTextSelector (1, "PID_OP_D_M_Y"),
            new SetupTextSelector (2, "PID_OP_Y_M_D")
        };

        /// <summary>
        /// A value that falls between entries rounds up, so 5 shows the 10 Mins text.
        /// </summary>
        public static SetupTextSelector[] AutoShutoff = new SetupTextSelector[]
        {
            new SetupTextSelector (0, "PID_OP_Off"),
            new SetupTextSelector (2, "PID_OP_2_Mins"),
            new SetupTextSelector (10, "PID_OP_10_Mins"),
            new SetupTextSelector (30, "PID_OP_30_Mins")
        };

        public static SetupTextSelector[] ModeAccess = new SetupTextSelector[]
        {
			new SetupTextSelector(0, "PID_OP_Unlocked_2"),
			new SetupTextSelector(1, "PID_OP_Locked_2"),
			new SetupTextSelector(2, "PID_OP_Disabled")
        };

        public static SetupTextSelector[] SingleDual = new SetupTextSelector[]
        {
            new SetupTextSelector(0, "PID_OP_Single"),
            new SetupTextSelector(1, "PID_OP_Dual")
        };

        public static SetupTextSelector[] DualOff = new SetupTextSelector[]
        {
            new SetupTextSelector(0, "PID_OP_Off"),
            new SetupTextSelector(1, "PID_OP_Dual")
        };

        public static SetupTextSelector[] AutomaticManual = new SetupTextSelector[]
        {
			new SetupTextSelector(0, "PID_OP_Manual"),
			new SetupTextSelector(1, "PID_OP_Automatic")
        };

	}
}
