using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using Jalbevio.Development.UIApplication;
using Jalbevio.Development.UIEngine;
using Jalbevio.Stubs;
using Xunit;
using T = Jalbevio.Tests.TerminalSession;

namespace Jalbevio.Tests
{
    /// <summary>
    /// The service jobs (backup, restore, upgrades, diagnostics, tip load positions, factory
    /// reset) and the shutdowns through the terminal's window (TerminalSession), with the
    /// removable drive's folder T.Drive; checked by the drive, what reaches the stand-in
    /// instrument and the window's ExitApplication.
    /// </summary>
    public class TerminalServiceJobsTests : IDisposable
    {
        int _seen = T.Pipette.Requests.Count;    // starts the session first
        ExitRecorder _exits = new ExitRecorder();
        static UserManager Um { get { return UserManager.Instance; } }

        public void Dispose()
        {
            MainFrame.Instance.SetViewModel(T.Window);
            T.Pipette.SetValue("di.events", "128");
            TerminalUserData.Instance.TermAutoShutOff = 0;
            Home();
        }

        /// <summary>
        /// Stands between the terminal and its window: counts ExitApplication and ShutdownSystem,
        /// which would end the session's process, and passes every other call to the window.
        /// </summary>
        class ExitRecorder : RealProxy
        {
            public int Count;

            public ExitRecorder() : base(typeof(IMainViewModel))
            {
                MainFrame.Instance.SetViewModel((IMainViewModel)GetTransparentProxy());
            }

            public override IMessage Invoke(IMessage msg)
            {
                IMethodCallMessage call = (IMethodCallMessage)msg;
                object ret = null;
                if (call.MethodName == "ExitApplication" || call.MethodName == "ShutdownSystem")
                    Count++;
                else
                    ret = call.MethodBase.Invoke(T.Window, call.Args);
                return new ReturnMessage(ret, null, 0, call.LogicalCallContext, call);
            }
        }

        /// <summary>Brings the terminal to the Basic mode screen with ADMIN logged in.</summary>
        static void Home()
        {
            for (int i = 0; i < 30 && !(T.Screen == "Basic" && Um.AdminActive()); i++)
            {
                string s = T.Screen;
                if (s == "Login")
                    T.Touch(Enumerable.Range(0, Um.UserCount()).First(u => Um.GetUsername(u) == UserManager.ADMIN_NAME) + 1);
                else if (s == "SetupLanguage" || s == "Logout")
                    T.Press("SK_LEFT");
                else if (s.StartsWith("Setup") || s.StartsWith("Uic"))
                    T.Press("BT_CLOSE");
                else if (s != "Basic" && T.Window.SKRightOn)
                    T.Press("SK_RIGHT");     // cancel or continue a popup
                else
                    T.Press(s == "Basic" ? "MS_7" : "MS_1");
                T.Pump(() => T.Screen != s, 3);
            }
            Assert.Equal("Basic", T.Screen);
        }

        /// <summary>Opens Setup, Admin Settings, Service and the given row of the service menu.</summary>
        static void Service(int row, string screen)
        {
            Home();
            T.Press("BT_SETUP");
            foreach (int r in new[] { 3, 4, row })
            {
                string s = T.Screen;
                T.Touch(r);
                T.Pump(() => T.Screen != s, 3);
            }
            Assert.Equal(screen, T.Screen);
        }

        /// <summary>Presses a key and runs the terminal until the given screen shows.</summary>
        static void Press(string key, string screen, double seconds = 5)
        {
            T.Press(key);
            Assert.True(T.Pump(() => T.Screen == screen, seconds), key + " led to " + T.Screen + ", not " + screen);
        }

        /// <summary>The panel of the given type that the window shows.</summary>
        static TPanel Shown<TPanel>()
        {
            Func<Control, IEnumerable<Control>> shown = null;
            shown = c => c.Controls.Cast<Control>().Where(x => x.Visible).SelectMany(x => new[] { x }.Concat(shown(x)));
            return shown(T.Window).OfType<TPanel>().FirstOrDefault();
        }

        /// <summary>The IM methods (with arguments) the instrument received since the last call.</summary>
        string Sent()
        {
            string[] all;
            lock (T.Pipette.Requests) all = T.Pipette.Requests.ToArray();
            string sent = string.Join("|", all.Skip(_seen).Where(r => r.StartsWith("CIM")).Select(r => r.Substring(r.IndexOf(',') + 1)));
            _seen = all.Length;
            return sent;
        }

