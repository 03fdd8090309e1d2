/*
 * Gives the UI one shared place to reach the pipette's remote data. SetRemoteDataClient builds a
 * wrapper for each data group (system data, model configuration, status, setup and five mode data
 * sets), plus ServiceMethods, on one RemoteDataClient. The accessors return those objects, which
 * stay null until that call. Each mode data object is given SetDefaultValue and its mode number. A
 * default request from a mode therefore comes back here and goes on to
 * ModeManagerProxy.SetDefaultParms.
 */
using System;
using Jalbevio.Development.RAP;
using Jalbevio.Development.E4Remote;

namespace Jalbevio.Development.UIApplication
{
    internal class PipetteDataProxy
    {
        private static object syncRoot = new Object();

        private static volatile PipetteDataProxy instance;

        private RemoteDataClient _dataClient;            // pipette connection

        private ModelConfiguration _modelConfiguration;  // details of available features
        /// <summary>
        /// Built first in SetRemoteDataClient and relinked with the others; like every data wrapper
        /// here, it reads through _dataClient.
        /// </summary>
        private PipetteSystemData _pipetteSystemData;
        private PipetteStatus _pipetteStatus;            // whether homed or cannot drain
        private SetupData _setupData;                    // fluidHandling, plungerDirection, etc.
        private BasicModeData _basicModeData;            // blowout speed, operational speed, etc.
        private AdvancedModeData _advancedModeData;            // blowout speed, operational speed, etc.
        private MultiDispModeData _multiDispModeData;            // blowout speed, operational speed, etc.
        private DiluteModeData _diluteModeData;            // blowout speed, operational speed, etc.
        private ReverseModeData _reverseModeData;            // blowout speed, operational speed, etc.
        private ServiceMethods _serviceMethods;
        /// <summary>
        /// Target of the default-value callbacks; fetched in SetRemoteDataClient, not in a
        /// constructor.
        /// </summary>
        private ModeManagerProxy _modeManager;

        /// <summary>
        /// Double-checked lazy creation, the same pattern as the other proxies.
        /// </summary>
        public static PipetteDataProxy Instance
        {
            get
            {
                if (instance == null)
                {
                    lock (syncRoot)
                    {
                        if (instance == null)
                            instance = new PipetteDataProxy();
                    }
                }
                return instance;
            }

        }

        /// <summary>
        /// SetDefaultValue needs ModeManagerProxy's own SetClientConnection to have run before any
        /// mode object calls back, because SetDefaultParms uses its helper without a check.
        /// ServiceMethods is built on the raw connection rather than on the data client.
        /// </summary>
        public void SetRemoteDataClient(RemoteDataClient dataClient)
        {
            _modeManager = ModeManagerProxy.Instance;
            _dataClient = dataClient;
            _pipetteSystemData = new PipetteSystemData(_dataClient);
            _modelConfiguration = new ModelConfiguration(_dataClient);
            _pipetteStatus = new PipetteStatus(_dataClient);
            _setupData = new SetupData(_dataClient);
            _serviceMethods = new ServiceMethods(_dataClient.GetConnection());
            _basicModeData = new BasicModeData(_dataClient);
            // The mode goes in as an int and is cast back to ProgramMode in SetDefaultValue, so
            // each object must be given the ProgramMode it belongs to.
            _basicModeData.SetDefaultValueMethod(SetDefaultValue, (int)ProgramMode.MODE_BASIC);
            _advancedModeData = new AdvancedModeData(_dataClient);
            _advancedModeData.SetDefaultValueMethod(SetDefaultValue, (int)ProgramMode.MODE_ADVANCED);
            _multiDispModeData = new MultiDispModeData(_dataClient);
            _multiDispModeData.SetDefaultValueMethod(SetDefaultValue, (int)ProgramMode.MODE_MULTIDISPENSE);
            _diluteModeData = new DiluteModeData(_dataClient);
            _diluteModeData.SetDefaultValueMethod(SetDefaultValue, (int)ProgramMode.MODE_DILUTE);
            _reverseModeData = new ReverseModeData(_dataClient);
            _reverseModeData.SetDefaultValueMethod(SetDefaultValue, (int)ProgramMode.MODE_REVERSE);
        }

        /// <summary>
        /// _modelConfiguration is the marker that SetRemoteDataClient has run; before then this
        /// does nothing. All nine data wrappers are relinked, but ServiceMethods is not.
        /// </summary>
        public void Relink()
        {
            if (_modelConfiguration != null)
            {
                _pipetteSystemData.Relink();
                _modelConfiguration.Relink();
                _pipetteStatus.Relink();
                _setupData.Relink();
                _basicModeData.Relink();
                _advancedModeData.Relink();
                _multiDispModeData.Relink();
                _diluteModeData.Relink();
                _reverseModeData.Relink();
            }
        }

        /// <summary>
        /// The mode objects are used without a check, so SetRemoteDataClient must have run first.
        /// </summary>
        public void DefaultAll()
        {
            _basicModeData.SetDefaults();
            _advancedModeData.SetDefaults();
            _multiDispModeData.SetDefaults();
            _diluteModeData.SetDefaults();
            _reverseModeData.SetDefaults();
        }

        /// <summary>
        /// For example, BasicModeData calling back with (int)ProgramMode.MODE_BASIC arrives as
        /// SetDefaultParms(ProgramMode.MODE_BASIC).
        /// </summary>
        public void SetDefaultValue(int modeID)
        {
            _modeManager.SetDefaultParms((ProgramMode)modeID);
        }
        // basic accessor methods
        public ModelConfiguration ModelConfiguration
        {
            get
            {
                return _modelConfiguration;
            }
        }
        public PipetteSystemData PipetteSystemData
        {
            get
            {
                return _pipetteSystemData;
            }
        }
        public PipetteStatus PipetteStatus
        {
            get
            {
                return _pipetteStatus;
            }
        }
        public SetupData SetupData
        {
            get
            {
                return _setupData;
            }
        }
        public RemoteDataClient DataClient
        {
            get
            {
                return _dataClient;
            }
        }
        public BasicModeData BasicModeData
        {
            get
            {
                return _basicModeData;
            }
        }
        public AdvancedModeData AdvancedModeData
        {
            get
            {
                return _advancedModeData;
            }
        }
        public MultiDispModeData MultiDispModeData
        {
            get
            {
                return _multiDispModeData;
            }
        }
        public DiluteModeData DiluteModeData
        {
            get
            {
                return _diluteModeData;
            }
        }
        public ReverseModeData ReverseModeData
        {
            get
            {
                return _reverseModeData;
            }
        }

        public ServiceMethods ServiceMethods
        {
            get
            {
                return _serviceMethods;
            }
        }
        // convenience methods
        public ClientConnection GetConnection()
        {
            return _dataClient.GetConnection();
        }
        /// <summary>
        /// Saving and the serial number go through ServiceMethods, which exists only after
        /// SetRemoteDataClient.
        /// </summary>
        public void SavePersistData()
        {
            _serviceMethods.PS_SavePersistData();
        }

        public string GetSerialNumber()
        {
            string rv = _serviceMethods.FP_GetSerialNumber();
            return rv;
        }
    }
}
