/*
 * Tests parts of the terminal on the objects of the running TerminalSession: stored system
 * settings, the mapping of command ids to UI events, and the fixed-point volume editor. Dispose
 * logs out of UserManager after each test, so no login carries into the next one.
 */
using System;
using System.IO;
using Jalbevio.Development.E4Remote;
using Jalbevio.Development.RAP;
using Jalbevio.Development.UIApplication;
using Jalbevio.Development.UIEngine;
using Jalbevio.Stubs;
using Xunit;

namespace Jalbevio.Tests
{
    /// <summary>
    /// The terminal (008): login, system data, presets, command ids and editors, on the singletons of
    /// the running terminal (TerminalSession).
    /// </summary>
    public class PipetteTerminalTests : IDisposable
    {
        /// <summary>
        /// This is the file the session's TerminalSystemData writes to; the settings test reads it
        /// back the way a restart would.
        /// </summary>
        static readonly string SystemFile = Path.Combine(TerminalSession.DataPath, "PTSystemData.dat");
        static readonly Instrument Pipette = TerminalSession.Pipette;

        public void Dispose()
        {
            UserManager.Instance.Logout();
        }

        [Fact]
        public void SystemSettingsAreReadBackFromTheFileAfterARestart()
        {
            TerminalSystemData tsd = TerminalSystemData.Instance;
            tsd.TimeFormat = TextSelectors.TIME_24HR_FORMAT;
            tsd.DefaultLanguageCode = (uint)LanguageCode.FRENCH;
            tsd.UpdateAll();

            // A new instance with its own file server sees the two values only if UpdateAll wrote
            // them to the file.
            TerminalSystemData restarted = new TerminalSystemData();
            restarted.SetDataServer(new ConfigFileServer(SystemFile), false);
            Assert.Equal(TextSelectors.TIME_24HR_FORMAT, restarted.TimeFormat);
            Assert.Equal((uint)LanguageCode.FRENCH, restarted.DefaultLanguageCode);
        }

        [Fact]
        public void CommandIdsBecomeKeypadModeAndSoftKeyEvents()
        {
            ButtonManager bm = new ButtonManager();
            Assert.Equal('5', UIEvent.GetKeyboardChar(bm.CommandIDToEvent("KP_5").EventCode));
            Assert.Equal('\n', UIEvent.GetKeyboardChar(bm.CommandIDToEvent("KP_ENT").EventCode));
            Assert.Equal('\b', UIEvent.GetKeyboardChar(bm.CommandIDToEvent("KP_DEL").EventCode));
            Assert.Equal('.', UIEvent.GetKeyboardChar(bm.CommandIDToEvent("KP_DOT").EventCode));
            Assert.Equal((char)27, UIEvent.GetKeyboardChar(bm.CommandIDToEvent("KP_ESC").EventCode));
            UIEvent mode = bm.CommandIDToEvent("MS_3");
            Assert.Equal(UIEventCode.MS_NUM, mode.EventCode);
            Assert.Equal(3, mode.EventReference);
            Assert.Equal(UIEventCode.BT_LEFT_DOWN, bm.CommandIDToEvent("SK_LEFT").EventCode);
            Assert.Equal(UIEventCode.BT_RIGHT_DOWN, bm.CommandIDToEvent("SK_RIGHT").EventCode);
            Assert.Equal(UIEventCode.BT_ASP_DOWN, bm.CommandIDToEvent("BT_ASP_DOWN").EventCode);
            // After the switch to load/eject, the same command id yields the load event instead of
            // aspirate.
            bm.SetButtonsForLoadEject();
            Assert.Equal(UIEventCode.BT_LOAD_DOWN, bm.CommandIDToEvent("BT_ASP_DOWN").EventCode);
        }

        /// <summary>
        /// A minimal object server that holds the value the editor commits.
        /// </summary>
        class Value : IObjectServer
        {
            public object DataObjectValue { get; set; }
        }

        /// <summary>
        /// Feeds each character as the keyboard event KB_CHAR_BASE plus its character code, and
        /// returns the result of the last one.
        /// </summary>
        static EditResult Type(EditDefBase ed, string keys)
        {
            EditResult r = EditResult.ACTIVE;
            foreach (char c in keys)
                r = ed.EditData((UIEventCode)((int)UIEventCode.KB_CHAR_BASE + c));
            return r;
        }

        [Fact]
        public void VolumeEditorSnapsTypedValuesToItsStepAndLimits()
        {
            // The session's A96-200 head shows volumes with one decimal place.
            Value v = new Value { DataObjectValue = (ushort)100 };
            EditDefFixedPtText ed = new EditDefFixedPtText(50, 2000, 1, 5, 10, v);
            // Values are held in tenths, as the committed 12.5 stored as 125 shows below.
            ed.EditData(UIEventCode.ED_START);
            Type(ed, "12.3");
            // The typed 12.3 (123 tenths) is moved to 12.5, a multiple of 0.5. The first ED_DONE
            // only corrects the text and returns LIMITED, leaving the stored 100 untouched.
            Assert.Equal(EditResult.LIMITED, ed.EditData(UIEventCode.ED_DONE));
            Assert.Equal("12.5", ed.EditString());
            Assert.Equal((ushort)100, v.DataObjectValue);
            // A second ED_DONE on the corrected text commits it.
            Assert.Equal(EditResult.DONE, ed.EditData(UIEventCode.ED_DONE));
            Assert.Equal((ushort)125, v.DataObjectValue);

            ed.EditData(UIEventCode.ED_START);
            Type(ed, "250");
            // 250 is above the limit, so the text is cut to 200.0, that is 2000 tenths.
            Assert.Equal(EditResult.LIMITED, ed.EditData(UIEventCode.ED_DONE));
            Assert.Equal("200.0", ed.EditString());
        }
    }
}
