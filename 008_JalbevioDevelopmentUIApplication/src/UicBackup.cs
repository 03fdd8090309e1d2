namespace Jalbevio.Development.UIApplication
{
    using System;
    using System.IO;
    using System.IO.Compression;
    using log4net;
    using Jalbevio.Development.E4Remote;
    using Jalbevio.Development.RAP;
    using Jalbevio.Development.UIEngine;
    using Properties;

    /// <summary>
    /// Walks the user through backing up the application's data folder as a zip archive on the
    /// removable drive. Continue opens a text-edit popup for a name, or warns when BACKUP_PATH
    /// doesn't exist. Results of the text edit and prompt popups come back as COMP_REENTER events
    /// and are told apart by EventReference and two flags. A name that already exists triggers a
    /// yes/no overwrite prompt before ExecBackup runs. After the final success or failure prompt is
    /// acknowledged, the component exits.
    /// </summary>
    public class UicBackup : UIComponent
    {
        public const string ModuleID = "Backup";

        private static readonly ILog log = LogManager.GetLogger(typeof(UicBackup));
        MainFrame _mf;
        PipetteDataProxy _pdp;
        MessageFrame _msgf;
        UicTextEdit _te;
        PromptComp _pc;
        TerminalSettings _ts;
        /// <summary>
        /// Set by ExecBackup on success or failure; checked first on re-entry so the
        /// acknowledgement closes the component.
        /// </summary>
        bool _backupDone;
        /// <summary>
        /// Set when the overwrite prompt is showing, so the next re-entry reads its answer.
        /// </summary>
        bool _requestDelete;
        /// <summary>
        /// Full path of the archive, built from the entered name plus BACKUP_EXTENSION.
        /// </summary>
        string _backupFilePath;

        public UicBackup() : base(ModuleID)
        {
            _mf = MainFrame.Instance;
            _msgf = MessageFrame.Instance;
            _pdp = PipetteDataProxy.Instance;
            _ts = TerminalSettings.Instance;
        }

        private void SKExit()
        {
            _uie.Exit();
        }

        private void SKBackup()
        {
            // The drive counts as present only if the folder exists.
            if (Directory.Exists(UIAppConstants.BACKUP_PATH))
            {
                _te.InvokePopup(Properties.Resources.PID_MS_Backup_Name_Caps, // Title
                    Properties.Resources.PID_MS_Backup_Name,     // Msg
                    "",                         // No initial value
                    20,                         // Limit to 20 chars
                    false);                     // Not a numeric edit
            }
            else
            {
                // No external drive located
                _pc.InvokeContinue(MessageIconType.WARNING,
                    Properties.Resources.PID_MS_BACKUP_SETTINGS,
                    Properties.Resources.PID_MS_No_external_memory_device_was + "\n" +
                    Properties.Resources.PID_MS_Please_insert_device_before, 0, 0, null);
            }
        }

        /// <summary>
        /// The old file is deleted first because ZipFile.CreateFromDirectory throws when the target
        /// already exists. Any exception, including from the delete, is logged and reported
        /// instead.
        /// </summary>
        private void ExecBackup()
        {
            try
            {
                if (File.Exists(_backupFilePath))
                {
                    File.Delete(_backupFilePath);
                }

                // Archives the whole application file path folder chosen in TerminalSettings.
                ZipFile.CreateFromDirectory(_ts.GetApplicationFilePath(), _backupFilePath);

                _pc.InvokeContinue(MessageIconType.INFO,
                    Properties.Resources.PID_MS_BACKUP_SETTINGS,
                    Properties.Resources.PID_MS_Backup_completed_successfully, 0, 0, null);

                _backupDone = true; // So we know once the message has been acknowledged
            }
            catch (Exception ex)
            {
                log.Error("ExecBackup failed to create backup. Exception: " + ex.ToString());

                _pc.InvokeContinue(MessageIconType.ERROR,
                    Properties.Resources.PID_MS_BACKUP_SETTINGS,
                    Properties.Resources.PID_MS_Backup_Failed_Check_log_for, 0, 0, null);

                _backupDone = true; // So we know once the message has been acknowledged
            }
        }

        /// <summary>
        /// Left soft key runs SKBackup and right exits; Setup runs again on every plain re-entry.
        /// </summary>
        protected override void Setup()
        {
            base.Setup();

            _mf.SetPopupMode(PopupMode.NORMAL);
            _msgf.Reset();
            _msgf.SetHead(Resources.PID_MS_BACKUP_SETTINGS);
            _msgf.SetBody(Resources.PID_MS_Backup_requires_an_external + "\n" +
                Resources.PID_MS_Insert_the_device_and_press_CONTINUE, 1);
            _msgf.ShowFrame();

            // Configure soft key event handlers
            _mf.SetSoftKey(SoftKey.LEFT, Properties.Resources.PID_SK_CONTINUE, SKBackup, true);
            _mf.SetSoftKey(SoftKey.RIGHT, Properties.Resources.PID_SK_CANCEL, SKExit, true);
        }

        private void Entry()
        {
            _mf.EnterPopupWindow();
            // Looked up on each entry and used later to match EventReference on re-entry.
            _te = (UicTextEdit)_uie.GetComponentById(UicTextEdit.ModuleID);
            _pc = (PromptComp)_uie.GetComponentById(PromptComp.ModuleID);

            _backupDone = false;
            _requestDelete = false;
            _msgf.ShowFrame();

            _backupDone = false;

            Setup();
        }

        private void Reentry()
        {
            Setup();
        }

        public override bool EventHandler(UIEvent uiEvent)
        {
            bool handledEvent = false;

            switch (uiEvent.EventCode)
            {
                case UIEventCode.COMP_ENTER:
                    Entry();
                    break;

                case UIEventCode.COMP_REENTER:
                    // Checked before EventReference, so the success or failure prompt's return
                    // always exits.
                    if (_backupDone)
                    {
                        // Exit after the prompt has completed
                        _uie.Exit();
                    }
                    else if (uiEvent.EventReference == _te)
                    {
                        string backupName = _te.GetResult();
                        // A canceled edit or empty name returns to the start message.
                        if (!_te.EditCanceled() && backupName.Length > 0)
                        {
                            string restoreFileName = backupName + UIAppConstants.BACKUP_EXTENSION;

                            _backupFilePath = Path.Combine(UIAppConstants.BACKUP_PATH, restoreFileName);

                            if (File.Exists(_backupFilePath))
                            {
                                // Confirm overwrite if file already exists
                                _pc.Invoke(MessageIconType.INFO,
                                    Properties.Resources.PID_MS_BACKUP_SETTINGS,
                                    "\n" + Properties.Resources.PID_MS_Backup_with_name_ +
                                    " " + backupName + " " + Properties.Resources.PID_MS_already_exists_Do_you_want_to,
                                    0, 0, null,
                                    Properties.Resources.PID_SK_YES, Properties.Resources.PID_SK_NO);

                                // Set after invoking the prompt so the re-entry that follows reads
                                // its answer.
                                _requestDelete = true;
                            }
                            else
                            {
                                ExecBackup();
                            }
                        }
                        else
                        {
                            Reentry();  // Try again
                        }
                    }
                    else if (_requestDelete)
                    {
                        _requestDelete = (false);   // One shot
                        // The left key carries the Yes label, so only Yes overwrites; any other
                        // key exits without a backup.
                        if (_pc.GetLastKey() == SoftKey.LEFT)
                        {
                            ExecBackup();
                        }
                        else
                        {
                            _uie.Exit();    // Abort
                        }
                    }
                    else
                    {
                        // Any re-entry that isn't from the text edit, with neither flag set,
                        // re-runs Setup.
                        Reentry();  // Should not get here, but re-enter
                    }
                    break;

                case UIEventCode.BT_CLOSE: // Exit
                    SKExit();
                    break;

                case UIEventCode.COMP_EXIT:
                    _mf.ExitPopupWindow();
                    break;

                default:
                    handledEvent = _mf.EventHandler(uiEvent);
                    break;
            }

            return handledEvent;
        }
    }
}
