/*
 * Drives the five pipetting modes and their presets through TerminalSession by posting button and
 * row ids, then reads back what the shared Pipette instrument recorded. Each test seeds element
 * values and enters a mode with EnterMode, which also gets past the language page or the login
 * list as ADMIN. Touch and Type then edit settings, and Run presses a run button and returns a
 * request mark. AssertCalls matches the calls made after such a mark against an ordered list, and
 * Values reads elements back for array comparisons. Volumes are stored in tenths, so typing 150
 * stores 1500.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Jalbevio.Development.E4Remote;
using Jalbevio.Development.UIApplication;
using Jalbevio.Stubs;
using Xunit;

namespace Jalbevio.Tests
{
    /// <summary>
    /// The pipetting modes, their settings, options and presets, used through the running terminal
    /// (TerminalSession) by the ids its window's buttons and rows post, and checked at the stand-in
    /// instrument: the methods it was asked to run and its element values.
    /// </summary>
    public class TerminalModeJobsTests
    {
        /// <summary>
        /// One instrument object is shared by every test, so its request list keeps growing; tests
        /// take a mark of its count instead of expecting it empty.
        /// </summary>
        static readonly Instrument Pipette = TerminalSession.Pipette;

        /// <summary>
        /// Sets the instrument's elements (id=value), then shows the screen of mode button
        /// <paramref name="button"/>, which reads the mode's data; from the language page or the
        /// login list it goes on as ADMIN.
        /// </summary>
        static void EnterMode(int button, string screen, params string[] idValues)
        {
            // Each pair is split at '=': the text before it is the element id and the text after
            // it the value, so mds.bas.spdNum=4 sets that element to 4.
            foreach (string idValue in idValues)
                Pipette.SetValue(idValue.Split('=')[0], idValue.Split('=')[1]);
            // Waits until the terminal reports any screen at all, so the checks below see the
            // screen that follows start-up.
            TerminalSession.Pump(() => TerminalSession.Screen != null, 30);
            if (TerminalSession.Screen == "SetupLanguage")
                TerminalSession.Press("SK_LEFT");
            if (TerminalSession.Screen == "Login")
            {
                // Finds ADMIN's index by scanning usernames from 0; login rows are touched one
                // past that index, hence admin + 1.
                int admin = 0;
                while (UserManager.Instance.GetUsername(admin) != UserManager.ADMIN_NAME)
                    admin++;
                TerminalSession.Touch(admin + 1);
                TerminalSession.Pump(() => TerminalSession.Screen != "Login");
            }
            // Mode buttons post MS_ plus the mode's number, for example MS_2 for Advanced.
            TerminalSession.Press("MS_" + button);
            Back(screen);
        }

        static void Back(string screen)
        {
            // Pump returns whether the condition came true; on failure the message is the screen
            // actually shown.
            Assert.True(TerminalSession.Pump(() => TerminalSession.Screen == screen), TerminalSession.Screen);
        }

        /// <summary>Presses the keys (KP_ or KB_ ids) and, with enter, the enter key.</summary>
        static void Type(string keys, string prefix = "KP_", bool enter = true)
        {
            // A '.' is always sent as KP_DOT, even with the KB_ prefix, and every other character
            // becomes prefix plus that character, so "2.5" gives KP_2, KP_DOT, KP_5. Type("")
            // presses only enter, which confirms the value already in the editor.
            foreach (char c in keys)
                TerminalSession.Press(c == '.' ? "KP_DOT" : prefix + c, 0.2);
            if (enter)
                TerminalSession.Press("KP_ENT");
        }

        /// <summary>Up or Down pressed and released; returns the request count before it.</summary>
        static int Run(string button, string screen)
        {
            // The mark is taken before the press, so AssertCalls sees only requests caused by this
            // run.
            int mark = Pipette.Requests.Count;
            TerminalSession.Press("BT_" + button + "_DOWN", 0.2);
            TerminalSession.Press("BT_" + button + "_UP");
            Back(screen);
            return mark;
        }

        /// <summary>The instrument was asked for these methods (name and arguments) in this order since the mark.</summary>
        static void AssertCalls(int mark, params string[] expected)
        {
            List<string> calls = new List<string>();
            string[] requests = Pipette.Requests.ToArray();
            for (int i = mark; i < requests.Length; i++)
            {
                // Only requests whose first field starts with CIM count; that field is dropped and
                // the rest is joined with spaces, giving for example "PM_ProgramEngine 0".
                string[] f = Instrument.SplitFields(requests[i]);
                if (f[0].StartsWith("CIM"))
                    calls.Add(string.Join(" ", f, 1, f.Length - 1));
            }
            // Each expected call must come after the previous match: IndexOf searches from at, and
            // at then moves one past the hit. With calls [PM_UpdateParms 1, PM_ProgramEngine 1,
            // PE_ExecuteProgram] and expected PM_ProgramEngine 1 then PE_ExecuteProgram, at
            // becomes 2 and then 3. Extra calls in between are allowed; a missing call gives -1,
            // so at is 0 and the assert lists every call.
            int at = 0;
            foreach (string call in expected)
            {
                at = calls.IndexOf(call, at) + 1;
                Assert.True(at > 0, call + " not in: " + string.Join(" | ", calls));
            }
        }

        static string[] Values(params string[] ids)
        {
            // Reads the ids in the given order, so the result lines up with an expected array.
            return Array.ConvertAll(ids, Pipette.GetValue);
        }

        [Fact]
        public void BasicModeAspiratesTheEditedVolumeAndBlowsOutAtItsSpeed()
        {
            // Seeds a volume of 500 (50.0) and speed 4, so the edit and the blowout speed both
            // start from known values.
            EnterMode(1, "Basic", "mds.bas.aspFxVol=500", "mds.bas.spdNum=4");
            int mark = Pipette.Requests.Count;
            TerminalSession.Touch(0);
            // Row 0 opens the volume editor; 150 is stored as 1500 and sent to the instrument as
            // 150.0.
            Type("150");
            Assert.Equal("1500", Pipette.GetValue("mds.bas.aspFxVol"));
            AssertCalls(mark, "UI_SetTextTB 0 150.0 ");    // shown on the instrument too

            AssertCalls(Run("ASP", "Basic"), "PM_ProgramEngine 0", "PE_ExecuteProgram");
            // Dispense runs engine program 9 after Basic's program 0; the blowout speed element
            // then holds the mode's speed 4.
            AssertCalls(Run("DSP", "Basic"), "PM_ProgramEngine 9", "PE_ExecuteProgram");
            Assert.Equal("4", Pipette.GetValue("mds.blo.spd"));
        }

        [Fact]
        public void SettingStepsWithinItsLimitsAndAnOutOfRangeEntryIsOnlyTakenAtTheLimit()
        {
            EnterMode(1, "Basic", "mds.bas.spdNum=4");
            // Row 1 is the speed, and its editor is EditComp.
            TerminalSession.Touch(1);
            Assert.Equal("EditComp", TerminalSession.Screen);
            // A step starts from the stored speed: down from 4 gives 3, then up twice 5.
            TerminalSession.Press("BT_SDEC");
            Assert.Equal("3", TerminalSession.Window.EditText);
            TerminalSession.Press("BT_SINC");
            TerminalSession.Press("BT_SINC");
            Type("");
            Assert.Equal("5", Pipette.GetValue("mds.bas.spdNum"));

            TerminalSession.Touch(1);
            // Typing 15 is past the limit, so the editor stays open with 10 and the stored speed
            // is still 5; only the next enter stores 10.
            Type("15");
            Assert.Equal("EditComp", TerminalSession.Screen);
            Assert.Equal("10", TerminalSession.Window.EditText);
            Assert.Equal("5", Pipette.GetValue("mds.bas.spdNum"));
            Type("");
            Back("Basic");
            Assert.Equal("10", Pipette.GetValue("mds.bas.spdNum"));
        }

        [Fact]
        public void AdvancedOptionsAndVolumeSequenceReachTheInstrumentAndARunStepsTheSequence()
        {
            // Every option except auto blowout starts off and both sequence counters start at 0,
            // so the toggles and the sequence have known results.
            EnterMode(2, "Advanced", "mds.pip.fvOn=FALSE", "mds.pip.vsOn=FALSE", "mds.pip.mxOn=FALSE",
                "mds.pip.ccOn=FALSE", "mds.pip.abOn=TRUE", "mds.pip.volSeqCnt=0", "mds.pip.actSeqNum=0");
            TerminalSession.Press("SK_RIGHT");
            Assert.Equal("Options", TerminalSession.Screen);
            // Fixed volume, then volume sequencing, which turns it off; mix and counter on; auto blowout off.
            for (int row = 0; row < 5; row++)
                TerminalSession.Touch(row);
            TerminalSession.Press("SK_LEFT");
            Back("Advanced");
            Assert.Equal(new[] { "FALSE", "TRUE", "TRUE", "TRUE", "FALSE" },
                Values("mds.pip.fvOn", "mds.pip.vsOn", "mds.pip.mxOn", "mds.pip.ccOn", "mds.pip.abOn"));

            // The speeds' editor, left on its second row; then the sequence's, where the highlighted row edits at a touch.
            TerminalSession.Touch(1);
            // Row 1 of the speeds' editor is the dispense speed, so 3 reaches mds.pip.dspSpd.
            TerminalSession.Touch(1);
            Type("3");
            TerminalSession.Press("SK_LEFT");
            Assert.Equal("3", Pipette.GetValue("mds.pip.dspSpd"));
            TerminalSession.Touch(0);
            Assert.Equal("ArrayEditComp", TerminalSession.Screen);
            // Row 0 is already highlighted on entry, so one touch edits it; row 1 needs one touch
            // to highlight it and another to edit it.
            TerminalSession.Touch(0);
            Type("100");
            TerminalSession.Touch(1);
            TerminalSession.Touch(1);
            Type("120");
            TerminalSession.Press("SK_RIGHT");    // the sequence ends at this volume
            TerminalSession.Press("SK_LEFT");
            Back("Advanced");
            // 100 and 120 are stored as 1000 and 1200, and the count becomes 2 for the two filled
            // rows.
            Assert.Equal(new[] { "1000", "1200", "2" }, Values("mds.pvs.v1", "mds.pvs.v2", "mds.pip.volSeqCnt"));

            // Advanced updates parameters for 1 before running program 1, and the run moves
            // actSeqNum from 0 to 1.
            AssertCalls(Run("ASP", "Advanced"), "PM_UpdateParms 1", "PM_ProgramEngine 1", "PE_ExecuteProgram");
            Assert.Equal("1", Pipette.GetValue("mds.pip.actSeqNum"));
            AssertCalls(Run("DSP", "Advanced"), "PM_ProgramEngine 9", "PE_ExecuteProgram");    // the owed blowout
        }

        [Fact]
        public void MultiDispenseFillsTheTipWithAliquotsOfItsOwnOrFixedVolumePacedAndBlowsOutWaiting()
        {
            // Sequencing and auto pace are off, and mds.mfv.v1 holds 400 (40.0) for the later
            // switch to fixed volume.
            EnterMode(3, "MultiDisp", "mds.mlt.fvsOn=FALSE", "mds.mlt.vsOn=FALSE", "mds.mlt.autoTnthSecs=0",
                "mds.mlt.aliqFxVol=100", "mds.mlt.aliqFxVolNum=0", "mds.mfv.v1=400");
            // Row 1 edits the aliquot; storing 25 as 250 recomputes the count and the aspirate
            // volume.
            TerminalSession.Touch(1);
            Type("25");
            // eight aliquots of 25.0 fill the 200.0 tip
            Assert.Equal(new[] { "250", "8", "2000" }, Values("mds.mlt.aliqFxVol", "mds.mlt.cnt", "mds.mlt.aspFxVol"));
            TerminalSession.Press("SK_RIGHT");
            TerminalSession.Touch(0);    // fixed volume
            TerminalSession.Touch(2);    // auto pace
            Type("2.5");
            TerminalSession.Press("SK_LEFT");
            Back("MultiDisp");
            // With fixed volume on, the aliquot takes mds.mfv.v1's 400, and a pace of 2.5 seconds
            // is kept in tenths as 25.
            Assert.Equal(new[] { "TRUE", "400", "25" }, Values("mds.mlt.fvsOn", "mds.mlt.aliqFxVol", "mds.mlt.autoTnthSecs"));

            AssertCalls(Run("ASP", "MultiDisp"), "PM_UpdateParms 2", "PM_ProgramEngine 2", "PE_ExecuteProgram");
            // The blowout is a soft key rather than Run, so its mark is taken here; it runs
            // program 18.
            int mark = Pipette.Requests.Count;
            TerminalSession.Press("SK_RIGHT");    // blowout
            Back("MultiDisp");
            AssertCalls(mark, "PM_ProgramEngine 18", "PE_ExecuteProgram");
        }

        [Fact]
        public void DiluteTakesTwoVolumesThatFitTheTipTogether()
        {
            // Both aspirate volumes start at 0, so the limit on the second depends only on the
            // first.
            EnterMode(4, "Dilute", "mds.dlt.vsOn=FALSE", "mds.dlt.mxOn=FALSE", "mds.dlt.asp1Vol=0", "mds.dlt.asp2Vol=0");
            TerminalSession.Touch(0);
            TerminalSession.Touch(0);
            Type("50");
            TerminalSession.Touch(1);
            Type("190");    // only 150.0 is left beside 50.0
            // The second volume is capped at what the tip has left: 200.0 minus 50.0 is 150.0,
            // shown in place of 190 until enter accepts it.
            Assert.Equal("150.0", TerminalSession.Window.EditText);
            Type("");
            TerminalSession.Press("SK_LEFT");
            Back("Dilute");
            Assert.Equal(new[] { "500", "1500" }, Values("mds.dlt.asp1Vol", "mds.dlt.asp2Vol"));

            AssertCalls(Run("ASP", "Dilute"), "PM_UpdateParms 4", "PM_ProgramEngine 4", "PE_ExecuteProgram");
            AssertCalls(Run("DSP", "Dilute"), "PM_ProgramEngine 9", "PE_ExecuteProgram");
        }

        [Fact]
        public void ReverseResetsOrBlowsOutWhatItsRunLeftInTheTip()
        {
            // Dispense speed 6 is seeded so that the reset's speed can be checked against it.
            EnterMode(5, "Reverse", "mds.rev.fvOn=FALSE", "mds.rev.vsOn=FALSE", "mds.rev.abOn=FALSE", "mds.rev.dspSpdNum=6");
            TerminalSession.Touch(0);
            Type("100");
            Assert.Equal("1000", Pipette.GetValue("mds.rev.aspFxVol"));

            AssertCalls(Run("ASP", "Reverse"), "PM_UpdateParms 3", "PM_ProgramEngine 3", "PE_ExecuteProgram");
            int mark = Pipette.Requests.Count;
            // After a reverse aspirate, SK_LEFT resets: program 17 runs and mds.rst.spd takes the
            // mode's dispense speed 6.
            TerminalSession.Press("SK_LEFT");    // reset
            Back("Reverse");
            AssertCalls(mark, "PM_ProgramEngine 17", "PE_ExecuteProgram");
            Assert.Equal("6", Pipette.GetValue("mds.rst.spd"));
            Run("ASP", "Reverse");
            // A second aspirate is followed by a dispense that runs program 16 for what is left in
            // the tip.
            AssertCalls(Run("DSP", "Reverse"), "PM_ProgramEngine 16", "PE_ExecuteProgram");
        }

        [Fact]
        public void PresetIsCreatedInTheUsersFolderLoadedBackAndDeleted()
        {
            // 1234 is the value the preset must bring back after it is overwritten with 500.
            EnterMode(2, "Advanced", "mds.pip.fvOn=FALSE", "mds.pip.vsOn=FALSE", "mds.pip.abOn=TRUE", "mds.pip.aspFxVol=1234");
            // The preset file lies under the data path in PTUsers, then the active user's folder,
            // A96-200 and ADVANCED, named after the preset. Deleting it first means the existence
            // check proves it was created.
            string file = Path.Combine(TerminalSession.DataPath, "PTUsers", UserManager.Instance.GetActiveUsername(),
                "A96-200", "ADVANCED", "P6.rmp");
            File.Delete(file);
            TerminalSession.Press("SK_RIGHT");
            TerminalSession.Touch(5);    // mode presets
            Assert.Equal("Presets", TerminalSession.Screen);
            TerminalSession.Press("SK_RIGHT");    // new preset: its name
            Type("P6", "KB_");
            Back("Presets");
            Assert.True(File.Exists(file));

            Pipette.SetValue("mds.pip.aspFxVol", "500");
            string[] names;
            // The preset's row is looked up by name in the mode's list, so other presets in the
            // folder don't throw the row off.
            PresetManager.Instance.GetModePresets(RemoteMethods.UIC_ADVANCED, out names, 0);
            int row = Array.IndexOf(names, "P6");
            TerminalSession.Touch(row);
            TerminalSession.Touch(1);    // load
            Back("Advanced");
            Assert.Equal("1234", Pipette.GetValue("mds.pip.aspFxVol"));

            TerminalSession.Press("SK_RIGHT");
            TerminalSession.Touch(5);
            TerminalSession.Touch(row);
            TerminalSession.Touch(3);    // delete, confirmed
            TerminalSession.Press("SK_LEFT");
            Back("Presets");
            Assert.False(File.Exists(file));
            // Two SK_LEFT presses leave Presets and the options page, ending on Advanced.
            TerminalSession.Press("SK_LEFT");
            TerminalSession.Press("SK_LEFT");
            Back("Advanced");
        }
    }
}
