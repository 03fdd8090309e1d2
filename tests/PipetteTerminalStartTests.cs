using System;
using System.Diagnostics;
using System.Threading;
using System.Windows.Forms;
using Jalbevio.Development.RAP;
using Jalbevio.Development.UIApplication;
using Jalbevio.Development.UIEngine;
using Jalbevio.Stubs;
using Xunit;

namespace Jalbevio.Tests
{
    /// <summary>The terminal's start (008 Program) with its real window and panels, on the stand-in instrument.</summary>
    public class PipetteTerminalStartTests
    {
        [Fact]
        public void StartConnectsToTheInstrumentAndShowsTheEnginesFirstScreen()
        {
            Instrument pipette = new Instrument(Instrument.DEFAULT_VERSION, Instrument.DEFAULT_DI_EVENTS) { Log = null };
            pipette.Start(0);
            Environment.SetEnvironmentVariable(HidDataLink.ENDPOINT_VARIABLE, "127.0.0.1:" + pipette.Port);
            MainWindow window = null;
            try
            {
                window = Program.StartTerminal();
                window.Show();
                string screen = null;
                Stopwatch watch = Stopwatch.StartNew();
                while (screen != "SetupLanguage" && screen != "Login" && watch.Elapsed.TotalSeconds < 30)
                {
                    Application.DoEvents();
                    Thread.Sleep(10);
                    if (window.StatusText3 == "USB: CONNECTED")
                        screen = UIEngine.Instance.GetActiveComponentId();
                }
                Assert.Equal("USB: CONNECTED", window.StatusText3);
                Assert.Equal("Serial Number: 123456789", window.StatusText1);
                Assert.Equal("Software Rev: 1.0.4.1968", window.StatusText2);
                // The language page on a first start, the login list afterwards.
                Assert.Contains(screen, new[] { "SetupLanguage", "Login" });
            }
            finally
            {
                if (window != null)
                    window.Close();
                Environment.SetEnvironmentVariable(HidDataLink.ENDPOINT_VARIABLE, null);
                pipette.Stop();
            }
        }
    }
}