        [Fact]
        public void BackupGoesToTheDriveAndRestoreBringsItBack()
        {
            TerminalSystemData tsd = TerminalSystemData.Instance;
            TerminalUserData tud = TerminalUserData.Instance;
            int timeFormat = tsd.TimeFormat, lighting = tud.InstLightingLevel;
            Service(1, "Backup");
            Press("SK_LEFT", "EditComp");
            foreach (char c in "LAB1")
                T.Press("KB_" + c, 0.1);
            Press("SK_LEFT", "PromptComp");
            Assert.True(File.Exists(Path.Combine(T.Drive, "LAB1.rtb")));
            Press("SK_RIGHT", "UicSetupService");

            tsd.TimeFormat = 1 - timeFormat;
            tsd.UpdateAll();
            tud.InstLightingLevel = lighting + 1;
            tud.UpdateAll();
            Service(2, "Restore");
            Press("SK_LEFT", "ListSelector");
            T.Touch(1);
            Assert.True(T.Pump(() => T.Screen == "PromptComp", 5));
            Assert.Contains("Restore completed", Shown<MessagePanel>().MsgBodyFront);
            Assert.Equal(timeFormat, tsd.TimeFormat);   // the system settings and the users' files
            Assert.Equal(lighting, TerminalUserData.Instance.InstLightingLevel);

            File.WriteAllText(Path.Combine(T.Drive, "LAB1.rtb"), "not a zip");   // a failed restore puts the data back
            Service(2, "Restore");
            Press("SK_LEFT", "ListSelector");
            T.Touch(1);
            Assert.True(T.Pump(() => T.Screen == "PromptComp", 5));
            Assert.Contains("Restore failed", Shown<MessagePanel>().MsgBodyFront);
            Assert.True(File.Exists(Path.Combine(TerminalSettings.Instance.GetApplicationFilePath(), "PTSystemData.dat")));
        }

        /// <summary>Clicks the terminal program's window (at 0,0, above the session's) at a point.</summary>
        static void Click(int x, int y)
        {
            using (Process xdotool = Process.Start("xdotool", "mousemove " + x + " " + y + " click 1"))
                xdotool.WaitForExit();
            Thread.Sleep(1500);
        }

        /// <summary>
        /// The upgrades end the program, so each runs in the terminal program itself (its installer
        /// is beside it), on the session's instrument and data, clicked as a user would: login,
        /// Setup, Admin Settings, Service, the upgrade, Continue and the setup file listed.
        /// </summary>
        [Fact]
        public void UpgradesStartTheInstallerWithTheSetupChosenOnTheDrive()
        {
            string record = Path.Combine(T.Drive, "installer.txt");
            File.WriteAllText(Path.Combine(T.Drive, "JalbevioPipetteTerminalSetup_1.0.5.2000.exe"), "");
            File.WriteAllText(Path.Combine(T.Drive, "JalbevioBST96UpgradeSetup_1.0.5.1999.exe"), "");
            int admin = Enumerable.Range(0, Um.UserCount()).First(u => Um.GetUsername(u) == UserManager.ADMIN_NAME) + 1;
            foreach (int row in new[] { 3, 4 })
            {
                Sent();
                string output = null;
                Task<int> run = Task.Run(() => Repo.Run(Repo.ProgramPath("008_JalbevioDevelopmentUIApplication", "PipetteTerminal.exe"), "",
                    out output, "JALBEVIO_RAP_ENDPOINT", "127.0.0.1:" + T.Pipette.Port, "PTINSTALLER_RECORD", record, "TMPDIR", T.Drive));
                string shown = "";
                for (int i = 0; i < 300 && !shown.Contains("UI_PromptBM,"); i++, Thread.Sleep(100))
                    shown += Sent();
                // the login list, or on a first start the language page (Done)
                foreach (int[] xy in new[] { shown.Contains("UI_PromptBM,login") ? new[] { 570, 167 + 34 * admin } : new[] { 234, 648 }, new[] { 964, 117 }, new[] { 570, 269 }, new[] { 570, 303 },
                         new[] { 570, 167 + 34 * row }, new[] { 234, 648 }, new[] { 570, 201 } })
                    Click(xy[0], xy[1]);
                Assert.True(run.Wait(20000), "the terminal did not close");
                Assert.Equal(0, run.Result);
            }
            // The program wrote its own data (a first start makes a new admin password hash); the session's goes back.
            TerminalSystemData.Instance.UpdateAll(true);
            TerminalUserData.Instance.UpdateAll(true);
            string[] runs = File.ReadAllLines(record);
            Assert.Equal(2, runs.Length);
            Assert.Contains("JalbevioPipetteTerminalSetup_1.0.5.2000.exe] [/VERYSILENT /SUPPRESSMSGBOXES] [", runs[0]);
            Assert.Contains("JalbevioBST96UpgradeSetup_1.0.5.1999.exe] [/VERYSILENT /SUPPRESSMSGBOXES] [", runs[1]);
            Assert.True(File.Exists(Path.Combine(Path.GetDirectoryName(T.DataPath), "BSUpgradeSave", "UpgradeSave.zip")));
        }

