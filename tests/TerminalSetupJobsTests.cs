using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Jalbevio.Development.UIApplication;
using Jalbevio.Development.UIEngine;
using Xunit;
using T = Jalbevio.Tests.TerminalSession;

namespace Jalbevio.Tests
{
    /// <summary>
    /// The setup button's jobs through the terminal's window (TerminalSession): language, user
    /// settings, system info and, as ADMIN, users, date and time, mode access and instrument
    /// buttons; checked by what the window shows, what reaches the stand-in instrument and what
    /// is stored.
    /// </summary>
    public class TerminalSetupJobsTests : IDisposable
    {
        /// <summary>
        /// Reading T.Pipette runs TerminalSession's static constructor before anything else here.
        /// The count taken now is the mark from which Sent starts, so requests sent before this
        /// test never show up in its results.
        /// </summary>
        int _seen = T.Pipette.Requests.Count;    // starts the session first
        static UserManager Um { get { return UserManager.Instance; } }

        /// <summary>
        /// Returns the shared settings to the state the other tests expect: both modes unlocked,
        /// the left aspirate button on, and auto shutoff at 0. The settings are saved through
        /// UpdateAll before the terminal visits setup and comes back.
        /// </summary>
        public void Dispose()
        {
            Home();
            TerminalSystemData tsd = TerminalSystemData.Instance;
            tsd.basicModeAccess = tsd.advancedModeAccess = TextSelectors.ACCESS_UNLOCKED;
            tsd.InstLeftAspButtonOn = true;
            tsd.UpdateAll();
            TerminalUserData.Instance.TermAutoShutOff = 0;
            TerminalUserData.Instance.UpdateAll();
            T.Press("BT_SETUP");    // on return the mode buttons follow the access settings
            T.Press("SK_LEFT", 1);
        }

        /// <summary>Brings the terminal to the Basic mode screen with ADMIN logged in.</summary>
        static void Home()
        {
            // Each pass moves at most one screen toward Basic, with ADMIN logged in. After 30
            // passes without getting there, the Assert below fails.
            for (int i = 0; i < 30; i++)
            {
                string s = T.Screen;
                // Being on the Basic screen is not enough; the active user must also be ADMIN.
                bool admin = Um.LoginValid() && Um.GetActiveUsername() == UserManager.ADMIN_NAME;
                if (s == "Basic" && admin)
                    return;
                // On Login, touch ADMIN's row. Logout and SetupLanguage are left with SK_LEFT,
                // editors and Confirm with SK_RIGHT, and setup pages with BT_CLOSE. Basic with
                // another user presses MS_7, which the tests use to reach the logout path. Any
                // other screen presses MS_1.
                if (s == "Login")
                    T.Touch(UserRow(UserManager.ADMIN_NAME));
                else if (s == "Logout" || s == "SetupLanguage")
                    T.Press("SK_LEFT");
                else if (s == "TextEdit" || s == "NumericTextEdit" || s == "Confirm")
                    T.Press("SK_RIGHT");
                else if (s.StartsWith("Setup") || s == "SystemInfo")
                    T.Press("BT_CLOSE");
                else
                    T.Press(s == "Basic" ? "MS_7" : "MS_1");
                // Waits up to 3 s for the screen id to change, so the next pass acts on the new
                // screen. If it does not change, the same step is simply tried again.
                T.Pump(() => T.Screen != s, 3);
            }
            Assert.Equal("Basic", T.Screen);
        }

        /// <summary>Presses the setup button as ADMIN and touches the given rows of the menus.</summary>
        static void Setup(string screen, params int[] rows)
        {
            // The rows are touched in order, one per menu level, waiting for each screen change.
            // For example, ("SetupDateTime", 3, 1) touches row 3 of the setup menu and then row 1
            // of the next menu.
            Home();
            T.Press("BT_SETUP");
            foreach (int row in rows)
            {
                string s = T.Screen;
                T.Touch(row);
                T.Pump(() => T.Screen != s, 3);
            }
            Assert.Equal(screen, T.Screen);
        }

        /// <summary>Taps a row and waits for the page to act on it.</summary>
        static void Tap(int row)
        {
            // Waits 0.8 s instead of Touch's default 0.5 s, so the page has acted before the test
            // reads it.
            T.Touch(row, 0.8);
        }

