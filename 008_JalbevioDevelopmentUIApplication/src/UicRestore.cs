/*
 * Restores the application's data folder from a chosen .rtb zip archive in the backup folder,
 * shown as a pop-up that the UI engine drives through EventHandler. Entry and Setup show a warning
 * with Continue and Cancel keys, and Continue opens the list selector with the backups found. When
 * the selector hands control back, ExecRestore moves the current data folder aside and extracts
 * user folders and system data from the archive. If extraction fails, it moves the saved folder
 * back. The flags _selectingFile and _restoreDone decide what each COMP_REENTER does next: run the
 * restore, exit, or redraw the pop-up.
 */
using log4net;
using log4net.Config;
using Jalbevio.Development.UIApplication.Properties;
using Jalbevio.Development.UIEngine;
using System;
using System.IO;
using System.IO.Compression;
using System.Windows.Forms;

namespace Jalbevio.Development.UIApplication {
    /// <summary>
    /// 復元処理
    /// </summary>
    public class UicRestore : UIComponent {
        /// <summary>モジュールID</summary>
        public const string ModuleID = "Restore";

        /// <summary>ロガーを取得</summary>
        static readonly ILog log = LogManager.GetLogger(typeof(PipetteTerminalMain));
        /// <summary>
        /// Singletons are fetched once in the constructor, while _pc and _ls are looked up from the
        /// engine on every Entry.
        /// </summary>
        private MainFrame _mf;
        private PipetteDataProxy _pdp;
        private MessageFrame _msgf;
        private PromptComp _pc;
        private UicListSelector _ls;
        private TerminalSettings _ts;
        /// <summary>
        /// Set once the list selector has been opened, so that the next COMP_REENTER reads its
        /// choice; Entry clears it.
        /// </summary>
        private bool _selectingFile;
        /// <summary>
        /// Set after every outcome of ExecRestore, whether success, failure or rollback, so that
        /// the next COMP_REENTER, coming back from the result prompt, closes the component.
        /// </summary>
        private bool _restoreDone;
        /// <summary>
        /// Full archive path, rebuilt in EventHandler from the selected name just before
        /// ExecRestore runs.
        /// </summary>
        private string _restoreFile;

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public UicRestore() : base(ModuleID) {
            _mf = MainFrame.Instance;
            _msgf = MessageFrame.Instance;
            _pdp = PipetteDataProxy.Instance;
            _ts = TerminalSettings.Instance;
        }

        /// <summary>
        /// 「終了」ボタンクリックイベント処理
        /// </summary>
        private void SKExit() {
            _uie.Exit();
        }

        /// <summary>
        /// Restore実行
        /// </summary>
        private void SKContinue() {
            // With no backup folder, or no .rtb files in it, a warning prompt is shown instead and
            // _selectingFile stays false, so returning from the prompt only redraws the pop-up.
            if (Directory.Exists(UIAppConstants.BACKUP_PATH)) {
                string[] files = Directory.GetFiles(UIAppConstants.BACKUP_PATH, "*.rtb");
                int i;
                if (files.Length == 0) {
                    _pc.InvokeContinue(MessageIconType.WARNING, Resources.PID_MS_RESTORE_SETTINGS,
                        Resources.PID_MS_This_device_does_not_contain + "\n" + Resources.PID_MS_Please_insert_another_device, 0, 0, null);
                }
                else {
                    // Reduces each path to a bare name for display, e.g.
                    // "<BACKUP_PATH>settings.rtb" becomes "settings"; EventHandler appends ".rtb"
                    // and combines it with BACKUP_PATH again to rebuild the path.
                    for (int j = 0; j < files.Length; j++) {
                        i = files[j].IndexOf(UIAppConstants.BACKUP_PATH);
                        if (i >= 0) {
                            files[j] = files[j].Remove(i, UIAppConstants.BACKUP_PATH.Length);
                        }
                        i = files[j].IndexOf(".rtb");
                        if (i >= 0) {
                            files[j] = files[j].Remove(i, ".rtb".Length);
                        }
                    }
                    _ls.Invoke(files, Resources.PID_MS_RESTORE_SETTINGS, Resources.PID_MS_Select_a_backup_to_restore);
                    _selectingFile = true;
                }
            }
            else {   // D:\ 存在しない
                _pc.InvokeContinue(MessageIconType.WARNING, Resources.PID_MS_RESTORE_SETTINGS, 
                    Resources.PID_MS_No_external_memory_device_was + "\n" 
                    + Resources.PID_MS_Please_insert_device_before, 0, 0, null);
            }
        }

