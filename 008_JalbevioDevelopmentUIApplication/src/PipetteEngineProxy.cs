/*
 * Drives the remote pipette engine and keeps a local copy of its latest status.
 * SetClientConnection creates PipetteMethods and MotorMethods on one connection. UpdateStatus
 * fills every status field in one PE_GetAllStatus call, and the state checks read that copy, so
 * callers refresh first. Abort, clear-error and execute refresh the copy themselves after acting,
 * and ExecuteProgramDone polls until the engine is idle or in error. Jogging moves the motor
 * directly by JogDistance at speed 1 and waits for the controller to finish.
 */
using System;

using Jalbevio.Development.RAP;
using Jalbevio.Development.E4Remote;
using Jalbevio.Development.UIApplication.Properties;

namespace Jalbevio.Development.UIApplication
{
    public class PipetteEngineProxy
    {
        /// <summary>
        /// Upper bound enforced by the JogDistance setter, whose accepted range is 1 to this value.
        /// </summary>
        public const int MAX_JOG_DISTANCE = 10000;
        public const int MOVE_UP_DIR = 1;
        public const int MOVE_DOWN_DIR = -1;
        private static object syncRoot = new Object();
        private static volatile PipetteEngineProxy instance;

        /// <summary>
        /// This and the status fields that follow hold the values from the last UpdateStatus; until
        /// the first refresh they keep the constructor defaults.
        /// </summary>
        private String _stateStr;

        public String StateStr
        {
            get { return _stateStr; }
        }
        /// <summary>
        /// _state and _opcode are kept raw as uint, the way PE_GetAllStatus fills them, and turned
        /// into PeExternalState and PeOpcode only by the properties.
        /// </summary>
        private UInt32 _state;

        public PeExternalState State
        {
            get
            {
                return (PeExternalState)_state;
            }
        }

        private UInt32 _instNum;

        public UInt32 InstNum
        {
            get { return _instNum; }
        }

        private String _opcodeStr;

        public String OpcodeStr
        {
            get { return _opcodeStr; }
        }
        private UInt32 _opcode;

        public PeOpcode Opcode
        {
            get
            {
                return (PeOpcode)_opcode;
            }
        }
        private String _promptText;

        public String PromptText
        {
            get { return _promptText; }
        }
        private UInt32 _volumeEU;

        public UInt32 VolumeEU
        {
            get { return _volumeEU; }
        }

        private double _volumeFlt;

        public double VolumeFlt
        {
            get { return _volumeFlt; }
        }
        /// <summary>
        /// Read out only through GetRemainingWaitMs.
        /// </summary>
        private UInt32 _waitTimeMS;
        private int _dispVolumeFx;

        public int DispVolumeFx
        {
            get { return _dispVolumeFx; }
        }

        /// <summary>
        /// Set and read only by callers through InRecovery; nothing here changes it after
        /// construction.
        /// </summary>
        private Boolean _inRecovery;

        private ClientConnection _connection;
        private PipetteMethods _pipetteMethods;
        private MotorMethods _motorMethods;

        /// <summary>
        /// Default relative target of each jog, used until a valid value is assigned through
        /// JogDistance.
        /// </summary>
        private int _jogDistance = 250;

        // constructor

        private PipetteEngineProxy()
        {
            _inRecovery = false;
            _stateStr = "";
            _opcodeStr = "";
            _promptText = "";
            _volumeEU = 0;
            _volumeFlt = 0.0;
            _dispVolumeFx = 0;
            _state = 0;
        }
        /// <summary>
        /// Double-checked lazy creation: the locked retest stops racing threads from each building
        /// an instance.
        /// </summary>
        public static PipetteEngineProxy Instance
        {
            get
            {
                if (instance == null)
                {
                    lock (syncRoot)
                    {
                        if (instance == null)
                            instance = new PipetteEngineProxy();
                    }
                }
                return instance;
            }

        }

        /// <summary>
        /// Until this runs, the engine calls throw "no remote server assigned", and the jog and
        /// reset methods have no objects to call.
        /// </summary>
        public void SetClientConnection(ClientConnection connection)
        {
            _connection = connection;
            _pipetteMethods = new PipetteMethods(_connection);
            _motorMethods = new MotorMethods(_connection);
        }

        public PipetteMethods GetPipetteMethods()
        {
            return _pipetteMethods;
        }

