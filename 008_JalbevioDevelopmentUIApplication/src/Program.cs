using System;
using System.IO;
using System.Windows.Forms;
using log4net;
using log4net.Appender;
using log4net.Config;
using log4net.Core;
using log4net.Layout;
using log4net.Repository.Hierarchy;

namespace Jalbevio.Development.UIApplication
{
    /// <summary>
    /// The terminal's start: logging, the window and its panels, the terminal engine and the
    /// timer that runs it.
    /// </summary>
    public static class Program
    {
        public const string LOG_FILE_NAME = "PipetteTerminalLog.txt";

        [STAThread]
        public static void Main()
        {
            ConfigureLogging();
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            MainWindow window = StartTerminal();
            Application.Run(window);
        }

        /// <summary>
        /// Logs to a file in the application data folder, beside the installer's log
        /// (UicCopyLogFiles copies both).
        /// </summary>
        public static void ConfigureLogging()
        {
            string logFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
                                            UIAppConstants.APP_VENDOR_NAME, "LogFiles");
            Directory.CreateDirectory(logFolder);

            PatternLayout layout = new PatternLayout("%date %-5level [%thread] %logger - %message%newline");
            layout.ActivateOptions();
            FileAppender appender = new FileAppender();
            appender.File = Path.Combine(logFolder, LOG_FILE_NAME);
            appender.AppendToFile = true;
            appender.LockingModel = new FileAppender.MinimalLock();
            appender.Layout = layout;
            appender.ActivateOptions();

            Hierarchy hierarchy = (Hierarchy)LogManager.GetRepository(typeof(Program).Assembly);
            hierarchy.Root.Level = Level.Warn;
            BasicConfigurator.Configure(hierarchy, appender);
        }

        /// <summary>
        /// Creates the window and its panels, starts the terminal on them (in the order Start
        /// names them) and starts the timer that runs it.
        /// </summary>
        public static MainWindow StartTerminal()
        {
            MainWindow window = new MainWindow();
            PipettePanel pipette = new PipettePanel(window);
            SetupListPanel setup = new SetupListPanel(window);
            SetupListPanel editor = new SetupListPanel(window);
            SetupListPanel list = new SetupListPanel(window);
            SetupListPanel fileList = new SetupListPanel(window);
            TextEditPanel textEdit = new TextEditPanel(window, false);
            MessagePanel message = new MessagePanel(window);
            SetupListPanel setupList = new SetupListPanel(window);
            TextEditPanel numericEdit = new TextEditPanel(window, true);
            TipLoadAdjustPanel tipLoadAdjust = new TipLoadAdjustPanel(window);

            PipetteTerminalMain terminal = new PipetteTerminalMain();
            terminal.Start(window, pipette, setup, editor, list, fileList, textEdit, message, setupList, numericEdit, tipLoadAdjust);
            window.Run(terminal);
            return window;
        }
    }
}