        /// <summary>Types on the shown keyboard ("KB_") or keypad ("KP_"), then Enter.</summary>
        static void Type(string text, string keys)
        {
            // Each character becomes a command id by appending it to the prefix, e.g. "KP_1" or
            // "KB_B". Enter is always "KP_ENT", even on the keyboard.
            foreach (char c in text)
                T.Press(keys + c, 0.1);
            T.Press("KP_ENT", 1.5);
        }

        /// <summary>
        /// Returns the user's index in the user manager plus one; row touches and Row both use this
        /// offset. First throws if no user has that name.
        /// </summary>
        static int UserRow(string name)
        {
            return Enumerable.Range(0, Um.UserCount()).First(u => Um.GetUsername(u) == name) + 1;
        }

        static IEnumerable<Control> Shown(Control c)
        {
            // Walks the control tree depth first, yielding each visible control before its visible
            // children. A hidden control hides its whole subtree.
            return c.Controls.Cast<Control>().Where(x => x.Visible).SelectMany(x => new[] { x }.Concat(Shown(x)));
        }

        /// <summary>Label and value of a row of the shown list.</summary>
        static string Row(int i)
        {
            // The rows live in the first child of the first visible SetupListPanel. In each row,
            // control 0 is the label and control 2 the value, so the result reads like "Auto
            // Shutoff=2 Mins", or "=BEN" when the label is empty.
            Control row = Shown(T.Window).OfType<SetupListPanel>().First().Controls[0].Controls[i];
            return row.Controls[0].Text + "=" + row.Controls[2].Text;
        }

        static string Body()
        {
            return Shown(T.Window).OfType<MessagePanel>().First().MsgBodyFront;
        }

        /// <summary>The IM methods (with arguments) the instrument received since the last call.</summary>
        string[] Sent()
        {
            // The copy is taken under a lock on the list, so it matches other code that locks the
            // same list.
            string[] all;
            lock (T.Pipette.Requests) all = T.Pipette.Requests.ToArray();
            // Keeps only the new "CIM" requests and drops everything up to and including the first
            // comma. A request with no comma is kept whole, because IndexOf gives -1 and the
            // substring starts at 0.
            string[] sent = all.Skip(_seen).Where(r => r.StartsWith("CIM")).Select(r => r.Substring(r.IndexOf(',') + 1)).ToArray();
            // Moves the mark forward, so a bare Sent() call just discards everything received so
            // far.
            _seen = all.Length;
            return sent;
        }

        [Fact]
        public void LanguageChoiceIsAppliedAndKeptForTheUser()
        {
            // Row 0 of the setup menu opens language setup. Row 4 sets zh-CHS, then row 1 sets de.
            Setup("SetupLanguage", 0);
            Tap(4);
            Assert.Equal("zh-CHS", CultureInfo.CurrentUICulture.Name);
            Tap(1);
            Assert.Equal("de", CultureInfo.CurrentUICulture.Name);
            Assert.Equal("=✓ German", Row(1));
            Assert.Equal("=Chinese", Row(4));
            // Resources.resx holds English only, so German falls back to it.
            Assert.Equal("Language Setup", Shown(T.Window).OfType<SetupListPanel>().First().Title);
            Assert.Equal(1u, TerminalSystemData.Instance.DefaultLanguageCode);   // an admin's choice is the default too

            // Logging in again applies the language kept for the user.
            Home();
            // The culture is reset to English before logging out and back in, so the German seen
            // afterwards must come from the setting stored for the user.
            CultureInfo.CurrentUICulture = new CultureInfo("en");
            T.Press("MS_7");
            Home();
            Assert.Equal("de", CultureInfo.CurrentUICulture.Name);

            Setup("SetupLanguage", 0);
            // Row 0 brings back English, so later tests read English text.
            Tap(0);
            Assert.Equal("en", CultureInfo.CurrentUICulture.Name);
        }

