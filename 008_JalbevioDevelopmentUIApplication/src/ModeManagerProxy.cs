/*
 * Passes pipetting-mode and motion program requests from the UI to the remote pipette through one
 * shared instance. SetClientConnection takes a RemoteDataClient and builds ModeProgramMethods and
 * PipetteMethods on its connection. Until then, the mode methods skip their work, but
 * SetDefaultParms and the named program methods use the helpers without a check. Some modes
 * refresh their parameters before calling ProgramEngine. The methods that take a speed first write
 * it into a remote data element, so the engine run sees the new value.
 */
using System;
using Jalbevio.Development.RAP;
using Jalbevio.Development.E4Remote;

namespace Jalbevio.Development.UIApplication
{
    class ModeManagerProxy
    {
        private static object syncRoot = new Object();

        private static volatile ModeManagerProxy instance;

        private RemoteDataClient _dataClient;
        private ClientConnection _connection;
        private ModeProgramMethods _mp;
        private PipetteMethods _pm;

        /// <summary>
        /// Double-checked lazy creation: the unlocked test avoids locking after creation, and the
        /// locked retest stops racing threads from each making an instance.
        /// </summary>
        public static ModeManagerProxy Instance
        {
            get
            {
                if (instance == null)
                {
                    lock (syncRoot)
                    {
                        if (instance == null)
                            instance = new ModeManagerProxy();
                    }
                }
                return instance;
            }
        }

        /// <summary>
        /// Both helper objects share the client's connection; calling this again replaces them with
        /// ones bound to the new client.
        /// </summary>
        public void SetClientConnection(RemoteDataClient client)
        {
            _dataClient = client;
            _connection = client.GetConnection();
            _mp = new ModeProgramMethods(_connection);
            _pm = new PipetteMethods(_connection);
        }
        /// <summary>
        /// Has no null check, so SetClientConnection must have run before any caller, such as
        /// PipetteDataProxy.SetDefaultValue, reaches it.
        /// </summary>
        public void SetDefaultParms(ProgramMode modeID)
        {
            _mp.SetDefaultParms(modeID);
        }

        /// <summary>
        /// Basic mode runs the engine without UpdateParms, whereas the advanced, dilute and reverse
        /// methods below refresh parameters first.
        /// </summary>
        public void BasicPipetProgram()
        {
            if (_mp != null)
            {
                _mp.ProgramEngine(ProgramMode.MODE_BASIC);
            }
        }
        public void AdvancedPipetProgram()
        {
            if (_mp != null)
            {
                _mp.UpdateParms(ProgramMode.MODE_ADVANCED);
                _mp.ProgramEngine(ProgramMode.MODE_ADVANCED);
            }
        }

        public void DilutePipetProgram()
        {
            if (_mp != null)
            {
                _mp.UpdateParms(ProgramMode.MODE_DILUTE);
                _mp.ProgramEngine(ProgramMode.MODE_DILUTE);
            }
        }

        public void ReversePipetProgram()
        {
            if (_mp != null)
            {
                _mp.UpdateParms(ProgramMode.MODE_REVERSE);
                _mp.ProgramEngine(ProgramMode.MODE_REVERSE);
            }
        }
        /// <summary>
        /// The reverse entry, blowout and exit steps run their own engine modes without refreshing
        /// parameters.
        /// </summary>
        public void ReverseEntryProgram()
        {
            if (_mp != null)
            {
                _mp.ProgramEngine(ProgramMode.MODE_REVERSE_IN);
            }
        }
        /// <summary>
        /// The speed is written before the engine starts. The two guards are separate, so with no
        /// client neither the write nor the run happens.
        /// </summary>
        public void ReverseBlowoutProgram(int speed)
        {
            if (_dataClient != null)
            {
                RemoteDataDef def = _dataClient.GetDataDef("mds.blo.spd");
                def.IntegerValue = speed;
                _dataClient.WriteDataElement(def);
            }
            if (_mp != null)
            {
                _mp.ProgramEngine(ProgramMode.MODE_REVERSE_BO);
            }
        }

        public void ReverseExitProgram()
        {
            if (_mp != null)
            {
                _mp.ProgramEngine(ProgramMode.MODE_REVERSE_OUT);
            }
        }

