/*
 * Drives a touch terminal that controls a remote pipetting instrument over a HID link. Start binds
 * each view frame to its view model, loads or creates the persisted system data, builds the
 * connection objects and registers the UI components with the shared UI engine.
 * UpdateConnectionStatus and Update are built to be called over and over. The first walks a
 * connect, reload and firmware-check sequence. The second starts the engine once the link is
 * online and then runs timed housekeeping on each tick. Touch input and polled instrument buttons
 * both end up as events queued on the UI engine.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Forms;
using log4net;
using Microsoft.Win32;
using Jalbevio.Development.E4Remote;
using Jalbevio.Development.RAP;
using Jalbevio.Development.UIApplication.Properties;
using Jalbevio.WindowsUtils;
using Jalbevio.Development.UIEngine;

namespace Jalbevio.Development.UIApplication {

    /// <summary>
    /// Application engine class
    /// </summary>
    public class PipetteTerminalMain {

        /// <summary>
        /// The vendor ID for this instrument
        /// </summary>
        public const uint MT_VENDOR_ID = 3768;

        /// <summary>
        /// The product ID for this instrument on connection
        /// </summary>
        public const uint E4_PRODUCT_ID = 12802;

        /// <summary>
        /// Max connect attempts
        /// </summary>
        private const int MAX_CONNECT_ATTEMPTS = 2;

        /// <summary>
        /// Max connect warnings
        /// </summary>
        private const int MAX_CONNECT_WARNINGS = 2;

        /// <summary>
        /// Main class logger
        /// </summary>
        private static readonly ILog log = LogManager.GetLogger(typeof(PipetteTerminalMain));
        
        /// <summary>
        /// Folder for the terminal's own data under the common application data folder; it holds
        /// the persisted system data file and is passed on to TerminalSettings.
        /// </summary>
        public string _applicationDataPath;

        /// <summary>
        /// Parent folder of _applicationDataPath, built in the constructor and also passed to
        /// TerminalSettings.
        /// </summary>
        public string _applicationBasePath;

        /// <summary>
        /// Reference to the singleton UI engine
        /// </summary>
        private Jalbevio.Development.UIEngine.UIEngine _uie;

        /// <summary>
        /// Reference to the Main View Frame
        /// </summary>
        private MainFrame _mf;

        /// <summary>
        /// Reference to the Setup View Frame
        /// </summary>
        private SetupFrame _sf;

        /// <summary>
        /// Reference to the Editor View Frame
        /// </summary>
        private EditorFrame _ef;

        /// <summary>
        /// Reference to the List View Frame
        /// </summary>
        private ListFrame _lf;

        /// <summary>
        /// Reference to the File List View Frame
        /// </summary>
        private FileListFrame _flf;

        private PipetteFrame _pf;

        private TextEditFrame _tef;

        private NumericEditFrame _nef;

        /// <summary>
        /// Reference to the Message View
        /// </summary>
        private MessageFrame _mgf;

        /// <summary>
        /// Reference to the setup list view
        /// </summary>
        private SetupListFrame _slf;

        private TipLoadAdjustFrame _tlaf;

        /// <summary>
        /// Reference to the UIApp Main ViewModel
        /// </summary>
        private IMainViewModel _mvm;

        /// <summary>
        /// Reference to the Pipette Data Proxy
        /// </summary>
        private PipetteDataProxy _pdp;

        /// <summary>
        /// Reference to the display Remoting object
        /// </summary>
        private RemoteDisplayProxy _rdp;

        /// <summary>
        /// Reference to the ModeManager Remoting object
        /// </summary>
        private ModeManagerProxy _mmp;

        /// <summary>
        /// Reference to the PipetteEngine Remoting object
        /// </summary>
        private PipetteEngineProxy _pep;

        /// <summary>
        /// Reference to the Preset Manager
        /// </summary>
        private PresetManager _pmp;

        /// <summary>
        /// Reference to the persistant file version of the system data
        /// </summary>
        private ConfigFileServer _systemDataFileServer;

        /// <summary>
        /// Reference to the terminal system data singleton object
        /// </summary>
        private TerminalSystemData _tsd;

        private UicSetupLanguage _setupLanguage;

        private UicActiveSelector _modeSelector;

        /// <summary>
        /// Reference for the list of registered UIC components
        /// </summary>
        private ArrayList activeComponents;

        private ServiceMethods _serviceMethods;

        private PipetteMethods _pipetteMethods;

        private UIMethods _remoteUIMethods;

        /// <summary>
        /// Device paths that FindDevices fills by reference. Only entry 0 is ever tried for a
        /// connection, and ResetDeviceList blanks all ten entries.
        /// </summary>
        private string[] _devicePathNames = new string[10];

        /// <summary>
        /// Companion list to _devicePathNames, filled by the same FindDevices call and cleared with
        /// it.
        /// </summary>
        private string[] _deviceNumbers = new string[10];

        /// <summary>
        /// True until the first successful connection, so that _modeSelector.Reconnect can tell a
        /// first connect from a reconnect.
        /// </summary>
        private bool _firstConnection = true;

        private IMessageViewModel _messageViewModel;

        private ButtonManager _buttonManager;

        /// <summary>
        /// Counts "SM_EXIT" touch commands. ConnectionWaitExit reports true once it passes 2, and
        /// HandleRemoteConnectionFailure sets it back to zero.
        /// </summary>
        private int _exitCounter;

        /// <summary>
        /// Set by HandleRemoteConnectionFailure. The next Update consumes it by disconnecting and
        /// stopping engine processing until the link is back online.
        /// </summary>
        private bool _launchConnectionDialog;

        /// <summary>
        /// Restarted on each accepted touch event; its elapsed time drives the auto-shutdown check
        /// in Update.
        /// </summary>
        private Stopwatch _touchTimer;

        private bool _newSWVersion;

        /// <summary>
        /// Milliseconds accumulated since the last remote-button poll. Its start value of 100 makes
        /// the first Update tick (any positive period) poll at once.
        /// </summary>
        private int _eventUpdateCtr = 100;

        /// <summary>
        /// Milliseconds accumulated since the last battery readout. Its start value of 4999 makes
        /// the first tick with a period of 2 ms or more read the battery straight away.
        /// </summary>
        private int _batteryCheckCtr = 4999;
        /// <summary>
        /// Battery level as 0 to 100, scaled from the 0 to 1 fraction that Windows Forms reports;
        /// 255 (unknown) becomes 25500 here.
        /// </summary>
        private double _batteryLifePercent = 100;
        

        private ClientManager _connectionMgr;

        private ClientConnection _connection;

        private HidDataLink _dataLink;

        /// <summary>
        /// Reference to the instrument data client
        /// </summary>
        public RemoteDataClient _dataClient;

        private int _devicesFound;

        /// <summary>
        /// Online state seen on the previous poll. UpdateConnectionStatus compares it with the
        /// current state to detect connects and disconnects, and Update only starts the engine
        /// while it is true.
        /// </summary>
        private bool _onlineHist;

        /// <summary>
        /// Counts offline polls with an empty device list; every third one triggers a device
        /// rescan.
        /// </summary>
        private int _updateCtr;

        /// <summary>
        /// True from a successful Connect until the data-definition reload reports completion or an
        /// error. While true, UpdateConnectionStatus only tracks reload progress.
        /// </summary>
        private bool _isConnecting;

        /// <summary>
        /// Set only after the firmware check and the proxy relink succeed. A rise in IsOnline
        /// counts as a real connection only when this is also true.
        /// </summary>
        private bool _isConnected;

        /// <summary>
        /// Cached data definition for the instrument's event counter. It is fetched by name on the
        /// first ProcessRemoteEvents call and reused after that.
        /// </summary>
        private RemoteDataDef dievents;

        /// <summary>
        /// Milliseconds accumulated toward the 15-second check for unsaved system edits.
        /// </summary>
        private int _editCheckCtr;

        /// <summary>
        /// Keeps the RemotePowerOff call from repeating while the power-loss condition holds. It
        /// clears as soon as the condition ends, so a later loss calls it again.
        /// </summary>
        private bool _remotePowerDialogActive;

        /// <summary>
        /// Limits the low-battery warning to once per battery discharge. It resets whenever line
        /// power is reported online.
        /// </summary>
        private bool _powerWarning;

        /// <summary>
        /// True when the system data file did not exist at Start. The data server is then told this
        /// is a first startup, and UpdateAll runs on it.
        /// </summary>
        private bool _firstStartup;

        /// <summary>
        /// Consecutive reload failures since the last warning or successful connection. Together
        /// with _connectWarnings it decides between a warning dialog and an application restart.
        /// </summary>
        private int _connectAttempts;
        private int _connectWarnings;

        /// <summary>
        /// Milliseconds to sleep at the start of the next UpdateConnectionStatus call, which gives
        /// the instrument time after a disconnect before another attempt. It is cleared after one
        /// use.
        /// </summary>
        private int _updateDelay;

        /// <summary>
        /// False until Update finds the link online and starts the UI engine. A connection failure
        /// sets it back so that the startup sequence runs again on reconnect.
        /// </summary>
        private bool _engineStarted;

        private int[] eventArray = new int[10];

        /// <summary>
        /// Allows the firmware-installer launch for a device found in its firmware-update (DFU)
        /// state only once per run of the application.
        /// </summary>
        private bool _startupFWInstall = true;

        /// <summary>
        /// Constructor
        /// </summary>
        public PipetteTerminalMain() {
            // Terminal is always in en-US culture
            CultureInfo new_culture = CultureInfo.CreateSpecificCulture("en-US");
            // Setting both the current thread culture and the default for new threads fixes number
            // and clock formatting regardless of the operating system locale.
            System.Threading.Thread.CurrentThread.CurrentCulture = new_culture;
            CultureInfo.DefaultThreadCurrentCulture = new_culture;

            // Both paths sit under the machine-wide common application data folder, so every
            // Windows user of the terminal shares one system data file.
            _applicationBasePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Jalbevio");
            _applicationDataPath = Path.Combine(_applicationBasePath, "BenchSmart96");

            // Handle special powerchange events
            SystemEvents.PowerModeChanged += new PowerModeChangedEventHandler(OnPowerChange);
            // The stopwatch is created but not started here; it only begins timing when a touch
            // event calls Restart.
            _touchTimer = new Stopwatch();

            // Get the instance of the UI Engine (singleton) object
            _uie = Jalbevio.Development.UIEngine.UIEngine.Instance;
        }

        /// <summary>
        /// Handles system power mode changes, which are registered in the constructor. Resume and
        /// suspend are only logged at warning level, and other modes are ignored.
        /// </summary>
        private void OnPowerChange(object s, PowerModeChangedEventArgs e) {
            switch (e.Mode) {
                case PowerModes.Resume:
                    log.Warn("OnPowerChange: Resume Nofification Received");
                    break;
                case PowerModes.Suspend:
                    log.Warn("OnPowerChange: Suspend Nofification Received");
                    break;
                case PowerModes.StatusChange:
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Layout the frames and initialize the app core
        /// </summary>
        public void Start(IMainViewModel mvm, ISetupViewModel pvm, ISetupViewModel svm, ISetupViewModel evm, ISetupViewModel lvm,
                                      ISetupViewModel flvm, ITextEditViewModel tevm, IMessageViewModel msvm, ISetupViewModel slvm,
                                      ITextEditViewModel nevm, ITipLoadAdjustViewModel tlavm) {

            // The same literal version is shown in the status bar, compared with the stored system
            // data version, and written back to that data on a mismatch.
            log.Warn("Starting BenchSmart96 terminal application - Version: " + "1.0.4.1968");

            _mvm = mvm;
            _mvm.StatusText2 = Resources.PID_MS_Software_Rev + ": " + "1.0.4.1968";
            _mf = MainFrame.Instance;
            _mf.SetViewModel(mvm);
            // pvm is bound twice, once as a setup view model and once cast to IPipetteViewModel,
            // so the object passed in must implement both interfaces or the cast throws
            // InvalidCastException.
            _pf = PipetteFrame.Instance;
            _pf.SetViewModel(pvm);
            _pf.SetViewModel((IPipetteViewModel)pvm);
            _sf = SetupFrame.Instance;
            _sf.SetViewModel(svm);
            _ef = EditorFrame.Instance;
            _ef.SetViewModel(evm);
            _lf = ListFrame.Instance;
            _lf.SetViewModel(lvm);
            _flf = FileListFrame.Instance;
            _flf.SetViewModel(flvm);
            _tef = TextEditFrame.Instance;
            _tef.SetViewModel(tevm);
            _nef = NumericEditFrame.Instance;
            _nef.SetViewModel(nevm);
            _messageViewModel = msvm;
            _mgf = MessageFrame.Instance;
            _mgf.SetViewModel(msvm);
            _slf = SetupListFrame.Instance;
            _slf.SetViewModel(slvm);
            _tlaf = TipLoadAdjustFrame.Instance;
            _tlaf.SetViewModel(tlavm);
            _buttonManager = ButtonManager.Instance;

            // Get handles to the proxy objects
            _pdp = PipetteDataProxy.Instance;
            // These proxy singletons must be fetched before InitControllerConnection runs, because
            // that method hands the new data client and connection to each of them.
            _mmp = ModeManagerProxy.Instance;
            _pep = PipetteEngineProxy.Instance;
            _rdp = RemoteDisplayProxy.Instance;

            // A missing system data file is the only sign of a first startup. The check must come
            // before fileInfo.Directory.Create and ConfigFileServer, which may bring the path into
            // existence.
            String fullName = Path.Combine(_applicationDataPath, "PTSystemData.dat");
            FileInfo fileInfo = new FileInfo(fullName);
            if (!fileInfo.Exists) {
                _firstStartup = true;
            }

            // Create all the directories and subdirectories of the specified path
            fileInfo.Directory.Create();

            // The data file server wraps the file path, and TerminalSystemData reads and writes
            // its settings through it from here on.
            _systemDataFileServer = new ConfigFileServer(fullName);

            // Initialize the terminal singletons
            _tsd = TerminalSystemData.Instance;
            // On a first startup the data server is flagged as such, and UpdateAll is then called
            // so the data object writes its current values out.
            _tsd.SetDataServer(_systemDataFileServer, _firstStartup);
            if (_firstStartup) {
                _tsd.UpdateAll();
            }

            // Construct a file for updating system data changed in future releases
            if (!(_tsd.CurrentVersion.Equals("1.0.4.1968"))) {
                // A stored version that differs from this build's version is overwritten, and all
                // system data is rewritten. For example, data saved by an older build gets the
                // current version and is flushed again through UpdateAll.
                _newSWVersion = true;
                _tsd.CurrentVersion = "1.0.4.1968";
                _tsd.UpdateAll();
            }

            TerminalSettings setting = TerminalSettings.Instance;
            setting.SetApplicationFilePaths(_applicationDataPath, _applicationBasePath);

            // Attempt to connect to the instrument
            InitControllerConnection();

            // Locale/instrument specific setup object
            _setupLanguage = new UicSetupLanguage();

            // Mode selection object
            _modeSelector = new UicActiveSelector();

            // Initialize the array of UIC components
            activeComponents = new ArrayList();

            // These 3 must be loaded first! (in this order)
            HelpComp activeHelpComponent = new HelpComp();
            // The help component is both the engine's help handler and an entry in
            // activeComponents, so it is reachable both ways.
            _uie.SetHelpHandler(activeHelpComponent);
            activeComponents.Add(activeHelpComponent);
            activeComponents.Add(new EditComp());
            activeComponents.Add(new PromptComp());

            // The remaining components follow the three that must come first. Their relative order
            // carries no dependency that this code shows.
            activeComponents.Add(new UicMonCtrl());
            activeComponents.Add(new UicSettings());
            activeComponents.Add(new UicSetupMain());
            activeComponents.Add(new UicHeadChange());
            activeComponents.Add(new UicHeadChangeComplete());
            activeComponents.Add(new UicSetupGeneral());
            activeComponents.Add(new UicSetupAdmin());

            activeComponents.Add(new UicSetupBluetooth());

            activeComponents.Add(new UicSetupUsers());
            activeComponents.Add(new UicSetupDateTime());
            activeComponents.Add(new UicSetupModeAccess());
            activeComponents.Add(new UicSetupService());
            activeComponents.Add(new UicTipLoad());
            activeComponents.Add(new UicTipLoadPopUp());
            activeComponents.Add(new UicTipEject());
            activeComponents.Add(new UicTipEjectPopUp());
            activeComponents.Add(new UicBasic());
            activeComponents.Add(new UicAdvanced());
            activeComponents.Add(new UicMultiDisp());
            activeComponents.Add(new UicOptions());
            activeComponents.Add(new ArrayEditComp());
            activeComponents.Add(new UicPresets());
            activeComponents.Add(new UicPresetOptions());
            activeComponents.Add(new UicTextEdit());
            activeComponents.Add(new UicNumericTextEdit());
            activeComponents.Add(new UicNotAvailable());
            activeComponents.Add(new UicSetupInstButtons());
            activeComponents.Add(new UicLogout());
            activeComponents.Add(new UicLogin());
            activeComponents.Add(new UicFactoryReset());
            activeComponents.Add(new UicDilute());
            activeComponents.Add(new UicReverse());
            activeComponents.Add(new UicShutdown());
            activeComponents.Add(new UicInitPipette());
            activeComponents.Add(new UicConfirm());
            activeComponents.Add(new UicSystemInfo());
            activeComponents.Add(new UicAutoShutdown());
            activeComponents.Add(new UicRemotePowerOff());
            activeComponents.Add(new UicBackup());
            activeComponents.Add(new UicRestore());
            activeComponents.Add(new UicListSelector());
            activeComponents.Add(new UicUpgradeTerminal());
            activeComponents.Add(new UicUpgradeInstrument());
            activeComponents.Add(new UicErrorRecover());
            activeComponents.Add(new UicBatteryWarning());
            activeComponents.Add(new UicDiagnostics());
            activeComponents.Add(new UicNullFunction());
            activeComponents.Add(new UicWaitPEDone());
            activeComponents.Add(new UicHeadLoss());
            activeComponents.Add(new UicResetPipette());
            activeComponents.Add(new UicCopyLogFiles());
            activeComponents.Add(new UicSetupTipLoadAdjust());
        }

        /// <summary>
        /// Handles shutdown of all internal systems and exit
        /// </summary>
        public void Shutdown() {
            // The soft-key call is attempted only while the link reports online, and any exception
            // it throws is ignored, so shutdown goes ahead even when the instrument has stopped
            // answering.
            if (_connection.IsOnline) {
                try {
                    _serviceMethods.MF_EnableSoftKey((ushort)UIC.SHUTDOWN_DI, (ushort)UIC.EXIT_SK);
                } catch (Exception ) {
                }
            }

            // The connection manager is shut down before the engine is halted, and the log line is
            // written last.
            _connectionMgr.Shutdown();
            _uie.HaltExec();

            log.Warn("Shutting down application");
        }

        /// <summary>
        /// Initializes the connection to the remote instrument
        /// </summary>
        public void InitControllerConnection()
        {
            // Creates the data link, connection, data client and connection manager in this order,
            // because each wraps the one before it. The HID link is keyed on the two ID constants
            // declared at the top.
            _dataLink = new HidDataLink(MT_VENDOR_ID, E4_PRODUCT_ID);
            _connection = new ClientConnection(_dataLink);
            _dataClient = new RemoteDataClient(_connection);
            _connectionMgr = new ClientManager(_connection, _dataClient);
            // Seeding the online history from the new connection stops the first
            // UpdateConnectionStatus call from seeing a change that did not happen.
            _onlineHist = _connection.IsOnline;

            // Find the recommended device if one is available
            UpdateDeviceList();

            // Set the remote data client on the proxy objects
            _pdp.SetRemoteDataClient(_dataClient);
            // The proxies are split: the data, mode-manager and display proxies get the data
            // client, while the pipette engine proxy and the three method sets get the bare
            // connection.
            _mmp.SetClientConnection(_dataClient);
            _rdp.SetClientConnection(_dataClient);
            _pep.SetClientConnection(_connection);

            // Manage the  E4 methods on the client
            _serviceMethods = new ServiceMethods(_connection);
            _pipetteMethods = new PipetteMethods(_connection);
            _remoteUIMethods = new UIMethods(_connection);
        }

        public bool IsFirstStartup()
        {
            // Reports whether the system data file was missing when Start ran.
            return _firstStartup;
        }

        /// <summary>
        /// Reports the number of devices detected
        /// </summary>
        /// <returns>number of valid device detected for connection</returns>
        public int UpdateDeviceList()
        {
            // The count falls back to zero when no data link exists yet. Otherwise FindDevices
            // fills both device arrays by reference and returns the count.
            _devicesFound = 0;
            if (_dataLink != null) {
                _devicesFound = _dataLink.FindDevices(ref _devicePathNames, ref _deviceNumbers);
            }
            return _devicesFound;
        }

        /// <summary>
        /// Called to reset the device lists on disconnect
        /// </summary>
        public void ResetDeviceList()
        {
            // Blanking entry 0 is what makes the next offline poll in UpdateConnectionStatus stop
            // connecting and fall through to the DFU check or the no-device branch.
            for (int i = 0; i < 10; i++) {
                _devicePathNames[i] = "";
                _deviceNumbers[i] = "";
            }
        }

        /// <summary>
        /// Update the display with the instrument serial number
        /// </summary>
        /// <param name="serialNumberStr">The serial number string to display</param>
        private void DisplaySerialNumber(string serialNumberStr)
        {
            // An empty serial number clears the status line instead of showing the label with
            // nothing after it.
            if (serialNumberStr.Length == 0) {
                _mvm.StatusText1 = "";
                return;
            }

            string statusTxt = Resources.PID_MS_Serial_Number + ": " + serialNumberStr;
            _mvm.StatusText1 = statusTxt;
        }

        private void DisplayConnectionStatus(string statusMsg)
        {
            // The status text is always prefixed with the USB label resource and written to the
            // third status line of the main view model.
            string statusTxt = Resources.PID_MS_USB + ": " + statusMsg;
            _mvm.StatusText3 = statusTxt;
        }

        /// <summary>
        /// This method updates the ConnectionStatus label whenever there is a change
        /// </summary>
        public bool UpdateConnectionStatus(uint periodInMs)
        {
            // Runs one step of the connection state machine. When connecting, it polls the reload
            // progress. When idle and offline, it tries the first listed device, looks for a
            // device in firmware-update state, or rescans. It returns true only on the poll where
            // a fully verified connection first comes online. The periodInMs argument is not used.
            bool connectionChange = false;
            bool onlineNow = _connection.IsOnline;

            // Delay after last operation before updating device connection
            if (_updateDelay > 0) {
                // This sleep blocks the calling thread, for up to 10 seconds after a
                // firmware-version rejection.
                System.Threading.Thread.Sleep(_updateDelay);
                _updateDelay = 0;
            }

            try {
                // Connecting
                if (_isConnecting) {
                    int progress = _connectionMgr.GetReloadStatus();
                    // Progress values from 0 to 99 only update the percentage display. A value of
                    // 100 or more means the reload is complete, and a negative value is an error
                    // code.
                    if (progress < 0 || progress >= 100) {
                        if (progress >= 100) {
                            bool firmWareUptoDate = true;
                            // The "ver" element from the instrument is parsed the same way as the
                            // minimum version. A parse failure is rethrown as RapException, so the
                            // outer handler treats it as a communication failure and not a fatal
                            // one.
                            string val = _dataClient.GetElementValueString("ver");
                            int[] fwRev;
                            int[] minFwRev;
                            try {
                                fwRev = UIAppConstants.ParseVersion(val);
                                minFwRev = UIAppConstants.ParseVersion("1.0.3.1958");
                            }
                            catch (Exception ) {
                                throw new RapException("Remote version string has invalid format - connection failure?");
                            }

                            // Compares the two versions part by part, and the first part that
                            // differs decides the result. Example: instrument 1.0.4.x against
                            // minimum 1.0.3.1958 is equal on 1 and 0, then 4 > 3 breaks as up to
                            // date. Instrument 1.0.2.x gives 2 < 3, so it is not up to date.
                            // Versions that match in every part also pass. Versions with different
                            // part counts always fail.
                            if (fwRev.Count() == minFwRev.Count()) {
                                for (int i = 0; i < fwRev.Count(); i++) {
                                    if (fwRev[i] > minFwRev[i]) {
                                        break;
                                    }
                                    if (fwRev[i] < minFwRev[i]) {
                                        firmWareUptoDate = false;
                                        break;
                                    }
                                }
                            }
                            else {
                                firmWareUptoDate = false;
                            }

                            if (!firmWareUptoDate) {
                                // Invalid FW revision
                                DisplayConnectionStatus(Resources.PID_MS_Error_LC + " MINIMUM FIRMWARE REV: " + "1.0.3.1958");
                                _connection.Disconnect();
                                // After an old-firmware rejection the progress value is still 100
                                // or more, so the error-count branch below is skipped and only the
                                // 10-second delay and the status message remain.
                                _updateDelay = 10000;
                                _isConnecting = false;
                                // Fall through to report the result and return
                            } else {
                                bool preLoadSucceeded = false;
                                try {
                                    // Relink all the clients
                                    _pdp.Relink();
                                    _isConnected = true;
                                    preLoadSucceeded = true;
                                } catch (RapException ) {
                                    // A relink failure is turned into error code -5. The
                                    // negative-progress branch below then reports it, disconnects
                                    // and counts it as a failed attempt.
                                    progress = -5;      // Data Link Failure
                                    // Fall through to report the result and return
                                }

                                if (preLoadSucceeded) {
                                    // Display the wake-up image
                                    _rdp.DisplayWakeup();
                                    _mvm.CommIconURI = "Images/usbwhiteicon.png";
                                    _pipetteMethods.PE_UpdateStatusVars();
                                    _serviceMethods.MF_EnableSoftKey((ushort)UIC.MAIN_SCREEN, (ushort)UIC.SHUTDOWN_SK);
                                }
                            }
                        }

                        if (progress < 0) {
                            // Error
                            DisplayConnectionStatus(Resources.PID_MS_FAILED_TO_CONNECT + " " + Resources.PID_MS_Error_LC + ": " + progress.ToString());
                            _connection.Disconnect();
                            _updateDelay = 5000;
                            _isConnecting = false;
                            // With MAX_CONNECT_ATTEMPTS and MAX_CONNECT_WARNINGS both 2, every
                            // third failure shows a warning. Counted from a clean start, failures
                            // 3, 6 and 9 raise _connectWarnings to 1, 2 and 3, and the twelfth
                            // failure restarts the application. A successful connection resets
                            // both counters.
                            _connectAttempts++;
                            if (_connectAttempts > MAX_CONNECT_ATTEMPTS) {
                                if (_connectWarnings > MAX_CONNECT_WARNINGS) {
                                    log.Error("Restarting application due to repeated inability to connect successfully");
                                    CustomMessageBox msgBox = new CustomMessageBox(Resources.PID_MS_Failed_to_connect_after_multiple + " " + Resources.PID_MS_The_application_will_restart_in + " ## " + Resources.PID_MS_seconds,
                                                                                    Resources.PID_MT_RESTART, 10);
                                    msgBox.ShowDialog();
                                    _mf.ExitApplication(false);
                                }
                                else {
                                    log.Error("Warning user of multiple connection failures - notifed to check connections");
                                    CustomMessageBox msgBox = new CustomMessageBox(Resources.PID_MS_Failed_to_connect_successfully + " " + Resources.PID_MS_Please_check_cable_connections,
                                                                                Resources.PID_SK_CONTINUE, 0);
                                    msgBox.ShowDialog();
                                    _connectAttempts = 0;
                                    _connectWarnings++;
                                }
                            }
                        }
                        // Cleared on every terminal progress value, including the success path, so
                        // the next poll takes the idle branch and notices the new online state.
                        _isConnecting = false;
                    }
                    else {
                        // Get the connection progress (in percent)
                        DisplayConnectionStatus(Resources.PID_MS_CONNECTING + " " + progress.ToString() + "%");
                    }
                } else // Not connecting...
                {
                    // Connection change detected (connecting, dis-connecting)
                    if (onlineNow != _onlineHist) {
                        // A rise in IsOnline counts as a connection only after the reload and
                        // firmware check have set _isConnected. Any other change, including going
                        // offline, clears the serial number and device list and restarts the
                        // rescan count.
                        if (onlineNow && _isConnected) {
                            _connectAttempts = 0;
                            _connectWarnings = 0;
                            DisplayConnectionStatus(Resources.PID_MS_CONNECTED_UC);
                            _modeSelector.Reconnect(_firstConnection);
                            _firstConnection = false;
                            connectionChange = true;
                        }
                        else {
                            // Disconnected - clear any residual data
                            DisplayConnectionStatus(Resources.PID_MS_DISCONNECTED_UC);
                            DisplaySerialNumber("");
                            ResetDeviceList();
                            _updateCtr = 0;
                        }
                    }

                    // Save the current onlineStatus
                    _onlineHist = onlineNow;

                    // Check satus of counter before update
                    if (!_onlineHist) {
                        // The count goes up on every offline poll, but it is only compared in the
                        // no-device branch, where the third poll triggers a rescan.
                        _updateCtr = _updateCtr + 1;

                        // Try to connect to any recommended devices found there is one or more device found
                        if (_devicePathNames[0] != null && _devicePathNames[0].Length > 0) {
                            var Dev = _devicePathNames[0];
                            if (Dev != null && Dev.Length != 0) {
                                DisplayConnectionStatus(Resources.PID_MS_CONNECTING + "...");
                                // Only the first listed device is ever tried.
                                _connection.DeviceName = Dev;
                                if (_connection.Connect()) {
                                    // Try to enter remote mode - not critical
                                    try {
                                        // Entering remote mode, reading the serial number and
                                        // starting the data-definition reload all happen in one
                                        // try block. A failure in any of them disconnects the link
                                        // and waits 5 seconds before the next attempt.
                                        _pipetteMethods.FP_RemoteModeDevice();

                                        // Get the serial number
                                        string ssn = _serviceMethods.FP_GetSerialNumber();
                                        if (!ssn.Equals("000000000")) {
                                            DisplaySerialNumber(ssn);
                                        }

                                        // Initial graphic assets load
                                        _connectionMgr.ReloadDataDefinitions(true);
                                        // Returns at once with no change reported. The following
                                        // polls take the _isConnecting branch and watch the reload
                                        // progress that was just started.
                                        _isConnected = false;
                                        _isConnecting = true;
                                        return connectionChange;
                                    }
                                    catch (Exception e) {
                                        log.Warn("Main loop - Connection attempt failed:" + e.ToString());
                                        _connection.Disconnect();
                                        _updateDelay = 5000;
                                    }
                                }
                                else {
                                    // Only update the device list on a connect failure (leave existing devices alone until then...)
                                    DisplayConnectionStatus(Resources.PID_MS_FAILED_TO_CONNECT);
                                    // Clearing the list after a failed Connect sends later polls
                                    // to the no-device branch, which rescans on every third poll.
                                    ResetDeviceList();
                                }
                            }
                            else {
                                DisplayConnectionStatus(Resources.PID_MS_INVALID_DEVICE);
                            }
                        }
                        else if (UsbUtils.JalbevioDfuDevicesFound() > 0 && _startupFWInstall) {
                            // The flag is cleared before the installer search, so the launch is
                            // tried at most once per run even when no installer file is found.
                            _startupFWInstall = false;
                            log.Warn("Jalbevio DFU device detected at startup...");
                            
                            // Look for instrument firmware file
                            string[] upFiles = Directory.GetFiles(System.Windows.Forms.Application.StartupPath, "JalbevioBST96UpgradeSetup*.exe");
                            if (upFiles.Length > 0) {
                                // Only the first installer file matching the pattern in the
                                // application's startup folder is launched. If the launch
                                // succeeds, the terminal waits 3 seconds and then exits.
                                if (UicUpgradeInstrument.LaunchInstrumentUpgrade(upFiles[0])) {
                                    // Give installer process a little time to start...
                                    log.Warn("Firmware installer launched... exiting the applicaiton");
                                    System.Threading.Thread.Sleep(3000);
                                    _mvm.ExitApplication(true);
                                }
                                else {
                                    log.Warn("Failed to locate/launch installer.");
                                }
                            }
                            else {
                                log.Warn("No firmware update file found. No install available.");
                            }
                        }
                        else {
                            DisplayConnectionStatus(Resources.PID_MS_NO_DEVICE_FOUND);
                            // Rescans every third poll. The counter is incremented before this
                            // test, so polls 1 and 2 only show the message and poll 3 rescans and
                            // resets it.
                            if (_updateCtr >= 3) {
                                UpdateDeviceList();
                                _updateCtr = 0;
                            }
                        }
                    }
                }
            } catch (RapException e) {
                // A communication failure ends any connection in progress, sets the flag that
                // Update handles by disconnecting, and delays the next poll by 1 second. Any other
                // exception is treated as fatal.
                HandleRemoteConnectionFailure(e);
                _isConnecting = false;
                _updateDelay = 1000;
            } catch (Exception e) {
                HandleGeneralFailure(e);
            }
            return connectionChange;
        }

        public bool ConnectionWaitExit()
        {
            // True after the third "SM_EXIT" touch command since the counter was last reset.
            return (_exitCounter > 2);
        }

        public int SecondsSinceLastButtonEvent()
        {
            // Elapsed milliseconds are divided by 1000, so the result is in whole seconds and the
            // fraction is dropped.
            return (int)_touchTimer.ElapsedMilliseconds / 1000;
        }

        public void PostTouchEventId(string eventString)
        {
            // "SM_EXIT" only increments the exit counter and never reaches the UI engine. Other
            // IDs are mapped through the button manager, and IDs with no mapping are dropped
            // without a sound or a timer restart.
            if (eventString.Equals("SM_EXIT")) {
                _exitCounter++;
            } else {
                UIEvent uie = _buttonManager.CommandIDToEvent(eventString);
                if (uie != null) {
                    // Aspirate-up, dispense-up and shutdown events are queued without the
                    // button-press sound; every other mapped event plays it.
                    if ((uie.EventCode != UIEventCode.BT_ASP_UP)
                        && (uie.EventCode != UIEventCode.BT_DSP_UP)
                        && (uie.EventCode != UIEventCode.SYS_SHUTDOWN)) {
                        _mf.PlaySound(TermSound.BUTTON_PRESS);
                    }
                    _uie.QueueEvent(uie);
                    _touchTimer.Restart();
                }
                else {
                    return;
                }
            }
        }

        public void PostTouchEvent(UIEventCode code, object eventRef)
        {
            // Unlike PostEvent, this also restarts the inactivity timer and plays the press sound,
            // so remote instrument buttons count as user activity for auto-shutdown.
            UIEvent uie = new UIEvent(code, eventRef);
            _uie.QueueEvent(uie);
            _touchTimer.Restart();
            _mf.PlaySound(TermSound.BUTTON_PRESS);
        }

        public void PostEvent(UIEventCode code, object eventRef)
        {
            // Queues the event without touching the inactivity timer or playing a sound. It is
            // passed to the button manager as the callback for remote inputs.
            UIEvent uie = new UIEvent(code, eventRef);
            _uie.QueueEvent(uie);
        }

        public void HandleRemoteConnectionFailure(Exception ex)
        {
            log.Error("Communications Exception!: Pipette Terminal Main Loop - " + ex.ToString());
            // Does not disconnect here. It resets the exit counter and sets
            // _launchConnectionDialog, which the next Update call acts on.
            _exitCounter = 0;
            _launchConnectionDialog = true;
        }

        public void HandleGeneralFailure(Exception ex)
        {
            // Both null checks let this run even if the failure happened before Start finished
            // setting up the view model or the connection manager.
            if (_mvm != null) {
                _mvm.ShutdownTimers();
            }

            if (_connectionMgr != null) {
                _connectionMgr.Shutdown();
            }

            // Log the exception
            log.Error("General Exception!: Pipette Terminal Main Loop - " + ex.ToString());
            log.Error("Terminating application due to unhandled failure");

            // Display a fatal error dialog and exit
            CustomMessageBox box = new CustomMessageBox(Resources.PID_MS_Has_encountered_a_fatal_error + " " + Resources.PID_MS_The_application_will_restart_in + " ## " + Resources.PID_MS_seconds + " " + Resources.PID_MS_Contact_customer_support_for_additional,
                                                        Resources.PID_MT_RESTART, 30);
            // The dialog blocks until it closes, and only then is the application exited through
            // the main frame with false as the argument.
            box.ShowDialog();
            _mf.ExitApplication(false);
        }

        private void ProcessRemoteEvents()
        {
            try {
                // The event-counter data definition is looked up by name only once, and the cached
                // reference is reused on later polls.
                if (dievents == null) {
                    dievents = _dataClient.GetDataDef("di.events");
                }
                int eventCtr = (int)dievents.IntegerValue;

                // The raw event counter goes to the button manager, which posts any resulting
                // events through PostEvent and so does not count as touch activity.
                _buttonManager.HandleRemoteInputs((uint)eventCtr, PostEvent);

                int[] eventArray = new int[3];
                // Fetches the recent instrument button events into a local array. The return value
                // is the number of entries to handle, and the array field with the same name is
                // not used here.
                eventCtr = _remoteUIMethods.IO_GetRecentEvents(ref eventArray);

                // Display "touch" beeps for each
                for (int i = 0; i < eventCtr; i++)
                {
                    // Left and right instrument buttons map onto the same generic aspirate and
                    // dispense events, and each side is gated by its own system-data switch. Load
                    // and eject are gated by their Dual flags, and codes with no case are ignored.
                    switch ((UIEventCode)eventArray[i])
                    {
                        case UIEventCode.BT_RMT_LEFT_ASP_DOWN:
                            if (_tsd.InstLeftAspButtonOn) {
                                PostTouchEvent(UIEventCode.BT_ASP_DOWN, 0);
                            }
                            break;
                        case UIEventCode.BT_RMT_LEFT_ASP_UP:
                            if (_tsd.InstLeftAspButtonOn) {
                                PostTouchEvent(UIEventCode.BT_ASP_UP, 0);
                            }
                            break;
                        case UIEventCode.BT_RMT_LEFT_DSP_DOWN:
                            if (_tsd.InstLeftDspButtonOn) {
                                PostTouchEvent(UIEventCode.BT_DSP_DOWN, 0);
                            }
                            break;
                        case UIEventCode.BT_RMT_LEFT_DSP_UP:
                            if (_tsd.InstLeftDspButtonOn) {
                                PostTouchEvent(UIEventCode.BT_DSP_UP, 0);
                            }
                            break;
                        case UIEventCode.BT_RMT_LOAD_DOWN:
                            if (_tsd.InstLoadButtonDual) {
                                PostTouchEvent(UIEventCode.BT_LOAD_DOWN, 0);
                            }
                            break;
                        case UIEventCode.BT_RMT_EJECT_DOWN:
                            if (_tsd.InstEjectButtonDual) {
                                PostTouchEvent(UIEventCode.BT_EJECT_DOWN, 0);
                            }
                            break;
                        case UIEventCode.BT_RMT_RIGHT_ASP_DOWN:
                            if (_tsd.InstRightAspButtonOn) {
                                PostTouchEvent(UIEventCode.BT_ASP_DOWN, 0);
                            }
                            break;
                        case UIEventCode.BT_RMT_RIGHT_ASP_UP:
                            if (_tsd.InstRightAspButtonOn) {
                                PostTouchEvent(UIEventCode.BT_ASP_UP, 0);
                            }
                            break;
                        case UIEventCode.BT_RMT_RIGHT_DSP_DOWN:
                            if (_tsd.InstRightDspButtonOn) {
                                PostTouchEvent(UIEventCode.BT_DSP_DOWN, 0);
                            }
                            break;
                        case UIEventCode.BT_RMT_RIGHT_DSP_UP:
                            if (_tsd.InstRightDspButtonOn) {
                                PostTouchEvent(UIEventCode.BT_DSP_UP, 0);
                            }
                            break;
                    }
                }
            }
            catch (RapException e) {
                HandleRemoteConnectionFailure(e);
            }
            catch (Exception e) {
                HandleGeneralFailure(e);
            }
        }

        public bool Update(int periodInMs)
        {
            // Returns false only on the tick that handles a pending communication failure. That
            // tick disconnects, sleeps 3 seconds and marks the engine as stopped, so the startup
            // path runs again once the link comes back.
            bool mainExecutActive = true;
            if (_launchConnectionDialog) {
                mainExecutActive = false;
                _connection.Disconnect();
                System.Threading.Thread.Sleep(3000);
                _engineStarted = false;
                _launchConnectionDialog = false;
            }
            else {
                try {
                    if (_engineStarted) {
                        if (_mf.ShowClock) {
                            // The clock uses the 24-hour or 12-hour pattern picked by the
                            // system-data time format. With the en-US culture set in the
                            // constructor, the 12-hour pattern ends in AM or PM.
                            if (_tsd.TimeFormat == (int)TIME_FORMAT.FORMAT_24HOUR) {
                                _mf.ClockText = System.DateTime.Now.ToString("HH:mm:ss");
                            }
                            else {
                                _mf.ClockText = System.DateTime.Now.ToString("hh:mm:ss tt");
                            }
                        }


                        // Auto - shutdown check
                        TerminalUserData curUser = TerminalUserData.Instance;
                        // Auto-shutdown needs a ready user, a nonzero timeout in minutes, a
                        // pipette engine that allows it, enabled function buttons, no pending
                        // operation, and more idle seconds than the timeout. Example: a timeout of
                        // 10 needs more than 600 seconds since the last touch. The timer is reset
                        // first so that the next tick does not fire again.
                        if (curUser.IsReady() && (curUser.TermAutoShutOff > 0) && _pep.IsOKToShutdown()
                            && _mf.GetFunctionButtonEnable() && !_uie.OperationPending() &&
                            (SecondsSinceLastButtonEvent() > (curUser.TermAutoShutOff * 60))) {
                            _touchTimer.Reset();
                            _uie.Call("AutoShutdown");
                        }

                        // Process remote buttons
                        _eventUpdateCtr += periodInMs;
                        // Remote buttons are polled once more than 100 ms have accumulated. With a
                        // 50 ms period that means every third tick, when the count reaches 150.
                        if (_eventUpdateCtr > 100) {
                            _eventUpdateCtr = 0;
                            ProcessRemoteEvents();
                        }

                        // Check for power loss
                        if (!_buttonManager.ACPowerActive && _pep.IsIdleState() && !_pep.InRecovery && !_uie.OperationPending()) {
                            if (!_remotePowerDialogActive) {
                                _remotePowerDialogActive = true;
                                _uie.Call("RemotePowerOff");
                            }
                        }
                        else {
                            _remotePowerDialogActive = false;
                        }

                        // Battery charge readout
                        _batteryCheckCtr += periodInMs;
                        // Reads the battery about every 5 seconds. The fraction is scaled by 100,
                        // so 0.6 becomes 60, which shows the two-quarter icon. An unknown reading
                        // of 255 becomes 25500, which shows the full icon.
                        if (_batteryCheckCtr > 5000) {
                            // Where Windows Forms has no power status (Mono throws), it is taken
                            // as unknown: line status Unknown and a battery level of 255.
                            System.Windows.Forms.PowerLineStatus powerOnLine = System.Windows.Forms.PowerLineStatus.Unknown;
                            float batteryLife = 255;
                            try {
                                PowerStatus pwrStatus = SystemInformation.PowerStatus;
                                powerOnLine = pwrStatus.PowerLineStatus;
                                batteryLife = pwrStatus.BatteryLifePercent;
                            } catch (NotImplementedException) {
                            }
                            _batteryLifePercent = batteryLife * 100;
                            _batteryCheckCtr = 0;

                            if (_batteryLifePercent > 95) {
                                _mvm.BatteryIconURI = "Images/battery4_4.png";
                                _batteryCheckCtr = 0;
                            }
                            else if (_batteryLifePercent > 75) {
                                _mvm.BatteryIconURI = "Images/battery3_4.png";
                            }
                            else if (_batteryLifePercent > 50) {
                                _mvm.BatteryIconURI = "Images/battery2_4.png";
                            }
                            else if (_batteryLifePercent > 25) {
                                _mvm.BatteryIconURI = "Images/battery1_4.png";
                            }
                            else {
                                // Empty battery
                                _batteryCheckCtr = 2500;
                                if (_mvm.BatteryIconURI == null || _mvm.BatteryIconURI.Equals("Images/battery0_4red.png")) {
                                    _mvm.BatteryIconURI = "Images/battery0_4.png";
                                }
                                else {
                                    _mvm.BatteryIconURI = "Images/battery0_4red.png";
                                }
                            }

                            // While on line power, system sleep is prevented and the low-battery
                            // warning is re-armed. On battery, sleep is allowed again.
                            if (powerOnLine == System.Windows.Forms.PowerLineStatus.Online) {
                                Jalbevio.WindowsUtils.Shutdown.PreventSleep();
                                _mvm.ChargeIconURI = "Images/chargingicon.png";
                                _powerWarning = false;
                            }
                            else {
                                Jalbevio.WindowsUtils.Shutdown.AllowSleep();
                                // Low battery power warning
                                if ((_batteryLifePercent < 10) && !_powerWarning && !_remotePowerDialogActive && !_uie.OperationPending()) {
                                    _uie.Call("BatteryWarning");
                                    _powerWarning = true;
                                }
                                _mvm.ChargeIconURI = null;
                            }
                        }

                        // Check every 15 seconds for field changes pending committal
                        _editCheckCtr += periodInMs;
                        if (_editCheckCtr > 15000) {
                            // Update the persistant instrument data
                            if (EditDefBase.GetSysEditMade()) {
                                _serviceMethods.PS_SavePersistData();
                            }
                            _editCheckCtr = 0;
                        }

                        // The UI engine is advanced only after the housekeeping above, and only
                        // while the engine is started.
                        _uie.Update(periodInMs);
                    } else {
                        // At startup - do first "updates" synchronously
                        if (_onlineHist) {
                            // This block runs only once the link is online. Until then each Update
                            // call does nothing and still returns true.
                            log.Warn("Connection/Reconnect - Pipette Error Status: " + _pdp.PipetteSystemData.sysErrorCode.ToString());
                            log.Warn("Pipette Alt Start Code: " + _pdp.PipetteSystemData.sysAltStart.ToString());
                            log.Warn("Pipette init error: " + _pdp.PipetteSystemData.sysInitError.ToString());
                            log.Warn("Pipette init error 2: " + _pdp.PipetteSystemData.sysInitError2.ToString());

                            // Play wake-up sound
                            _mf.PlaySound(TermSound.WAKEUP);

                            // Run through all the button events quickly (track starting button state)
                            ProcessRemoteEvents();
                            // Polling six times in a row before StartExec lets the button manager
                            // and the recent-event buffer catch up on input that built up during
                            // connection, before the engine starts executing.
                            ProcessRemoteEvents();
                            ProcessRemoteEvents();
                            ProcessRemoteEvents();
                            ProcessRemoteEvents();
                            ProcessRemoteEvents();

                            // Engine startup
                            _uie.StartExec("ActiveSelector");
                            // Setting this flag moves later ticks onto the housekeeping path. A
                            // communication failure clears it, so the wake-up sound, the button
                            // polls and StartExec run again after a reconnect.
                            _engineStarted = true;
                        }
                    }
                }
                catch (RapException e) {
                    HandleRemoteConnectionFailure(e);
                }
                catch (Exception e) {
                    // Uncaught exception rxd - shut down on failure
                    HandleGeneralFailure(e);
                }
            }
            // A fatal error handled above has already shown the restart dialog and asked the main
            // frame to exit, yet the method still returns true unless the connection-failure path
            // ran.
            return mainExecutActive;
        }

    }
}
