using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using Jalbevio.Development.RAP;
using Jalbevio.Development.UIApplication;
using Jalbevio.Development.UIEngine;
using Jalbevio.Stubs;

namespace Jalbevio.Tests
{
    /// <summary>
    /// The one terminal of the test process: 008's Program.StartTerminal with its real window and
    /// panels, on the stand-in instrument as a homed pipette with an A96-200 head (as the README
    /// starts it), from a first start (the data folder is removed first). The engine and the
    /// terminal are singletons, so every test that needs them uses this session. The terminal only
    /// runs while Pump pumps the window's messages (its timer).
    /// </summary>
    static class TerminalSession
    {
        public static readonly string DataPath = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Jalbevio", "BenchSmart96");
        /// <summary>The folder that stands for the removable drive (JALBEVIO_REMOVABLE_DRIVE).</summary>
        public static readonly string Drive = Path.Combine(Path.GetTempPath(), "JalbevioDrive" + Process.GetCurrentProcess().Id);
        public static readonly Instrument Pipette;
        public static readonly MainWindow Window;
        /// <summary>The engine's first screen after the start (later tests move the terminal on).</summary>
        public static readonly string FirstScreen;

        static TerminalSession()
        {
            Environment.SetEnvironmentVariable("MONO_IOMAP", "all");
            Directory.CreateDirectory(Drive);
            Environment.SetEnvironmentVariable("JALBEVIO_REMOVABLE_DRIVE", Drive);
            if (Directory.Exists(DataPath))
                Directory.Delete(DataPath, true);
            Pipette = new Instrument(Instrument.DEFAULT_VERSION, Instrument.DEFAULT_DI_EVENTS) { Log = null };
            foreach (string idValue in new[] { "a96.homeInit=TRUE", "pdmCfg.modelCd=64", "pdmCfg.modelStr=A96-200",
                     "pdmCfg.totalVolumeFX=2000", "pdmCfg.fpDecPlaces=1", "pdmCfg.volumeMinFX=50", "pdmCfg.volumeIncFX=1",
                     "pdmCfg.volMajIncFX=10", "pdmCfg.numSpeeds=10", "mds.mlt.aliqFxVol=100" })
            {
                string[] pair = idValue.Split('=');
                Pipette.SetValue(pair[0], pair[1]);
            }
            Pipette.Start(0);
            Environment.SetEnvironmentVariable(HidDataLink.ENDPOINT_VARIABLE, "127.0.0.1:" + Pipette.Port);
            Program.ConfigureLogging();
            Window = Program.StartTerminal();
            Window.Show();
            Pump(() => Window.StatusText3 == "USB: CONNECTED" && (Screen == "SetupLanguage" || Screen == "Login"), 30);
            FirstScreen = Screen;
        }

        /// <summary>The id of the engine's active screen, null before the engine starts.</summary>
        public static string Screen
        {
            get
            {
                try { return UIEngine.Instance.GetActiveComponentId(); }
                catch (NullReferenceException) { return null; }
            }
        }

        /// <summary>Runs the terminal until the condition holds or the time is up; returns the condition.</summary>
        public static bool Pump(Func<bool> until, double seconds = 10)
        {
            Stopwatch watch = Stopwatch.StartNew();
            while (!until() && watch.Elapsed.TotalSeconds < seconds)
            {
                Application.DoEvents();
                Thread.Sleep(10);
            }
            return until();
        }

        /// <summary>Runs the terminal for the given time.</summary>
        public static void Run(double seconds)
        {
            Pump(() => false, seconds);
        }

        /// <summary>Presses a button of the window: its command id goes to PostTouchEventId, then the terminal runs a moment.</summary>
        public static void Press(string commandId, double seconds = 0.5)
        {
            Window.Terminal.PostTouchEventId(commandId);
            Run(seconds);
        }

        /// <summary>Touches row or field <paramref name="index"/> of the shown panel.</summary>
        public static void Touch(int index, double seconds = 0.5)
        {
            Window.Terminal.PostTouchEvent(UIEventCode.ELEMENT_SELECT, index);
            Run(seconds);
        }
    }
}