        [Fact]
        public void UserSettingsChangeOnTheSecondTapAndReachTheInstrumentAndTheUsersFile()
        {
            // Fixed starting values make each row's value after exactly one change predictable.
            TerminalUserData tud = TerminalUserData.Instance;
            tud.TermAutoShutOff = 0;
            tud.RemoteBrightness = tud.RemoteSoundLevel = tud.TermDisplayBrightness = tud.TermSoundLevel = 2;
            tud.InstLightingLevel = 1;
            Setup("SetupGeneral", 1);
            // Drops the requests sent while opening the page, so the check below sees only the
            // ones the taps caused.
            Sent();
            for (int row = 0; row < 6; row++)
            {
                Tap(row);    // the first tap only selects the row
                Tap(row);
            }
            Assert.Equal(new[] { "Auto Shutoff=2 Mins", "Instrument Brightness=Low", "Instrument Sound=Medium",
                                 "Instrument Lighting=Medium", "Terminal Brightness=Low", "Terminal Sound=Medium" },
                         Enumerable.Range(0, 6).Select(Row));
            string[] sent = Sent();
            Assert.Contains("LCD_BacklightLevel,3,0", sent);
            Assert.Contains("UI_PlaySound,12,1,7", sent);
            Assert.Contains("UI_SetLeds,4", sent);
            // The users file is read only after SK_LEFT has left the page.
            T.Press("SK_LEFT");
            string file = File.ReadAllText(Path.Combine(T.DataPath, "PTUsers", "ADMIN", "PTUser_Settings_ADMIN.dat"));
            Assert.Contains("terminal.autoShutoff=2", file);
            Assert.Contains("remote.soundLevel=7", file);
        }

        [Fact]
        public void SystemInfoShowsSerialNumberAndVersions()
        {
            Setup("SystemInfo", 2);
            Assert.Contains("Serial Number: 123456789\nFirmware Version: 1.0.4.1968\nTerminal Version: 1.0.4.1968", Body());
            T.Press("SK_LEFT");
            Assert.Equal("SetupMain", T.Screen);
        }

        [Fact]
        public void AdminAddsAUserWhoChangesThePasswordAtTheFirstLoginThenRemovesTheUser()
        {
            // Removes a BEN left over from an earlier run, since adding BEN again would hit
            // "already exists".
            Um.DeleteUser("BEN", true);
            Setup("SetupUsers", 3, 0);
            T.Press("SK_RIGHT");    // Add
            // An empty name and the existing name ADMIN are both rejected with a message. SK_RIGHT
            // is pressed before the next name is typed.
            Type("", "KB_");
            Assert.Contains("User name is invalid", Body());
            T.Press("SK_RIGHT");
            Type("ADMIN", "KB_");
            Assert.Contains("ADMIN already exists", Body());
            T.Press("SK_RIGHT");
            Type("BEN", "KB_");
            Assert.Equal("=BEN", Row(UserRow("BEN")));
            Tap(UserRow("BEN"));
            T.Press("SK_RIGHT");    // Set Password
            Type("12", "KB_");
            T.Press("SK_LEFT");

            Home();
            // MS_7 from Basic, then SK_LEFT with 3 s to settle, leads to the Login list where
            // BEN's row is touched.
            T.Press("MS_7");
            T.Press("SK_LEFT", 3);
            T.Touch(UserRow("BEN"));
            Type("12", "KB_");
            Assert.Equal("Confirm", T.Screen);    // first login: change the password?
            // SK_LEFT chooses to change the password, and the new one, "34", is typed twice.
            T.Press("SK_LEFT");
            Type("34", "KB_");
            Type("34", "KB_");
            T.Press("SK_RIGHT");
            // After the change, the old password "12" no longer logs in and the new one does.
            Type("12", "KB_");
            Assert.False(Um.LoginValid());
            Type("34", "KB_");
            Assert.True(Um.LoginValid() && Um.GetActiveUsername() == "BEN");

            Setup("SetupUsers", 3, 0);
            Tap(UserRow("BEN"));
            T.Press("SK_LEFT");    // Delete, then confirm
            T.Press("SK_LEFT");
            Assert.False(Um.IsValidUserID("BEN"));
            // Reads one row more than the user count, because the rows are offset by one from user
            // indexes.
            Assert.DoesNotContain("=BEN", Enumerable.Range(0, Um.UserCount() + 1).Select(Row));
        }

