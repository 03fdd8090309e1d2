/*
 * Checks the terminal's run-time jobs against the Pipette instrument: the monitor of a running
 * program, error and reconnect recovery, tip load and eject, head change and loss, the lamp, help
 * paging and logout. xUnit builds a new instance for every test, so the constructor gives each
 * test a known start. It sets program length, opcode, head event and homing, brings the terminal
 * to Basic, and calls Sent so earlier requests are skipped. Tests drive the window with T.Press,
 * T.Touch and T.Run, push instrument events with SetValue and PressButtons, and compare Sent with
 * exact ordered method lists. Dispose returns the terminal to Basic.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using Jalbevio.Development.UIApplication;
using Jalbevio.Stubs;
using Xunit;
using T = Jalbevio.Tests.TerminalSession;

namespace Jalbevio.Tests
{
    /// <summary>
    /// The terminal's run jobs through its window (TerminalSession): run monitor, error recovery,
    /// reset and initialisation, tips, head change and loss, lamp, help, logout.
    /// </summary>
    public class TerminalRunJobsTests : IDisposable
    {
        /// <summary>
        /// The same instrument object the session uses, so values set here are what the terminal
        /// reads.
        /// </summary>
        static readonly Instrument Pipette = T.Pipette;
        // di.events: AC power with the 200 head (code 0), with no head (3), with the basket sensor
        const string HEAD_200 = "128", NO_HEAD = "176", BASKET = "192";
        // the instrument's buttons (IO_GetRecentEvents)
        const int DSP_DOWN = 132, DSP_UP = 133, LOAD = 134, EJECT = 135;
        /// <summary>
        /// The opcode the monitor test gives a mix instruction.
        /// </summary>
        const int MIX = 5;
        /// <summary>
        /// How many requests earlier Sent calls have already covered.
        /// </summary>
        int _seen;

        public TerminalRunJobsTests()
        {
            // The tests that need a program still running raise ProgramMs to 60000 and lower it
            // again before leaving the run.
            Pipette.ProgramMs = 1000;
            Pipette.Opcode = 0;
            Pipette.SetValue("di.events", HEAD_200);
            Pipette.SetValue("a96.homeInit", "TRUE");
            ToMode("Basic", "MS_1");
            Sent();
        }

        public void Dispose()
        {
            // A short program length lets any leftover run finish while ToMode works its way back
            // to Basic.
            Pipette.ProgramMs = 100;
            ToMode("Basic", "MS_1");
        }

        /// <summary>Logs ADMIN in, answers popups, and goes to the mode screen.</summary>
        static void ToMode(string screen, string modeButton)
        {
            // Takes at most 40 actions, each answering one screen and then waiting up to 1 for the
            // target. Even rounds press the mode button and odd rounds BT_CLOSE, so a screen the
            // mode button can't leave is closed on the next round.
            for (int i = 0; i < 40 && T.Screen != screen; i++)
            {
                if (T.Screen == "SetupLanguage" || T.Screen == "HelpComp")
                    T.Press("SK_LEFT");
                else if (T.Screen == "Login")
                    T.Touch(Enumerable.Range(0, UserManager.Instance.UserCount())
                        .First(u => UserManager.Instance.GetUsername(u) == UserManager.ADMIN_NAME) + 1);
                else if (new[] { "InitPipette", "ResetPipette", "HeadLoss", "ErrorRecover" }.Contains(T.Screen))
                    T.Press("SK_RIGHT");
                else
                    T.Press(i % 2 == 0 ? modeButton : "BT_CLOSE");
                T.Pump(() => T.Screen == screen, 1);
            }
            // Fails, showing the screen reached, if 40 rounds were not enough.
            Assert.Equal(screen, T.Screen);
        }

        /// <summary>The methods (default: programs and engine commands) sent since the last call.</summary>
        string[] Sent(string prefix = null)
        {
            string[] all = Pipette.Requests.ToArray();
            // Only CIM requests count, each cut to the text after its first comma, for example
            // PM_ProgramEngine,0. With no prefix, PE_ and PM_ calls are kept; PE_GetAllStatus is
            // always dropped, so status polls never enter an expected list.
            string[] sent = all.Skip(_seen).Where(r => r.StartsWith("CIM")).Select(r => r.Substring(r.IndexOf(',') + 1))
                .Where(r => (prefix == null ? r.StartsWith("PE_") || r.StartsWith("PM_") : r.StartsWith(prefix))
                             && !r.StartsWith("PE_GetAllStatus")).ToArray();
            // Moving _seen to the total returns each request at most once, so consecutive asserts
            // see separate slices.
            _seen = all.Length;
            return sent;
        }

        static void Up()
        {
            // The window's aspirate button, pressed and released, starts a run in the current
            // mode.
            T.Press("BT_ASP_DOWN");
            T.Press("BT_ASP_UP");
        }

        [Fact]
        public void MonitorPausesResumesSkipsAndResetsARunningProgram()
        {
            Pipette.ProgramMs = 60000;
            Pipette.Opcode = MIX;
            Up();
            // The aspirate runs engine program 0, and while it runs the monitor's right soft key
            // reads Pause.
            Assert.Equal(new[] { "PM_ProgramEngine,0", "PE_ExecuteProgram" }, Sent());
            Assert.Equal("Pause", T.Window.SKRightText);
            T.Press("SK_RIGHT");
            Assert.Equal(Instrument.PE_PAUSED, Pipette.State);
            Assert.Equal("Resume", T.Window.SKRightText);
            T.Press("SK_RIGHT");
            Assert.Equal(new[] { "PE_PauseProgram", "PE_ResumeProgram" }, Sent());
            // Down held on the instrument while a mix that waits begins skips the mix.
            Pipette.PressButtons(DSP_DOWN);
            T.Run(0.5);
            Pipette.NextInstruction(MIX, Instrument.PE_WAITCONT);
            T.Run(0.5);
            Pipette.PressButtons(DSP_UP);
            T.Run(0.5);
            Assert.Equal(new[] { "PE_SkipInstruction" }, Sent());
            // Shortened so the reset's own program ends within the wait of 3 below.
            Pipette.ProgramMs = 500;
            Assert.Equal("Reset", T.Window.SKLeftText);
            T.Press("SK_LEFT");
            Assert.True(T.Pump(() => T.Screen == "Basic", 3));
            // The reset aborts the program, clears errors, then runs engine program 10.
            Assert.Equal(new[] { "PE_AbortProgram", "PE_ClearErrorStatus", "PM_ProgramEngine,10", "PE_ExecuteProgram" }, Sent());
        }

        [Fact]
        public void ErrorStateIsRecoveredByHoming()
        {
            Pipette.ProgramMs = 60000;
            Up();
            // An error code with the PE_ERROR state during a run brings up ErrorRecover; Continue
            // clears the error and homes with a new Home program.
            Pipette.ErrorCode = 19;
            Pipette.State = Instrument.PE_ERROR;
            Assert.True(T.Pump(() => T.Screen == "ErrorRecover", 3));
            Assert.Equal("Continue", T.Window.SKRightText);
            Pipette.ProgramMs = 500;
            T.Press("SK_RIGHT");
            Assert.True(T.Pump(() => T.Screen == "Basic", 3));
            Assert.Equal(new[] { "PM_ProgramEngine,0", "PE_ExecuteProgram", "PE_ClearErrorStatus",
                                 "PE_ProgNew,Home,7,0,0", "PE_ProgHomeDP", "PE_ExecuteProgram" }, Sent());
        }

        [Fact]
        public void ReconnectDuringARunAsksForAResetThenInitialisesAnUnhomedPipette()
        {
            Pipette.ProgramMs = 60000;
            Up();
            // The pipette reports itself unhomed before the clients drop, so after the reconnect
            // reset the terminal also asks to initialise.
            Pipette.SetValue("a96.homeInit", "FALSE");
            Pipette.DropClients();
            Assert.True(T.Pump(() => T.Screen == "ResetPipette", 20));
            Pipette.ProgramMs = 500;
            T.Press("SK_RIGHT");
            Assert.True(T.Pump(() => T.Screen == "InitPipette", 3));
            T.Press("SK_RIGHT");
            Assert.True(T.Pump(() => T.Screen == "Basic", 3));
            // Abort and clear come twice, before the Reset program with its blowout and
            // PE_ResetState; the Startup program from InitPipette follows, after which homeInit
            // reads TRUE.
            Assert.Equal(new[] { "PM_ProgramEngine,0", "PE_ExecuteProgram", "PE_AbortProgram", "PE_ClearErrorStatus",
                                 "PE_AbortProgram", "PE_ClearErrorStatus", "PE_ProgNew,Reset,7,1,1",
                                 "PE_ProgBlowout,8,0,0,0,0,0,RESET", "PE_ResetState,0",
                                 "PE_ProgNew,Startup,7,0,0", "PE_ProgStartupDP", "PE_ExecuteProgram" }, Sent());
            Assert.Equal("TRUE", Pipette.GetValue("a96.homeInit"));
        }

        [Fact]
        public void TipsAreLoadedAndEjectedByTheWindowsAndTheInstrumentsButtons()
        {
            // The same load and eject run twice, first from the window's buttons and then from the
            // instrument's, whose presses the terminal picks up during T.Run.
            foreach (bool window in new[] { true, false })
            {
                // Automatic tip load: the basket sensor starts it.
                if (window) T.Press("BT_TIP_LOAD"); else { Pipette.PressButtons(LOAD); T.Run(0.5); }
                Assert.Equal("TipLoad", T.Screen);
                // TipLoad waits for the basket sensor value; then the AutoTipLoad program runs and
                // Basic returns.
                Pipette.SetValue("di.events", BASKET);
                Assert.True(T.Pump(() => T.Screen == "Basic", 4));
                // The 200 head value goes back before the next step, so no head change is seen.
                Pipette.SetValue("di.events", HEAD_200);
                Assert.Equal(new[] { "PE_ProgNew,AutoTipLoad,7,0,0", "PE_ProgAutoTiploadDP", "PE_ExecuteProgram" }, Sent());

                if (window) T.Press("BT_TIP_EJECT"); else { Pipette.PressButtons(EJECT); T.Run(0.5); }
                Assert.Equal("TipAction", T.Screen);
                // TipAction waits for confirmation: the window's dispense press, or a second
                // instrument EJECT.
                if (window) { T.Press("BT_DSP_DOWN"); T.Press("BT_DSP_UP"); } else Pipette.PressButtons(EJECT);
                Assert.True(T.Pump(() => T.Screen == "Basic", 3));
                Assert.Equal(new[] { "PE_ProgNew,TipEject,7,0,0", "PE_ProgEjectDP", "PE_ExecuteProgram" }, Sent());
            }
        }

        [Fact]
        public void HeadChangeRunsToHeadLoadCompleteAndHeadLossShowsItsScreen()
        {
            // MS_8 is head change. Its Continue runs HeadLoad, and HeadChangeComplete's Continue
            // sends PE_ContinueNotify and the Startup program.
            T.Press("MS_8");
            Assert.Equal("HeadChange", T.Screen);
            Pipette.ProgramMs = 500;
            T.Press("SK_RIGHT");
            Assert.True(T.Pump(() => T.Screen == "HeadChangeComplete", 3));
            T.Press("SK_RIGHT");
            Assert.True(T.Pump(() => T.Screen == "Basic", 4));
            Assert.Equal(new[] { "PE_ProgNew,HeadLoad,7,0,0", "PE_ProgHeadloadDP", "PE_ExecuteProgram", "PE_ContinueNotify",
                                 "PE_ProgNew,Startup,7,0,0", "PE_ProgStartupDP", "PE_ExecuteProgram" }, Sent());

            // The no-head value brings up HeadLoss with the nohead prompt and no volume range;
            // with the head back, Continue shows 5.0 to 200.0 again.
            Pipette.SetValue("di.events", NO_HEAD);
            Assert.True(T.Pump(() => T.Screen == "HeadLoss", 3));
            Assert.Equal(new[] { "UI_PromptBM,nohead,0,0" }, Sent("UI_PromptBM"));
            Assert.Equal("No Head Loaded", T.Window.VolumeRange);
            Pipette.SetValue("di.events", HEAD_200);
            // Lets the terminal read the restored head value before Continue is pressed.
            T.Run(0.5);
            T.Press("SK_RIGHT");
            Assert.True(T.Pump(() => T.Screen == "Basic", 3));
            Assert.StartsWith("5.0  - 200.0", T.Window.VolumeRange);
        }

        [Fact]
        public void LampButtonStepsTheInstrumentsLightAndHelpOpensInEachMode()
        {
            int level = TerminalUserData.Instance.InstLightingLevel;
            // MS_9 changes the stored level, and the instrument gets UI_SetLeds with exactly the
            // new level.
            T.Press("MS_9");
            Assert.NotEqual(level, TerminalUserData.Instance.InstLightingLevel);
            Assert.Equal(new[] { "UI_SetLeds," + TerminalUserData.Instance.InstLightingLevel }, Sent("UI_SetLeds"));

            string[] modes = { "Basic", "Advanced", "MultiDisp", "Dilute", "Reverse" };
            // Mode buttons are numbered from 1 in this order, so mode m uses MS_(m+1); SK_LEFT
            // must return from help to the same mode.
            for (int m = 0; m < modes.Length; m++)
            {
                ToMode(modes[m], "MS_" + (m + 1));
                T.Press("BT_HELP");
                Assert.Equal("HelpComp", T.Screen);
                T.Press("SK_LEFT");
                Assert.Equal(modes[m], T.Screen);
            }

            // Advanced's help is longer than the panel: its enabled arrow, ▼, moves it one line on, and ▲ back.
            ToMode("Advanced", "MS_2");
            T.Press("BT_HELP");
            // The MessagePanel is searched three control levels under the window, and Single fails
            // if there is none or more than one.
            MessagePanel help = T.Window.Controls.Cast<Control>().SelectMany(f => f.Controls.Cast<Control>()).SelectMany(h => h.Controls.Cast<Control>()).OfType<MessagePanel>().Single();
            Button up = help.Controls.OfType<Button>().First(b => b.Text == "\u25B2"), down = help.Controls.OfType<Button>().First(b => b.Text == "\u25BC");
            // At the top only the down arrow is enabled; one click drops the first line, so the
            // body equals the text after the first newline, and up restores the whole page.
            string page = help.MsgBodyFront;
            Assert.True(down.Enabled && !up.Enabled);
            down.PerformClick();
            T.Run(0.5);
            Assert.Equal(page.Substring(page.IndexOf('\n') + 1), help.MsgBodyFront);
            Assert.True(up.Enabled);
            up.PerformClick();
            T.Run(0.5);
            Assert.Equal(page, help.MsgBodyFront);
            T.Press("SK_LEFT");
        }

        [Fact]
        public void LogoutReturnsToTheLoginList()
        {
            // SK_LEFT on Logout confirms it; afterwards no login is valid, and the instrument is
            // prompted with logout and then login.
            T.Press("MS_7");
            Assert.Equal("Logout", T.Screen);
            T.Press("SK_LEFT");
            Assert.True(T.Pump(() => T.Screen == "Login", 2));
            Assert.False(UserManager.Instance.LoginValid());
            Assert.Equal(new[] { "UI_PromptBM,logout,0,0", "UI_PromptBM,login,0,0" }, Sent("UI_PromptBM"));
        }
    }
}
