using Jalbevio.Development.UIApplication;
using Xunit;

namespace Jalbevio.Tests
{
    /// <summary>The terminal's start (008 Program) with its real window and panels, on the stand-in instrument.</summary>
    public class PipetteTerminalStartTests
    {
        [Fact]
        public void StartConnectsToTheInstrumentAndShowsTheEnginesFirstScreen()
        {
            MainWindow window = TerminalSession.Window;
            Assert.Equal("USB: CONNECTED", window.StatusText3);
            Assert.Equal("Serial Number: 123456789", window.StatusText1);
            Assert.Equal("Software Rev: 1.0.4.1968", window.StatusText2);
            // The session starts from a first start (no data folder): the language page.
            Assert.Equal("SetupLanguage", TerminalSession.FirstScreen);
        }
    }
}