        /// <summary>
        /// 初期化
        /// </summary>
        protected override void Setup() {
            base.Setup();

            // Pop-up mode (with backgroung hatching)
            _mf.SetPopupMode(2);
            _msgf.Reset();
            _msgf.SetHead(Resources.PID_MS_RESTORE_SETTINGS);
            _msgf.SetBody(Resources.PID_MS_WARNING_Restore_overwrites_all + "\n"
                + Resources.PID_MS_This_function_requires_an_external + "\n"
                + Resources.PID_MS_Insert_the_device_and_press, 1);
            _msgf.ShowFrame();

            // Set soft-keys
            _mf.SetSoftKey(SoftKey.LEFT, Resources.PID_SK_CONTINUE, SKContinue, true);
            _mf.SetSoftKey(SoftKey.RIGHT, Resources.PID_SK_CANCEL, SKExit, true);
        }

        /// <summary>
        /// 新規エントリー
        /// </summary>
        private void Entry() {
            // Paired with ExitPopupWindow on COMP_EXIT.
            _mf.EnterPopupWindow();
            _pc = (PromptComp)_uie.GetComponentById("PromptComp");
            _ls = (UicListSelector)_uie.GetComponentById("ListSelector");
            // Clearing both flags stops a previous session's state from making the first reentry
            // exit or restore at once.
            _selectingFile = false;
            _restoreDone = false;
            _msgf.ShowFrame();
            Setup();
        }

        /// <summary>
        /// 再エントリー
        /// </summary>
        private void Reentry() {
            // Used when returning from a warning prompt or a cancelled selector, to redraw the
            // warning and soft keys.
            Setup();
        }

        /// <summary>
        /// リストアを実行
        /// </summary>
        private void ExecRestore() {
            // 既存データをバックアップ
            try {
                // Moves the live data folder to the save path as a rollback copy; an older save is
                // deleted first because Directory.Move fails if the target exists. An empty data
                // folder is then recreated as the extraction target.
                string savePath = _ts.GetApplicationRestoreSavePath();
                if (Directory.Exists(savePath)) {
                    Directory.Delete(savePath, true);
                }
                Directory.Move(_ts.GetApplicationFilePath(), savePath);
                Directory.CreateDirectory(_ts.GetApplicationFilePath());
            }
            catch (Exception ex) {
                // If the data cannot be set aside, nothing is extracted; _restoreDone is set so
                // that the error prompt's return closes the component.
                log.Error("ExecRestore: Restore save of original database failed - " + ex.ToString());
                _pc.InvokeContinue(MessageIconType.ERROR, Resources.PID_MS_RESTORE_SETTINGS,
                    Resources.PID_MS_Restore_failed_Check_log_for, 0, 0, null);
                _restoreDone = true;
            }
            if (!_restoreDone) {
                // 復元実行
                try {
                    using (ZipArchive za = ZipFile.OpenRead(_restoreFile)) {
                        string s;
                        int p;
                        foreach (ZipArchiveEntry zae in za.Entries) {
                            // Only entries under PTUsers and entries starting with
                            // PTSystemData.dat are extracted; all other archive entries are
                            // ignored.
                            if (zae.FullName.StartsWith(@"PTUsers", StringComparison.OrdinalIgnoreCase)) {
                                s = zae.FullName;
                                // Skips "PTUsers" plus one separator and cuts at the next
                                // separator to get the user ID, e.g. "PTUsers/u01/data.dat" gives
                                // "u01/data.dat" and then "u01".
                                p = @"PTUsers".Length + 1;
                                s = s.Substring(p);
                                // Backups made by ZipFile.CreateFromDirectory (.NET Framework 4.6.1
                                // and later, and Mono) separate entry names with '/'.
                                p = s.IndexOfAny(new[] { '\\', '/' });
                                s = s.Remove(p);
                                // Folders whose name UserManager does not accept as a user ID are
                                // not restored.
                                if (UserManager.Instance.IsValidUserID(s)) {
                                    // UserIDのディレクトリだけ復元
                                    s = Path.Combine(_ts.GetApplicationFilePath(), zae.FullName);
                                    // The combined path is normalised, so an entry name holding
                                    // ".." segments that would lead outside the data folder is
                                    // logged and skipped.
                                    if (!IsInsideFolder(_ts.GetApplicationFilePath(), s)) {
                                        log.Warn("ExecRestore: Skipped entry outside application folder - " + zae.FullName);
                                        continue;
                                    }
                                    FileInfo fi = new FileInfo(s);
                                    // ExtractToFile does not create missing folders, so the parent
                                    // is made first.
                                    if (!fi.Directory.Exists) {
                                        fi.Directory.Create();
                                    }
                                    // Entries ending in a separator are folder entries; their
                                    // folder was created just above, and only file entries are
                                    // extracted.
                                    if (!s.EndsWith("\\") && !s.EndsWith("/")) {  // ファイルの場合のみExtractを実行
                                        // ExtractToFile without the overwrite flag throws if the
                                        // file already exists; the folder was emptied above, so
                                        // only a repeated entry name would hit that.
                                        zae.ExtractToFile(Path.Combine(_ts.GetApplicationFilePath(), zae.FullName));
                                    }
                                } //IsValidUserID
                            } else if (zae.FullName.StartsWith(@"PTSystemData.dat", StringComparison.OrdinalIgnoreCase)) {
                                // subdata/PTSystemData
                                s = Path.Combine(_ts.GetApplicationFilePath(), zae.FullName);
                                if (!IsInsideFolder(_ts.GetApplicationFilePath(), s)) {
                                    log.Warn("ExecRestore: Skipped entry outside application folder - " + zae.FullName);
                                    continue;
                                }
                                FileInfo fi = new FileInfo(s);
                                if (!fi.Directory.Exists) {
                                    fi.Directory.Create();
                                }
                                // Names ending in a backslash are treated as folder entries and
                                // only get their folder created.
                                if (!s.EndsWith("\\")) {  // ファイルの場合のみExtractを実行
                                    zae.ExtractToFile(Path.Combine(_ts.GetApplicationFilePath(), zae.FullName));
                                }                            
                            }
                        } //eo za.Entrys
                    } //eo using

                    // update all UsersLoginData
                    TerminalSystemData.Instance.UpdateAllLoginData();
                    // Login data and user data are reloaded from the newly extracted files before
                    // success is reported.
                    TerminalSystemData.Instance.RefreshAll();

                    // update user subdata
                    UserManager.Instance.SetupUserData();

                    _pc.InvokeContinue(MessageIconType.INFO, Resources.PID_MS_RESTORE_SETTINGS,
                        Resources.PID_MS_Restore_completed_successfully, 0, 0, null);
                    _restoreDone = true;
                }
                catch (Exception ex) {
                    // Any failure while extracting or reloading leaves _restoreDone false, which
                    // starts the rollback below.
                    log.Error("ExecRestore: Restore from backup failed - " + ex.ToString());
                }
                // リストア自体が失敗した場合の処理
                if (!_restoreDone) {
                    // Rollback deletes the partly restored folder and moves the saved copy back. A
                    // failure here is only logged, and the error prompt is shown either way.
                    try {
                        // バックアップ参照
                        if (Directory.Exists(_ts.GetApplicationFilePath())) {
                            Directory.Delete(_ts.GetApplicationFilePath(), true);
                        }
                        Directory.Move(_ts.GetApplicationRestoreSavePath(), _ts.GetApplicationFilePath());
                    }
                    catch (Exception ex) {
                        log.Error("ExecRestore: Emergency save restore failed: " + ex.ToString());
                    }
                    _pc.InvokeContinue(MessageIconType.ERROR, Resources.PID_MS_RESTORE_SETTINGS,
                        Resources.PID_MS_Restore_failed_Check_log_for, 0, 0, null);
                    _restoreDone = true;
                }
            }
        }