        /// <summary>
        /// All ten values arrive by ref in one call, so the cached values come from a single status
        /// read.
        /// </summary>
        public void UpdateStatus()
        {
            if (_pipetteMethods != null)
            {
                _pipetteMethods.PE_GetAllStatus(ref _stateStr, ref _instNum, ref _opcodeStr,
                    ref _promptText, ref _volumeEU, ref _volumeFlt,
                    ref _opcode, ref _state, ref _waitTimeMS, ref _dispVolumeFx);
            }
            else
            {
                throw new Exception("PipetteEngineProxy: no remote server assigned!");
            }
        }

        /// <summary>
        /// These checks read the cached state, so call UpdateStatus first for a current answer;
        /// IsVolumeZero is the only one that refreshes itself.
        /// </summary>
        public Boolean IsErrorState()
        {
            return _state == (uint)PeExternalState.ERROR;
        }

        public Boolean IsIdleState()
        {
            return _state == (uint)PeExternalState.IDLE;
        }

        /// <summary>
        /// Active covers running, paused and the two wait-for-continue states; IDLE and ERROR are
        /// not active.
        /// </summary>
        public Boolean IsActive()
        {
            Boolean rv = (_state == (uint)PeExternalState.EXEC) ||
                (_state == (uint)PeExternalState.PAUSED) ||
                (_state == (uint)PeExternalState.WAITCONT) ||
                (_state == (uint)PeExternalState.LOOPCONT);
            return rv;
        }
        public Boolean IsPaused()
        {
            return _state == (uint)PeExternalState.PAUSED;
        }

        public Boolean IsVolumeZero()
        {
            UpdateStatus();
            return _volumeEU == 0;
        }

        public Boolean InRecovery { get { return _inRecovery; } set { _inRecovery = value; } }

        /// <summary>
        /// Returns true when the abort call succeeds. A RapException whose status code is SUCCESS
        /// or whose response is "A" is swallowed, giving false; any other is rethrown. Unless it
        /// throws, the status is refreshed afterwards.
        /// </summary>
        public Boolean AbortProgram()
        {
            Boolean rv = false;

            if (_pipetteMethods != null)
            {
                try
                {
                    _pipetteMethods.PE_AbortProgram();
                    rv = true;
                }
                catch (RapException e)
                {
                    if (e.StatusCode != (int)E4DataErrorCodes.SUCCESS && 
                        !e.ResponseStr.Equals("A"))
                    {
                        throw e;
                    }
                }
            }
            else
            {
                throw new Exception("PipetteEngineProxy: no remote server assigned!");
            }

            // Force sync status after flow control
            UpdateStatus();

            return rv;
        }

        /// <summary>
        /// Returns the value of PE_ClearErrorStatus unchanged, then refreshes the status.
        /// </summary>
        public UInt32 ClearErrorStatus()
        {
            UInt32 rv = 0;

            if (_pipetteMethods != null)
            {
                rv = _pipetteMethods.PE_ClearErrorStatus();
            }
            else
            {
                throw new Exception("PipetteEngineProxy: no remote server assigned!");
            }

            // Force sync status after flow control
            UpdateStatus();

            return rv;
        }

        public void ExecuteProgram()
        {
            if (_pipetteMethods != null)
            {
                _pipetteMethods.PE_ExecuteProgram();
            }
            else
            {
                throw new Exception("PipetteEngineProxy: no remote server assigned!");
            }

            // Force sync status after flow control
            UpdateStatus();
        }

        /// <summary>
        /// Starts the program and then blocks the caller. Status is polled back to back, with no
        /// delay, until the engine reports IDLE or ERROR. An ending error is cleared, which
        /// refreshes the status once more, and the caller is not told which state ended the wait.
        /// </summary>
        public void ExecuteProgramDone()
        {
            if (_pipetteMethods != null)
            {
                _pipetteMethods.PE_ExecuteProgram();
                UpdateStatus();

                // Wait for completion
                while (!IsIdleState() && !IsErrorState())
                {
                    UpdateStatus();
                }

                // If error, clear error
                if (IsErrorState())
                {
                    ClearErrorStatus();
                }
            }
            else
            {
                throw new Exception("PipetteEngineProxy: no remote server assigned!");
            }
        }

        /// <summary>
        /// These four flow-control calls do not refresh the cached status, so state checks after
        /// them need UpdateStatus first.
        /// </summary>
        public void ContinueNotify()
        {
            if (_pipetteMethods != null)
            {
                _pipetteMethods.PE_ContinueNotify();
            }
            else
            {
                throw new Exception("PipetteEngineProxy: no remote server assigned!");
            }
        }

        public void SkipInstruction()
        {
            if (_pipetteMethods != null)
            {
                _pipetteMethods.PE_SkipInstruction();
            }
            else
            {
                throw new Exception("PipetteEngineProxy: no remote server assigned!");
            }
        }