        [Fact]
        public void DiagnosticsRunTheirMovesAndCopyTheLogToTheDrive()
        {
            T.Pipette.ProgramMs = 200;
            Service(5, "UicDiagnostics");
            Sent();
            string noHead = "";
            foreach (int row in new[] { 0, 1, 2, 2, 3, 4 })
            {
                T.Touch(row);
                Assert.True(T.Pump(() => T.Screen == "UicDiagnostics" && T.Pipette.State == Instrument.PE_IDLE, 5));
                noHead += T.Pipette.GetValue("a96.noHeadOp");
            }
            string sent = Sent();
            foreach (string move in new[] { "PE_ProgHomeDP|PE_ExecuteProgram", "PE_ProgHomeSwitchDP|PE_ExecuteProgram",
                     "PE_ProgHeadldposDP|PE_ExecuteProgram", "1000,0,MotMove|PE_ExecuteProgram", "-1000,0,MotMove|PE_ExecuteProgram" })
                Assert.Contains(move, sent);
            Assert.Equal("001000", noHead);     // no-head operation on, then off again

            T.Touch(5);
            Assert.True(T.Pump(() => T.Screen == "CopyLogFiles", 3));
            Press("SK_LEFT", "PromptComp");
            Assert.True(File.Exists(Path.Combine(T.Drive, Program.LOG_FILE_NAME)));
        }

        [Fact]
        public void TipLoadPositionsAreSteppedAndSavedOnTheInstrument()
        {
            T.Pipette.SetValue("a96.200.defStpsPreTL", "1000");
            T.Pipette.SetValue("a96.200.defStpsTL", "2000");
            T.Pipette.SetValue("a96.200.stpsPreTL", "1032");
            T.Pipette.SetValue("a96.200.stpsTL", "2000");
            Service(6, "UicSetupTipLoadAdjust");
            Assert.Equal("+1", Shown<TipLoadAdjustPanel>().Value1);
            T.Press("BT_SINC");
            T.Press("BT_BDEC");
            Assert.Equal("1064", T.Pipette.GetValue("a96.200.stpsPreTL"));
            Assert.Equal("1968", T.Pipette.GetValue("a96.200.stpsTL"));
            Sent();
            Press("SK_LEFT", "UicSetupService");
            Assert.Contains("PS_SavePersistData", Sent());

            // Cancel after trying the step with the tip eject popup puts back what was saved.
            T.Touch(6);
            Assert.True(T.Pump(() => T.Screen == "UicSetupTipLoadAdjust", 3));
            T.Press("BT_SINC");
            Press("BT_TIP_EJECT", "TipEjectPopUp");
            Press("SK_LEFT", "UicSetupTipLoadAdjust");
            Press("SK_RIGHT", "UicSetupService");
            Assert.Equal("1064", T.Pipette.GetValue("a96.200.stpsPreTL"));
        }

        [Fact]
        public void FactoryResetDeletesTheUsersAndShutsDown()
        {
            Um.DeleteUser("GONE", true);
            Assert.Equal(UserManager.ERR_OK, Um.AddUser("GONE"));
            Service(0, "FactoryReset");
            Sent();
            T.Window.Terminal.PostTouchEventId("SK_LEFT");
            Assert.True(T.Pump(() => _exits.Count > 0, 5));
            // The program ends here; the session goes on with ADMIN's folder made again, as a login does.
            Um.SetupUserData();
            Assert.False(Um.IsValidUserID("GONE"));
            Assert.Contains("UI_Sleep", Sent());
        }

        [Fact]
        public void ShutdownFromTheModeButtonAndFromTheLoginPage()
        {
            Home();
            Press("MS_10", "Shutdown");
            Sent();
            T.Press("SK_LEFT");
            Assert.True(T.Pump(() => _exits.Count == 1, 5));
            string sent = Sent();
            Assert.Contains("PS_SavePersistData", sent);
            Assert.Contains("UI_Sleep", sent);
            Assert.True(T.Pump(() => T.Screen == "Login", 5));
            Press("BT_CLOSE", "Shutdown");
            T.Press("SK_LEFT");
            Assert.True(T.Pump(() => _exits.Count == 2, 5));
        }

        [Fact]
        public void AutoShutdownAfterTheIdleTime()
        {
            Home();
            TerminalUserData.Instance.TermAutoShutOff = 1;      // minutes without a touch
            Assert.True(T.Pump(() => T.Screen == "AutoShutdown", 70));
            Assert.Contains("UI_PlaySound,12", Sent());
            T.Window.Terminal.Update(120000);     // a main loop tick at the end of the countdown
            Assert.True(T.Pump(() => _exits.Count == 1, 5));
        }

        [Fact]
        public void InstrumentPowerOffCountsDownAndStopsWhenPowerReturns()
        {
            Home();
            T.Pipette.SetValue("di.events", "0");
            Assert.True(T.Pump(() => T.Screen == "RemotePowerOff", 5));
            Assert.Contains("seconds if power is not restored", Shown<MessagePanel>().MsgBodyFront);
            T.Pipette.SetValue("di.events", "128");
            Assert.True(T.Pump(() => T.Screen == "Basic", 5));
            Assert.NotNull(Shown<PipettePanel>());     // the mode screen shows again
            Assert.Equal(0, _exits.Count);
            T.Pipette.SetValue("di.events", "0");
            Assert.True(T.Pump(() => T.Screen == "RemotePowerOff", 5));
            T.Window.Terminal.Update(120000);     // a main loop tick at the end of the countdown
            Assert.True(T.Pump(() => _exits.Count == 1, 5));
        }
    }
}