        /// <summary>
        /// Parameters are refreshed only when firstCycle is true; later cycles rerun the engine
        /// with what the first cycle loaded.
        /// </summary>
        public void MultiDispPipetProgram(bool firstCycle)
        {
            if (_mp != null)
            {
                if (firstCycle)
                {
                    _mp.UpdateParms(ProgramMode.MODE_MULTIDISPENSE);
                }
                _mp.ProgramEngine(ProgramMode.MODE_MULTIDISPENSE);
            }
        }

        /// <summary>
        /// Reset and reverse-mode reset both write to the "mds.rst.spd" element and differ only in
        /// the engine mode they run.
        /// </summary>
        public void ResetPipetProgram(int speed)
        {
            if(_dataClient != null)
            {
                RemoteDataDef def = _dataClient.GetDataDef("mds.rst.spd");
                def.IntegerValue = speed;
                _dataClient.WriteDataElement(def);
            }
            if (_mp != null)
            {
                _mp.ProgramEngine(ProgramMode.MODE_RESET);
            }
        }

        public void ReverseModeResetPipetProgram(int speed)
        {
            if (_dataClient != null)
            {
                RemoteDataDef def = _dataClient.GetDataDef("mds.rst.spd");
                def.IntegerValue = speed;
                _dataClient.WriteDataElement(def);
            }
            if (_mp != null)
            {
                _mp.ProgramEngine(ProgramMode.MODE_REVERSE_RESET);
            }
        }

        /// <summary>
        /// Blowout, blowout-wait and reverse blowout all write to the same "mds.blo.spd" element
        /// before their engine run.
        /// </summary>
        public void BlowoutProgram(int speed)
        {
            if (_dataClient != null)
            {
                RemoteDataDef def = _dataClient.GetDataDef("mds.blo.spd");
                def.IntegerValue = speed;
                _dataClient.WriteDataElement(def);
            }
            if (_mp != null)
            {
                _mp.ProgramEngine(ProgramMode.MODE_BLOWOUT);
            }
       }

        public void BlowoutWaitProgram(int speed)
        {
            if (_dataClient != null)
            {
                RemoteDataDef def = _dataClient.GetDataDef("mds.blo.spd");
                def.IntegerValue = speed;
                _dataClient.WriteDataElement(def);
            }
            if (_mp != null)
            {
                _mp.ProgramEngine(ProgramMode.MODE_BLOWOUT_WAIT);
            }
        }

        /// <summary>
        /// Each named program is created fresh with PE_ProgNew and then given a single step. _pm is
        /// used without a null check, so SetClientConnection must come first.
        /// </summary>
        public void StartupProgram()
        {
            _pm.PE_ProgNew("Startup", false, false);
            _pm.PE_ProgStartup();
        }

        public void TipEjectProgram()
        {
            _pm.PE_ProgNew("TipEject", false, false);
            _pm.PE_ProgEject();
        }
        public void TipLoadProgram()
        {
            _pm.PE_ProgNew("AutoTipLoad", false, false);
            _pm.PE_ProgAutoTipload();
        }
        public void TipLoadPrepProgram()
        {
            _pm.PE_ProgNew("TipLoadPrep", false, false);
            _pm.PE_ProgTiploadPrep();
        }
        public void ReturnHomeProgram()
        {
            _pm.PE_ProgNew("ReturnHome", false, false);
            _pm.PE_ProgReturnHome();
        }
        public void HomeProgram()
        {
            _pm.PE_ProgNew("Home", false, false);
            _pm.PE_ProgHome();
        }
        public void HomeSwitchProgram()
        {
            _pm.PE_ProgNew("HomeSwitch", false, false);
            _pm.PE_ProgHomeSwitch();
        }
        public void HeadChangeProgram()
        {
            _pm.PE_ProgNew("HeadLoad", false, false);
            _pm.PE_ProgHeadload();
        }
        public void HeadloadPosProgram()
        {
            _pm.PE_ProgNew("HeadLoadPos", false, false);
            _pm.PE_ProgHeadloadPos();
        }
        /// <summary>
        /// relativeSteps is narrowed to short in an unchecked cast, so values outside -32768..32767
        /// wrap: 40000 becomes -25536.
        /// </summary>
        public void DiagnosticMoveProgram(int relativeSteps)
        {
            _pm.PE_ProgNew("DiagMove", false, false);
            _pm.PE_ProgMotorMove((short)relativeSteps);
        }
    }
}
