using System.Diagnostics;
using System.IO;
using System.Threading;
using Xunit;

namespace Jalbevio.Tests
{
    /// <summary>The terminal program's start with no pipette answering and one in DFU mode (the DFU stand-in).</summary>
    public class TerminalStartupInstallTests
    {
        /// <summary>
        /// Runs a copy of the terminal's output folder with a firmware setup beside it and nothing
        /// listening at its endpoint: it starts the installer with that setup and closes.
        /// </summary>
        [Fact]
        public void StartWithAPipetteInDfuModeInstallsTheFirmwareSetupBesideTheTerminal()
        {
            string built = Path.GetDirectoryName(Repo.ProgramPath("008_JalbevioDevelopmentUIApplication", "PipetteTerminal.exe"));
            string dir = Path.Combine(Path.GetTempPath(), "JalbevioStartupInstall" + Process.GetCurrentProcess().Id);
            Directory.CreateDirectory(dir);
            foreach (string file in Directory.GetFiles(built))
                File.Copy(file, Path.Combine(dir, Path.GetFileName(file)), true);
            string setup = Path.Combine(dir, "JalbevioBST96UpgradeSetup_1.0.5.1999.exe");
            File.WriteAllText(setup, "");
            string record = Path.Combine(dir, "installer.txt");
            var psi = new ProcessStartInfo("mono", "\"" + Path.Combine(dir, "PipetteTerminal.exe") + "\"") { UseShellExecute = false };
            psi.EnvironmentVariables["JALBEVIO_RAP_ENDPOINT"] = "127.0.0.1:1";    // nothing listens there: no pipette answers
            psi.EnvironmentVariables["PTINSTALLER_RECORD"] = record;
            using (Process terminal = Process.Start(psi))
            {
                bool closed = terminal.WaitForExit(30000);
                if (!closed)
                    terminal.Kill();
                Assert.True(closed, "the terminal did not close");
            }
            Assert.True(SpinWait.SpinUntil(() => File.Exists(record), 10000), "the installer was not started");
            Assert.Contains("[" + setup + "] [/VERYSILENT /SUPPRESSMSGBOXES] [", File.ReadAllText(record));
            Directory.Delete(dir, true);
        }
    }
}
