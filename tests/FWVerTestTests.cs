using System.Collections.Concurrent;
using Jalbevio.Stubs;
using Xunit;

namespace Jalbevio.Tests
{
    public class FWVerTestTests
    {
        static readonly string Exe = Repo.ProgramPath("005_FWVerTest", "FWVerTest.exe");

        [Fact]
        public void ExitCodeFollowsTheInstrumentsVersionAndFailuresReachTheMonitor()
        {
            Instrument pipette = new Instrument("1.0.4.1968", 128) { Log = null };
            pipette.Start(0);
            BlockingCollection<string> monitor = new BlockingCollection<string>();
            // The listener is a background thread, so it does not keep the test process alive.
            UpgradeMonitor.Start(UpgradeMonitor.PIPE_NAME, monitor.Add);
            string endpoint = "127.0.0.1:" + pipette.Port, output, message;

            Assert.Equal(0, Repo.Run(Exe, "1.0.4.1968", out output, "JALBEVIO_RAP_ENDPOINT", endpoint));
            Assert.Contains("Installed firmware version: 1.0.4.1968", output);

            Assert.Equal(1, Repo.Run(Exe, "1.0.4.1969", out output, "JALBEVIO_RAP_ENDPOINT", endpoint));
            Assert.True(monitor.TryTake(out message, 5000));
            Assert.Equal("<STATUS>Upgrade the instrument firmware to V1.0.4.1969 and repeat the installation!", message);

            Assert.Equal(4, Repo.Run(Exe, "1.0.4.1968", out output, "JALBEVIO_RAP_ENDPOINT", ""));
            Assert.True(monitor.TryTake(out message, 5000));
            Assert.Contains("connect instrument before upgrade", message);
            pipette.Stop();
        }
    }
}
