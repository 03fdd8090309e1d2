/*
 * Shows and edits the terminal clock and its display formats through a time row, a date row, and
 * two rows that cycle the time and date formats held in TerminalSystemData. Choosing time or date
 * opens the shared numeric editor, whose callback decodes the entered text and launches a utility
 * found beside the running assembly, passing year, month, day, hour, minute and second as
 * arguments. A format row changes only on a repeated selection and then refreshes the texts it
 * affects. On exit the formats are saved and pushed to the remote settings and display.
 */
using System;
using System.Threading;
using System.Diagnostics;
using System.Windows.Forms;

using Jalbevio.Development.UIEngine;
using Jalbevio.Development.UIApplication.Properties;

using Jalbevio.Development.E4Remote;


namespace Jalbevio.Development.UIApplication
{
	public class UicSetupDateTime : SetupSelectorBase
	{
		public const string ModuleID = "SetupDateTime";

		/// <summary>
		/// This name is resolved against the folder of the executing assembly, not the working
		/// directory.
		/// </summary>
		private const string SETLOCALTIMEUTIL = "SetLocalTime.exe";

		private string title = Resources.PID_MT_DATE_TIME_SETUP;

		private PipetteDataProxy _pdp;
		private SetupData _usd;
		private TerminalSystemData _tsd;

		private UicNumericTextEdit numericEditor;

		private SetupElementDef usTimeDispFormat;
		private SetupElementDef usDateFormat;
		private SetupElementDef setupDate;
		private SetupElementDef setupTime;

		protected override void Entry()
		{
			base.Entry ();

			// HandleSelection rows 0 and 1 call into this editor, so it must be fetched here
			// before any selection.
			numericEditor = (UicNumericTextEdit)_uie.GetComponentById("NumericTextEdit");

			// -1 matches no row index, which clears any selection remembered from an earlier
			// visit.
			_lastSelection = -1;
		}

		public UicSetupDateTime() : base("SetupDateTime", "PID_MT_DATE_TIME_SETUP")
		{
			_pdp = PipetteDataProxy.Instance;
			_tsd = TerminalSystemData.Instance;
			_usd = _pdp.SetupData;
		}

		/// <summary>
		/// Any format code other than 24-hour gives the 12-hour form with the AM/PM designator, so
		/// 14:05:09 becomes 02:05:09 PM.
		/// </summary>
		public static string GetCurrentTimeStr ()
		{
			TerminalSystemData usd = TerminalSystemData.Instance;

			string currentStr;
			if (usd.TimeFormat == TextSelectors.TIME_24HR_FORMAT) 
			{
				currentStr = System.DateTime.Now.ToString ("HH:mm:ss");
			} 
			else 
			{
				currentStr = System.DateTime.Now.ToString ("hh:mm:ss tt");
			}

			return currentStr;
		}

		/// <summary>
		/// Unknown codes fall through to year-first. In .NET format strings the slash is the
		/// culture's date separator, so it may print as another character.
		/// </summary>
		public static string GetCurrentDateStr ()
		{
			TerminalSystemData usd = TerminalSystemData.Instance;

			string currentStr;
			switch (usd.DateFormat)
			{
				case 0:  // MD/Y
					currentStr = System.DateTime.Now.ToString ("MM/dd/yyyy");
					break;
				
				case 1:  // DM/Y
				{
					currentStr = System.DateTime.Now.ToString ("dd/MM/yyyy");
					break;
				}

				case 2:  // Y/MD
				default:
					currentStr = System.DateTime.Now.ToString("yyyy/MM/dd");
					break;
			}

			return currentStr;
		}

		/// <summary>
		/// Row order fixes the indices 0 to 3 handled in HandleSelection. The time and date texts
		/// are snapshots taken when the list loads.
		/// </summary>
		protected override void LoadSetupElements()
		{
			setupTime = new SetupElementDef(Resources.PID_LB_Time, "", GetCurrentTimeStr(), FormatCode.TEXT, null);
			_slf.AddElement(setupTime);

			setupDate = new SetupElementDef(Resources.PID_LB_Date, "", GetCurrentDateStr(), FormatCode.TEXT, null);
			_slf.AddElement(setupDate);

			string str = TextSelectors.GetStringForValue(TextSelectors.TimeFormat, _tsd.TimeFormat);
			usTimeDispFormat = new SetupElementDef(Resources.PID_HE_Time_Display, "", str, FormatCode.TEXT, null);
			_slf.AddElement(usTimeDispFormat);

			str = TextSelectors.GetStringForValue(TextSelectors.DateFormat, _tsd.DateFormat);
			usDateFormat = new SetupElementDef(Resources.PID_HE_Date_Format, "", str, FormatCode.TEXT, null);
			_slf.AddElement(usDateFormat);
		}