        public void PauseProgram()
        {
            if (_pipetteMethods != null)
            {
                _pipetteMethods.PE_PauseProgram();
            }
            else
            {
                throw new Exception("PipetteEngineProxy: no remote server assigned!");
            }
        }

        public void ResumeProgram()
        {
            if (_pipetteMethods != null)
            {
                _pipetteMethods.PE_ResumeProgram();
            }
            else
            {
                throw new Exception("PipetteEngineProxy: no remote server assigned!");
            }
        }

        public Boolean IsWaitingForContinue()
        {
            return State == PeExternalState.WAITCONT;
        }

        public Boolean IsLoopingUntilContinue()
        {
            return State == PeExternalState.LOOPCONT;
        }

        /// <summary>
        /// Needs an idle engine with zero volume, both taken from the last refresh.
        /// </summary>
        public Boolean IsOKToShutdown()
        {
            return (State == PeExternalState.IDLE) && (VolumeEU == 0);
        }

        /// <summary>
        /// Returns the cached wait time, cast from uint to int.
        /// </summary>
        public int GetRemainingWaitMs()
        {
            return (int)_waitTimeMS;
        }

        /// <summary>
        /// Maps an engine error number to a localized resource string. Codes 9 and 18 share the
        /// same text, and any number not listed, such as 5, returns the Unknown string.
        /// </summary>
        public String ErrorToString(int errno)
        {
            String type = Resources.PID_ED_Unknown;

            switch (errno)
            {
                case 0:
                    type = Resources.PID_ED_No_Error;
                    break;

                case 9:
                    type = Resources.PID_ED_Instrument_Lost_Power;
                    break;

                case 18:
                    type = Resources.PID_ED_Instrument_Lost_Power;
                    break;

                case 19:
                    type = Resources.PID_ED_Home_Operation_Failed;
                    break;

                case 20:
                    type = Resources.PID_ED_Head_Removed_or_Changed;
                    break;

                case 21:
                    type = Resources.PID_ED_Basket_Sensor;
                    break;

                case 22:
                    type = Resources.PID_ED_Basket_Sensor_Prevented_Aspirate;
                    break;

                case 23:
                    type = Resources.PID_ED_System_Not_Homed;
                    break;

                default:
                    break;
            }

            return type;
        }

        /// <summary>
        /// Builds a program named "Reset" whose one step is a blowout at rate 8. _pipetteMethods is
        /// used without a check here and in ResetPipetteState.
        /// </summary>
        public void ExecuteReset()
        {
            _pipetteMethods.PE_ProgNew("Reset", true, true);
            _pipetteMethods.PE_ProgBlowout(8 /* RESET_MED_RATE */, 0, false, 0, 0, false, "RESET");
        }

        public void ResetPipetteState(Boolean resetModel)
        {
            _pipetteMethods.PE_ResetState(resetModel);
        }

        /// <summary>
        /// Out-of-range values are ignored without error: setting 0 or 20000 keeps the previous
        /// distance, while 1 and 10000 are accepted.
        /// </summary>
        public int JogDistance
        {
            get
            {
                return _jogDistance;
            }
            set
            {
                if (value >= 1 && value <= MAX_JOG_DISTANCE)
                {
                    _jogDistance = value;
                }
            }
        }

        /// <summary>
        /// Starts the move the caller has set up, polls MC_GetStatus while it reports BUSY, and
        /// treats any end state other than COMPLETE as failure. On failure it resets the motor
        /// controller before returning false.
        /// </summary>
        private Boolean CompleteMove()
        {
            Boolean rv = true;

            _motorMethods.MC_StartMove();
            MotorMethods.MOTOR_STATUS status;

            do
            {
                status = _motorMethods.MC_GetStatus();
            } while (status == MotorMethods.MOTOR_STATUS.BUSY);

            if (status != MotorMethods.MOTOR_STATUS.COMPLETE)
            {
                rv = false;
                _motorMethods.MC_Reset();
            }

            return rv;
        }

        /// <summary>
        /// Up uses a positive relative target and down a negative one: with the default 250, up
        /// targets +250 and down -250, both at speed 1.
        /// </summary>
        public Boolean JogMotorUp()
        {
            _motorMethods.MC_SetSpeed(1);
            _motorMethods.MC_SetTargetRelative(JogDistance);

            return CompleteMove();
        }

        public Boolean JogMotorDown()
        {
            _motorMethods.MC_SetSpeed(1);
            _motorMethods.MC_SetTargetRelative(JogDistance * -1);

            return CompleteMove();
        }
    }
}