        /// <summary>
        /// パスがフォルダ内にあるかを判定
        /// </summary>
        private static bool IsInsideFolder(string baseDir, string path) {
            // Both paths go through GetFullPath so relative parts are resolved before comparing.
            string root = Path.GetFullPath(baseDir);
            // The trailing separator stops a sibling folder from matching, e.g. root "C:\App"
            // would otherwise accept "C:\App2\x"; the comparison ignores case.
            if (!root.EndsWith(Path.DirectorySeparatorChar.ToString())) {
                root += Path.DirectorySeparatorChar;
            }
            return Path.GetFullPath(path).StartsWith(root, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// イベントハンドラー
        /// </summary>
        /// <param name="uiEvent">イベント</param>
        public override bool EventHandler(UIEvent uiEvent) {
            // Only events passed to MainFrame in the default case can return true; every case
            // handled here returns false.
            bool handled = false;

            switch (uiEvent.EventCode) {
                case UIEventCode.COMP_ENTER:
                    Entry();
                    break;
                case UIEventCode.COMP_REENTER:
                    // After a restore attempt, any return to this component closes it.
                    if (_restoreDone) {
                        _uie.Exit();
                    }
                    else if (_selectingFile && !_ls.WasCanceled()) {
                        // ファイル名が選択されている
                        string file = _ls.LastSelection() + ".rtb";
                        // Rebuilds the full archive path from the bare name shown in the list.
                        _restoreFile = Path.Combine(UIAppConstants.BACKUP_PATH, file);
                        ExecRestore();
                    }
                    else {
                        // 再エントリー
                        Reentry();
                    }
                    break;
                // The close button acts the same as the Cancel soft key.
                case UIEventCode.BT_CLOSE:   // right
                    SKExit();
                    break;
                case UIEventCode.COMP_EXIT:
                    // Leaves the pop-up entered in Entry.
                    _mf.ExitPopupWindow();
                    break;
                default:
                    handled = _mf.EventHandler(uiEvent);
                    break;
            }
            return handled;
        }
    }
}