		/// <summary>
		/// Starts the program through the shell with the runas verb, which asks Windows to run it
		/// elevated, in a hidden window, and does not wait for it. Returns false only if starting
		/// throws. A missing file skips the launch and still returns true.
		/// </summary>
		private bool ExecArgFile(string execPath, string execArgs)
		{
			bool executeCommandResult = true;
			
			//check for the existence of the main executable, if missing abort.
			if ( System.IO.File.Exists(execPath) )
			{
				ProcessStartInfo info = new ProcessStartInfo(execPath);
				
				info.Arguments = execArgs;
				info.UseShellExecute = true;
				info.Verb = "runas";
				info.WindowStyle = ProcessWindowStyle.Hidden;
				
				try
				{
					Process.Start(info);
				}
				catch (Exception ex)
				{
					MessageBox.Show("Set Time Process failed! - " + ex.ToString() );
					executeCommandResult = false;
				}	
			}
			
			return executeCommandResult;
		}

		public void SetTime(string timeStr)
		{
			int hour = 0;
			int min = 0;
			int sec = 0;

			if ( EditDefTimeText.DecodeTimeStr(timeStr, ref hour, ref min, ref sec) )
			{
				System.DateTime current = System.DateTime.Now;
				
				// Today's date is kept and only the time is replaced. Numbers are not padded, so
				// month 7, day 3 and a time of 9:05:00 give "Y 7 3 9 5 0".
				string argsString = current.Year.ToString() 
					+ " " + current.Month.ToString() 
					+ " " + current.Day.ToString() 
					+ " " + hour.ToString()
					+ " " + min.ToString()
					+ " " + sec.ToString();
				
				string exeDirectory = System.IO.Path.GetDirectoryName (System.Reflection.Assembly.GetExecutingAssembly ().Location);
				this.ExecArgFile (System.IO.Path.Combine (exeDirectory, UicSetupDateTime.SETLOCALTIMEUTIL), argsString);

				// The launched process is not awaited; this blocks the calling thread for one
				// second before returning.
				System.Threading.Thread.Sleep (1000);
			}
		}

		public void SetDate(string dateStr)
		{
			int year = 0;
			int month = 0;
			int day = 0;
			
			// The entered text is decoded with the current date format code, so it must follow the
			// order that format shows.
			if ( EditDefDateText.DecodeDateStr(dateStr, ref year, ref month, ref day, _tsd.DateFormat) )
			{
				System.DateTime current = System.DateTime.Now;
				
				// Here the date is replaced and the current time of day is kept.
				string argsString = year.ToString() 
					+ " " + month.ToString() 
					+ " " + day.ToString() 
					+ " " + current.Hour.ToString()
					+ " " + current.Minute.ToString()
					+ " " + current.Second.ToString();
				
				string exeDirectory = System.IO.Path.GetDirectoryName (System.Reflection.Assembly.GetExecutingAssembly ().Location);
				this.ExecArgFile (System.IO.Path.Combine (exeDirectory, UicSetupDateTime.SETLOCALTIMEUTIL), argsString);

				System.Threading.Thread.Sleep (1000);
			}
		}

		protected override bool HandleSelection(int selection)
		{
			switch (selection)
			{
				case 0:  // Time
				{
					// The editor is always seeded with a 24-hour string, whatever the display
					// format.
					string currentStr = System.DateTime.Now.ToString ("HH:mm:ss");
					numericEditor.InvokeEditTimeText (Resources.PID_LB_Time, currentStr, new EditStringCallback (SetTime));
					break;
				}

				case 1:  // Date
				{
					string currentStr = UicSetupDateTime.GetCurrentDateStr ();
					numericEditor.InvokeEditDateText (Resources.PID_LB_Date, currentStr, _tsd.DateFormat, new EditStringCallback (SetDate));
					break;
				}

				case 2:  // Time Display
				{
					// The format changes only when IsRepeat(selection) is true. Otherwise nothing
					// changes and the list is just redrawn.
					if (IsRepeat(selection))
					{
						// Cycles 0, 1 and back to 0. The time row is refreshed because its text
						// depends on this format.
						_tsd.TimeFormat = (byte)TextSelectors.GetNextIntValue (TextSelectors.TimeFormat, _tsd.TimeFormat);

						usTimeDispFormat._dataRef = TextSelectors.GetStringForValue (TextSelectors.TimeFormat, _tsd.TimeFormat);
						setupTime._dataRef = UicSetupDateTime.GetCurrentTimeStr ();
					}
					break;
				}

				case 3:  // Date Format
				{
					if (IsRepeat (selection))
					{
						// Cycles 0, 1, 2 and back to 0, then re-renders the date row in the new
						// order.
						_tsd.DateFormat = (byte)TextSelectors.GetNextIntValue (TextSelectors.DateFormat, _tsd.DateFormat);

						usDateFormat._dataRef = TextSelectors.GetStringForValue (TextSelectors.DateFormat, _tsd.DateFormat);
						setupDate._dataRef = UicSetupDateTime.GetCurrentDateStr ();
					}
					break;
				}
			}

			// The list is redrawn after every selection, including ones that changed nothing.
			_slf.DisplayAll();

			return true;
		}

		protected override void Exit()
		{
			base.Exit ();

			// Saving happens after base.Exit. The new formats are then sent on to the remote
			// settings, the remote display and user time sync.
			_tsd.UpdateAll ();
			TerminalSettings.Instance.UpdateRemoteSystemSettings ();

			RemoteDisplayProxy.Instance.UpdateTimeDataFormat ();
			UserManager.Instance.SyncRemoteTimeAndDate ();
		}
	}
}
