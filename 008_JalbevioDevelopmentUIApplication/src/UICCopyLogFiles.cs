/*
 * Runs a popup for copying log files to the backup path, driven by UI engine events. COMP_ENTER
 * enters the popup, fetches the shared prompt component and shows the instructions with CONTINUE
 * and CANCEL soft keys. CONTINUE copies the files and reports the outcome through PromptComp. When
 * that prompt returns, COMP_REENTER exits if a copy was attempted, and otherwise redraws the
 * instructions so the user can retry.
 */
using System;
using System.IO;

using Jalbevio.Development.UIEngine;
using Jalbevio.Development.UIApplication.Properties;



namespace Jalbevio.Development.UIApplication
{
    /// <summary>
    /// Popup screen that copies the application's log file, and the installer log if it exists, to
    /// the root of the removable drive (UIAppConstants.BACKUP_PATH) when the user presses CONTINUE.
    /// </summary>
    public class UicCopyLogFiles : UIComponent
    {
        public const string ModuleID = "CopyLogFiles";
        private const string installerLogFilePath = @"C:\ProgramData\Jalbevio\LogFiles\PTInstallerLog.txt";
        private static readonly string BACKUP_PATH = UIAppConstants.BACKUP_PATH;

        MainFrame _mf;
        PipetteDataProxy _pdp;
        MessageFrame _msgf;
        UicTextEdit _te;
        PromptComp _pc;
        TerminalSettings _ts;
        bool _copyDone;
        bool _requestDelete;
        string _copyFilePath;
        string _logFilePath;

        private static readonly log4net.ILog log = log4net.LogManager.GetLogger(typeof(UicBackup));

        public UicCopyLogFiles()
            : base(ModuleID)
        {
            _mf = MainFrame.Instance;
            _msgf = MessageFrame.Instance;
            _pdp = PipetteDataProxy.Instance;
            _ts = TerminalSettings.Instance;
        }

        // Gets the full file path to the log file
        public string GetLogFileName()
        {
            // Takes the file of the first appender whose type is exactly FileAppender or
            // RollingFileAppender; a subclass of either is not matched, and with no match the
            // result stays null.
            string fullLogFilename = null;
            log4net.Appender.IAppender[] appenders = log.Logger.Repository.GetAppenders();
            foreach (log4net.Appender.IAppender appender in appenders)
            {
                Type tp = appender.GetType();
                if (tp.Equals(typeof(log4net.Appender.FileAppender)) || tp.Equals(typeof(log4net.Appender.RollingFileAppender)))
                {
                    // RollingFileAppender derives from FileAppender in log4net, so this cast works
                    // for both.
                    fullLogFilename = ((log4net.Appender.FileAppender)appender).File;
                    break;
                }
            }

            return fullLogFilename;
        }


        private void SKExit()
        {
            _uie.Exit();
        }

        private void SKCopy()
        {
            // Without the backup directory, the user is told to insert a device and the popup
            // stays open, since _copyDone remains false.
            if (Directory.Exists(BACKUP_PATH))
            {
                //Copy the UIApplication log file to the flash drive
                _logFilePath = GetLogFileName();
                // If no log file is found, including a null name, File.Exists is false and nothing
                // is copied or shown.
                if (File.Exists(_logFilePath))
                {
                    // The copy keeps the log's own file name at the root of the backup path.
                    _copyFilePath = Path.GetFileName(_logFilePath);
                    _copyFilePath = Path.Combine(BACKUP_PATH, _copyFilePath);

                    try
                    {
                        //If the file already exists on the flash drive, delete it.
                         if (File.Exists(_copyFilePath))
                        {
                             // Existing copies are deleted first because File.Copy without the
                             // overwrite flag throws when the target exists.
                             File.Delete(_copyFilePath);
                         }

                         File.Copy(_logFilePath, _copyFilePath);

                         //Copy the Installer log file to the flash drive if it exists
                         if (File.Exists(installerLogFilePath))
                         {
                             _copyFilePath = Path.GetFileName(installerLogFilePath);
                             _copyFilePath = Path.Combine(BACKUP_PATH, _copyFilePath);

                             if (File.Exists(_copyFilePath))
                             {
                                 File.Delete(_copyFilePath);
                             }

                             File.Copy(installerLogFilePath, _copyFilePath);
                         }

                         // _pc was fetched in Entry, which must run before this soft key can be
                         // pressed.
                         _pc.InvokeContinue(MessageIconType.INFO, Resources.PID_MS_COPY_LOG_FILES, Resources.PID_MS_Copy_completed_successfully, 0, 0, null);
                         _copyDone = true;
                    }
                    catch (Exception e)
                    {
                        // Both copies share one try, so a failure on the installer log after the
                        // application log was copied still reports failure; either way _copyDone
                        // ends the popup when the prompt returns.
                        log.Error("ExecCopy failed to create backup. Exception: " + e.ToString());

                         _pc.InvokeContinue(MessageIconType.ERROR, Resources.PID_MS_COPY_LOG_FILES, Resources.PID_MS_Copy_Failed_Check_log_for, 0, 0, null);
                         _copyDone = true;
                    }
                }
            }
            else
            {
                _pc.InvokeContinue(MessageIconType.WARNING, Resources.PID_MS_COPY_LOG_FILES, Resources.PID_MS_No_external_memory_device_was + "\n" + Resources.PID_MS_Please_insert_device_before, 0, 0, null);
            }
        }

        private void ExecCopy()
        {
        }

        protected override void Setup()
        {
            base.Setup();

            // Setup rebuilds the whole message and soft keys, which is why Reentry can call it
            // again after a prompt.
            _mf.SetPopupMode(0);
            _msgf.Reset();
            _msgf.SetHead(Resources.PID_MS_COPY_LOG_FILES);
            _msgf.SetBody(Resources.PID_MS_CopyLogFiles_requires_an_external + "\n" + Resources.PID_MS_Insert_the_copy_device_and_press_CONTINUE, 1);
            _msgf.ShowFrame();
            _mf.SetSoftKey(SoftKey.LEFT, Resources.PID_SK_CONTINUE, new SoftKeyHandler(SKCopy), true);
            _mf.SetSoftKey(SoftKey.RIGHT, Resources.PID_SK_CANCEL, new SoftKeyHandler(SKExit), true);
        }

        private void Entry()
        {
            _mf.EnterPopupWindow();

            // Components are looked up by id from the UI engine each time the popup is entered.
            _te = (UicTextEdit)_uie.GetComponentById("TextEdit");
            _pc = (PromptComp)_uie.GetComponentById("PromptComp");

            _copyDone = false;
            _requestDelete = false;

            _msgf.ShowFrame();
            Setup();
        }

        private void Reentry()
        {
            Setup();
        }

        public override bool EventHandler(UIEvent uiEvent)
        {
            bool handled = false;
            switch (uiEvent.EventCode)
            {
                case UIEventCode.COMP_ENTER:
                    Entry();
                    break;

                case UIEventCode.COMP_REENTER:
                    // Reentry happens after the result prompt closes; a finished copy leaves,
                    // while the no-device warning leads back to the instructions.
                    if (_copyDone)
                    {
                        _uie.Exit();
                    }
                    else
                    {
                        Reentry();
                    }
                    break;

                case UIEventCode.BT_CLOSE:
                    SKExit();
                    break;

                case UIEventCode.COMP_EXIT:
                    _mf.ExitPopupWindow();
                    break;

                // Other events go to MainFrame, whose answer is the only value returned as
                // handled.
                default:
                    handled = _mf.EventHandler(uiEvent);
                    break;
            }

            return handled;
        }

    }
}