        [Fact]
        public void DateAndTimeEnteredGoToSetLocalTimeAndTheFormatsToTheInstrument()
        {
            // GetTempFileName creates the file, so it is deleted here. Its reappearance with two
            // lines then shows that both SetLocalTime calls were recorded.
            string record = Path.GetTempFileName();
            File.Delete(record);
            Environment.SetEnvironmentVariable("SETLOCALTIME_RECORD", record);
            TerminalSystemData tsd = TerminalSystemData.Instance;
            tsd.DateFormat = TextSelectors.DATE_MDY_FORMAT;
            int timeFormat = tsd.TimeFormat;
            Setup("SetupDateTime", 3, 1);
            Tap(0);
            // With the MDY format set above, "143000" is 14:30:00 and "03152027" is 15 March 2027.
            // The first record keeps today's date, and the second record's time is not checked.
            Type("143000", "KP_");
            Tap(1);
            Type("03152027", "KP_");
            Assert.True(T.Pump(() => File.Exists(record) && File.ReadAllLines(record).Length == 2, 10));
            string[] set = File.ReadAllLines(record);
            File.Delete(record);
            Assert.Equal("SetLocalTime " + DateTime.Now.ToString("yyyy-MM-dd") + " 14:30:00", set[0]);
            Assert.StartsWith("SetLocalTime 2027-03-15 ", set[1]);

            // Each row is tapped twice, select then change: row 2 flips the time format and row 3
            // moves the date format from MDY to DMY.
            Tap(2);
            Tap(2);
            Tap(3);
            Tap(3);
            Sent();
            T.Press("SK_LEFT");
            Assert.Equal(1 - timeFormat, tsd.TimeFormat);
            Assert.Contains("UI_SetTimeDispFmt," + (1 - timeFormat), Sent());
            Assert.Equal(TextSelectors.DATE_DMY_FORMAT.ToString(), T.Pipette.GetValue("usr.dateFmt"));
            // Only the time format is put back; DateFormat is set explicitly at the start of this
            // test.
            tsd.TimeFormat = timeFormat;
            tsd.UpdateAll();
        }

        [Fact]
        public void LockedModeShowsTheLockAndCannotBeEditedAndADisabledModesButtonIsOff()
        {
            Setup("SetupModeAccess", 3, 2);
            // Row 0 is changed once, to Locked. Row 1 is selected and then changed twice, to
            // Disabled.
            Tap(0);
            Tap(0);
            Tap(1);
            Tap(1);
            Tap(1);
            Assert.Equal("Basic=Locked", Row(0));
            Assert.Equal("Advanced=Disabled", Row(1));
            Home();
            Assert.False(Shown(T.Window).OfType<Button>().First(b => b.Text == "advancedicon").Enabled);
            Assert.True(Shown(T.Window).OfType<Button>().First(b => b.Text == "multiicon").Enabled);
            Assert.Equal(MainFrame.ICON_LOCK_BLUE_IMGFILE, T.Window.TitleIconURI);
            // Touching row 0 on Basic opens no editor, because Basic mode is locked.
            T.Touch(0);
            Assert.Equal("Basic", T.Screen);    // no editor
        }

        [Fact]
        public void InstrumentButtonTurnedOffNoLongerAspirates()
        {
            Setup("SetupInstButtons", 3, 3);
            Tap(0);
            Tap(0);
            Assert.Equal("Left Aspirate Button=Off", Row(0));
            Home();
            int programMs = T.Pipette.ProgramMs;
            // A short program time lets the right button's program finish and the terminal return
            // to Basic within the 5 s wait. The time is restored at the end.
            T.Pipette.ProgramMs = 100;
            Sent();
            // The left aspirate press must not start a program, while the right one, still on,
            // must.
            T.Pipette.PressButtons((int)UIEventCode.BT_RMT_LEFT_ASP_DOWN, (int)UIEventCode.BT_RMT_LEFT_ASP_UP);
            T.Run(1);
            Assert.DoesNotContain(Sent(), r => r.StartsWith("PE_ExecuteProgram"));
            T.Pipette.PressButtons((int)UIEventCode.BT_RMT_RIGHT_ASP_DOWN, (int)UIEventCode.BT_RMT_RIGHT_ASP_UP);
            T.Run(1);
            Assert.Contains(Sent(), r => r.StartsWith("PE_ExecuteProgram"));
            Assert.True(T.Pump(() => T.Screen == "Basic", 5));
            T.Pipette.ProgramMs = programMs;
        }
    }
}
