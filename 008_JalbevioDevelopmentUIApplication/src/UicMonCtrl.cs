/*
 * Watches one pipette-engine program run until the engine goes idle. A caller configures the run
 * with InvokeMix, Invoke, InvokeSimple or InvokeReset, each of which resets the run flags and
 * calls this component; the modifier methods only have effect after that call, because those
 * methods clear the same flags. Each COMP_UPDATE runs Update, which polls engine status, detects
 * instruction changes, drives the volume graphic and subtitles, arms auto-dispense and sends
 * continue signals based on button state. Button events set _holdReleased and signal continue when
 * the engine waits. An engine error hands control to "ErrorRecover", and the next update restores
 * the buttons and exits. The caller then reads WasReset, MixBypassed and OperationFailed.
 */
using System;
using Jalbevio.Development.UIEngine;
using Jalbevio.Development.RAP;
using Jalbevio.Development.E4Remote;
using log4net;

namespace Jalbevio.Development.UIApplication
{
    public class UicMonCtrl : UIComponent
    {
        private static readonly ILog log =
                  LogManager.GetLogger(typeof(UicMonCtrl));

        public const String ModuleID = "MonCtrl";

        #region Private Data

        // Configuration variables
        bool _resetEnabled;
        bool _enablePrompts = true;
        /// <summary>
        /// Optional callback run once per new instruction, unless a MIX was skipped; if it returns
        /// true, the next update treats the instruction as new again.
        /// </summary>
        MonCtrlNewInstListener _listener;
        bool _disableButtons = true;
        bool _jsBlowoutDisabled;
        /// <summary>
        /// Speed for the reset program that SK_Reset loads; InvokeSimple and InvokeReset set it to
        /// 10.
        /// </summary>
        int _resetSpeed;
        /// <summary>
        /// Set by InvokeReset or SK_Reset. While set, every new instruction shows the reset
        /// subtitle instead of its opcode text. It is reported through WasReset.
        /// </summary>
        bool _operWasReset;
        bool _mixBypassed;
        bool _limitVolumeDisplay;
        /// <summary>
        /// Cap on the displayed volume while _limitVolumeDisplay is set; reaching a MIX instruction
        /// turns the cap off.
        /// </summary>
        UInt16 _volumeLimitFX;

        // Local data
        UicActiveSelector _selector;
        MultiDispModeData _mmd;
        /// <summary>
        /// Both are set by EnableDelayDisplay; they make a waiting DISPENSE start the auto-dispense
        /// countdown.
        /// </summary>
        bool _dispTimeouts;
        int _initialDelayMs;
        /// <summary>
        /// ResetState sets this to -1 so that the next Update treats the current instruction as
        /// new.
        /// </summary>
        int _lastInstNum;
        bool _savedClockState;
        /// <summary>
        /// Set by BT_DSP_DOWN and cleared by BT_DSP_UP. While set, a waiting MIX is skipped and
        /// looping instructions are continued.
        /// </summary>
        bool _holdReleased;
        /// <summary>
        /// Set when the engine reports an error; cleared in Entry and read through OperationFailed.
        /// </summary>
        bool _operFailed;
        bool _manualMix = false;

        // Runtime data
        PipetteEngineProxy _pep;
        RemoteDisplayProxy _rdp;
        PipetteFrame _pf;
        MainFrame _mf;
        PipetteDataProxy _pdp;
        ModeManagerProxy _mmp;
        /// <summary>
        /// Set by SetAutoBlowoutRelease; lets Update continue looping non-MIX instructions without
        /// the dispense button.
        /// </summary>
        bool _autoBlowoutRelease = false;

        // Saved button states
        bool _upSave;
        bool _downSave;
        bool _funcSave;

        bool _graphicUpdates;

        bool _useReverseReset = false;

        /// <summary>
        /// Set by SK_Resume. The next update that sees a BLOWOUT clears it instead of running the
        /// prompt branches.
        /// </summary>
        bool _pauseKeyOn;

        bool _autoDispenseActive;

        /// <summary>
        /// Set when Update hands off to ErrorRecover. COMP_REENTER is ignored while it is set, and
        /// the next COMP_UPDATE cleans up and exits.
        /// </summary>
        bool _inRecovery = false;

        int _instNum;
        /// <summary>
        /// Records whether the current instruction has been seen waiting, so the late-wait branch
        /// in Update runs at most once per instruction.
        /// </summary>
        bool _instWaited;
        PeOpcode _opcode;
        String _opcodeStr;
        String _modeText;
        bool _isWaiting;

        #endregion

        #region Constructor

        //-------------------------------------------------------------------
        // [Constructor]
        //-------------------------------------------------------------------
        public UicMonCtrl()
            : base(ModuleID)
        {
            _mf = MainFrame.Instance;
            _pf = PipetteFrame.Instance;
            _pep = PipetteEngineProxy.Instance;
            _pdp = PipetteDataProxy.Instance;            
            _mmp = ModeManagerProxy.Instance;
            _rdp = RemoteDisplayProxy.Instance;            
            _selector = (UicActiveSelector)_uie.GetComponentById("ActiveSelector");         
        }

        #endregion

        #region Soft Keys
        //-------------------------------------------------------------------
        // [SK_Reset]
        //-------------------------------------------------------------------
        public void SK_Reset()
        {
            // Acts only while the engine is busy. It disables the buttons and soft keys, aborts
            // the program, clears errors, then loads and runs the normal or reverse reset program
            // at _resetSpeed.
            if (!_pep.IsIdleState())
            {
                _mf.SetUpDownButtonEnable(false, false);
                _mf.EnableSoftKey(SoftKey.LEFT, false);
                _mf.EnableSoftKey(SoftKey.RIGHT, false);
                _pep.AbortProgram();
                _pep.ClearErrorStatus();
                if (_useReverseReset)
                {
                    _mmp.ReverseModeResetPipetProgram(_resetSpeed);
                }
                else
                {
                    _mmp.ResetPipetProgram(_resetSpeed);
                }
                _pep.ExecuteProgram();
                _autoDispenseActive = false;
                _operWasReset = true;
            }
        }

        //-------------------------------------------------------------------
        // [SK_Pause]
        //-------------------------------------------------------------------
        public void SK_Pause()
        {
            // Pause turns the right soft key into Resume, and SK_Resume turns it back, so the key
            // toggles.
            if (!_pep.IsIdleState())
            {
                _pep.PauseProgram();
                _mf.SetSoftKey(SoftKey.RIGHT, Properties.Resources.PID_SK_RESUME, new SoftKeyHandler(SK_Resume), true);
            }
        }

        //-------------------------------------------------------------------
        // [SK_Resume]
        //-------------------------------------------------------------------
        public void SK_Resume()
        {        
            _pauseKeyOn = true;
            _pep.ResumeProgram();
            _mf.SetSoftKey(SoftKey.RIGHT, Properties.Resources.PID_SK_PAUSE, new SoftKeyHandler(SK_Pause), true);         
        }

        /// <summary>
        /// Shown only when joystick blowout is disabled. It continues the engine only while a
        /// BLOWOUT instruction is active, then removes the key.
        /// </summary>
        public void SK_BlowoutMon()
        {
            if (!_pep.IsIdleState())
            {
                PeOpcode opcode = _pep.Opcode;
                if (opcode == PeOpcode.BLOWOUT)
                {
                    if (_jsBlowoutDisabled)
                    {
                        SignalContinue();

                        _mf.ClearSoftKey(SoftKey.RIGHT);
                    }
                }
            }
        }
        #endregion

        #region Implementation
        void SetupMainFrame()
        {
            // With reset enabled, the left key becomes Reset and the right key is cleared;
            // otherwise both keys are disabled.
            if (_resetEnabled)
            {
                _mf.SetSoftKey(SoftKey.LEFT, Properties.Resources.PID_SK_RESET, new SoftKeyHandler(SK_Reset), true);
                _mf.ClearSoftKey(SoftKey.RIGHT);
            }
            else
            {
                _mf.EnableSoftKey(SoftKey.LEFT, false);
                _mf.EnableSoftKey(SoftKey.RIGHT, false);
            }
            _pep.UpdateStatus();
        }

        /// <summary>
        /// Resets all per-run fields, sets up the soft keys and forgets the last instruction. If
        /// the engine is already paused, it offers Resume at once.
        /// </summary>
        void Entry()
        {
            // Save button states
            if (_disableButtons)
            {
                _upSave = _mf.GetUpButtonEnabled();
                _downSave = _mf.GetDownButtonEnabled();
                // The value returned here is kept as _funcSave and later passed back to
                // EnableFunctionButtons to restore the buttons.
                _funcSave = _mf.EnableFunctionButtons(false);
                _selector.EnableLampButton(true);
            }
            _selector.EnableLampButton(true);
            _instNum = -1;
            _opcode = PeOpcode.NONE;
            _opcodeStr = "";
            _isWaiting = false;
            _modeText = "";
            _operFailed = false;
            _autoDispenseActive = false;
            _holdReleased = false;
            // Clock state saved so it can be restored when auto-dispense ends at a BLOWOUT.
            _savedClockState = _mf.ShowClock;
            SetupMainFrame();
            ResetState();

            if (_resetEnabled)
            {
                // While reset is enabled, setup elements are view-only.
                _pf.DefaultDispMode = SetupDispMode.VIEW;
            }
            
            _pep.UpdateStatus();

            if (_pep.IsPaused())
            {
                _mf.SetSoftKey(SoftKey.RIGHT, Properties.Resources.PID_SK_RESUME, new SoftKeyHandler(SK_Resume), true);
            }
        }

        void Reentry()
        {
            // Tells the caller the program changed, then forgets the last instruction so the next
            // update reprocesses the current one.
            _uie.EventToCaller(new UIEvent(UIEventCode.PROGRAM_UPDATE));
            ResetState();
            SetupMainFrame();
        }

        /// <summary>
        /// Both helpers clear _isWaiting, so button handlers stop treating the instruction as
        /// waiting.
        /// </summary>
        void SignalContinue()
        {
            _pep.ContinueNotify();
            _isWaiting = false;
        }  

        void SkipInstruction()
        {
            _pep.SkipInstruction();
            _isWaiting = false;
        }

        /// <summary>
        /// Whole seconds plus truncated tenths: 2350 ms gives secs 2, tenths (2350-2000)/100 = 3,
        /// so "2.3 s".
        /// </summary>
        string DisplayTimeString(int milliseconds, bool addUnits)
        {
            int secs = milliseconds / 1000;
            int tenths = (milliseconds - (secs * 1000)) / 100;
            String text = String.Format("{0:0}", secs) + "." + String.Format("{0:0}", tenths);
            if (addUnits) text += " s";
            return text;
        }

        void ResetState()
        {
            _lastInstNum = -1;
        }

        /// <summary>
        /// One polling step. It handles errors first, then the volume and prompts, new-instruction
        /// logic or late-wait logic, continue signals, and finally the idle check.
        /// </summary>
        void Update()
        {
            bool continueSkipped = false;
           
            _pep.UpdateStatus();
            _instNum = (int)_pep.InstNum;
            _opcode = _pep.Opcode;
            _opcodeStr = _pep.OpcodeStr;
            String subtitle = "";
            

            // Add OperationFailed and Was Reset Support
            if (_pep.IsErrorState()) 
            {
                _inRecovery = true;

                _operFailed = true;

                // An error hands control to ErrorRecover and returns before any display update;
                // _inRecovery makes the next update exit.
                _uie.Call("ErrorRecover");
                return;
            }

            // -2 marks no current opcode, which differs from the -1 marker used by ResetState and
            // the listener.
            if (_opcode == PeOpcode.NONE) _instNum = -2;  

            // Float volume to fixed point with fpDecPlaces; 12.345 with 2 places gives 1234.5,
            // which Math.Round's default to-even rule makes 1234.
            UInt16 volumeFX = (UInt16)Math.Round(_pep.VolumeFlt * Math.Pow(10, _pdp.ModelConfiguration.fpDecPlaces), 0);
            if (_limitVolumeDisplay && (volumeFX > _volumeLimitFX)) volumeFX = _volumeLimitFX;
            
            if (_graphicUpdates)
            {
                _pf.DisplayVolumeFX = volumeFX;
                _pf.TipContentFX = volumeFX;
            }

            // Right after a resume, a BLOWOUT only clears the flag, and the prompt branches below
            // are skipped for that update.
            if (_opcode == PeOpcode.BLOWOUT && _pauseKeyOn)
                _pauseKeyOn = false;           

            // Display Prompt Text
            else if (_opcode == PeOpcode.DELAY && _autoDispenseActive && _enablePrompts)
            {
                // Refreshes the auto-dispense countdown on every update while a DELAY runs.
                int remainingMs = _pep.GetRemainingWaitMs();
                subtitle = Properties.Resources.PID_ST_AUTO_DISPENSE + "\xA0 \xA0" + DisplayTimeString(remainingMs, true);
                _mf.Subtitle = subtitle;
                _rdp.SetSubTitle(subtitle);
            }

            else if (_opcode == PeOpcode.ASPIRATE && _pep.IsWaitingForContinue())
           {
               // Enable or disable the Up button according to the basket sensor status.
                       if (ButtonManager.Instance.BasketSensorActive)
                       {
                           _mf.UpButtonActive = false;
                       }
                       else
                       {
                           _mf.UpButtonActive = true;
                       }
           }
            
            // Operation Code has been Updated
            if (_instNum != _lastInstNum)
            {
               
                _modeText = _pep.PromptText;
                _isWaiting = _pep.IsWaitingForContinue();
                _instWaited = _isWaiting;

                // Opcodes without a case leave subtitle as set above, which is empty unless the
                // DELAY countdown ran; an empty subtitle leaves the title unchanged.
                if (_operWasReset) {
                    subtitle = Properties.Resources.PID_ST_RESET;
                }
                else {
                    switch (_opcode) {
                    case PeOpcode.ASPIRATE:
                        subtitle = Properties.Resources.PID_ST_ASPIRATE;
                        break;
                    case PeOpcode.BLOWOUT:
                        subtitle = Properties.Resources.PID_ST_BLOWOUT;
                        break;
                    case PeOpcode.DISPENSE:
                        if (_autoDispenseActive) {
                            subtitle = Properties.Resources.PID_ST_AUTO_DISPENSE + "\xA0 \xA0" + DisplayTimeString(_initialDelayMs, true);
                        } else {
                            subtitle = Properties.Resources.PID_ST_DISPENSE;
                        }
                        break;
                    case PeOpcode.MIX:
                        // A MIX turns off the volume cap for the rest of the run.
                        _limitVolumeDisplay = false;
                        subtitle = Properties.Resources.PID_ST_MIX;
                        break;
                    }
                }
                if (subtitle.Length > 0) {
                    _mf.Subtitle = subtitle;
                    _rdp.SetSubTitle(_mf.Subtitle);
                }
               

                // Wait For Conditions?
                if (_isWaiting)
                {
                    // Start Dispense Timer
                    if (_opcode == PeOpcode.DISPENSE)
                    {
                        // The first waiting DISPENSE with delay display starts auto-dispense and
                        // leaves only down enabled. The subtitle shows the initial delay, so 1500
                        // ms gives "1.5 s".
                        if (_dispTimeouts && !_autoDispenseActive)
                        {
                            _autoDispenseActive = true;
                            _mf.SetUpDownButtonEnable(false, true);
                            if (_enablePrompts)
                            {
                                _mf.Subtitle = Properties.Resources.PID_ST_AUTO_DISPENSE + "\xA0 \xA0" + DisplayTimeString(_initialDelayMs, true);
                                _rdp.SetSubTitle(_mf.Subtitle);
                            }
                        }
                        else
                        {
                            _mf.SetUpDownButtonEnable(false, true); // Enable Blowout
                        }
                    }

                    // Enable Blowout or BL0W0UT soft key
                    else if (_opcode == PeOpcode.BLOWOUT)
                    {
                        // Reaching a BLOWOUT ends auto-dispense: the right key is cleared and the
                        // clock is restored.
                        if (_autoDispenseActive)
                        {
                            _mf.ClearSoftKey(SoftKey.RIGHT);
                            _mf.ShowClock = _savedClockState;
                            _autoDispenseActive = false;
                        }
                        if (_isWaiting && _jsBlowoutDisabled)
                        {
                            _mf.SetSoftKey(SoftKey.RIGHT, Properties.Resources.PID_SK_BL0W0UT, new SoftKeyHandler(SK_BlowoutMon), true);
                        }
                    }

                    else if (_opcode == PeOpcode.MIX)
                    {
                        // With _holdReleased set, a waiting MIX is skipped and recorded as
                        // bypassed; otherwise it is continued at once.
                        if (_holdReleased)
                        {
                            SkipInstruction();
                            continueSkipped = true;
                            _mixBypassed = true;
                        }
                        else
                        {
                            SignalContinue();
                        }
                    }
                }

                // Operation Does Not Wait: Display Pause and Allow User to Pause
                else if (_opcode == PeOpcode.MIX && !_manualMix)
                {
                    // An automatic MIX that does not wait offers Pause.
                    _mf.SetSoftKey(SoftKey.RIGHT, Properties.Resources.PID_SK_PAUSE, new SoftKeyHandler(SK_Pause), true);
                }

                // Notify Continue and User Sequence Listener
                if (_listener != null && !continueSkipped)
                {
                    if (_listener(_opcode, _isWaiting))
                    {
                        // _lastInstNum also ends as -1, so the next update sees a change and runs
                        // this block again.
                        _instNum = -1; // Force a re-entrant event next time through
                    }
                }
            }                
 


            // Instruction Has Started Waiting
            else
            {
                // Occurs for instructions which can timeout, i.e. aspirate and dispense
                if ((!_instWaited) && (_pep.IsWaitingForContinue()))
                {
                    // A wait that starts after the instruction began, as with a timeout, is
                    // handled once; it enables reject for an aspirate or blowout for a dispense.
                    _instWaited = true;
                    _isWaiting = true;
                    if (_opcode == PeOpcode.ASPIRATE)
                    {
                        _mf.SetUpDownButtonEnable(true, false); // Enable Reject
                    }
                    else if (_opcode == PeOpcode.DISPENSE)
                    {
                        _mf.SetUpDownButtonEnable(false, true); // Enable Blowout
                    }
                    else if (_opcode == PeOpcode.DELAY)
                    {
                        if (_autoDispenseActive && _enablePrompts)
                        {
                            int remainingMs = _pep.GetRemainingWaitMs();
                            if (remainingMs > 0)
                            {
                                _mf.Subtitle = Properties.Resources.PID_ST_AUTO_DISPENSE + "\xA0 \xA0" + DisplayTimeString(remainingMs, true);
                            }
                            else
                            {
                              _mf.Subtitle = Properties.Resources.PID_ST_AUTO_DISPENSE;
                            }
                        }
                    }
                }
            }


            // Either Finish the Instruction or Force a Hold Release for MIX only
            if (_pep.IsLoopingUntilContinue())
            {
                if (_opcode == PeOpcode.MIX)
                {
                    if (_holdReleased)
                    {
                        SignalContinue();
                    }
                }
                else if (_holdReleased || _autoBlowoutRelease)
                {
                    SignalContinue();
                    _mf.SetUpDownButtonEnable(false, false); // Prevent button bounce
                }
            }    

            // Check for Done Condition
            if (_pep.IsIdleState())
            {
                if (_disableButtons)
                {
                    // Idle means the run is done: function buttons are restored when they were
                    // saved, and control returns to the caller.
                    _mf.EnableFunctionButtons(_funcSave);
                }
                _uie.Exit();
            }          

            _lastInstNum = _instNum;
        }

        #endregion

        #region Events

        //-------------------------------------------------------------------
        // [EventHandler]
        //-------------------------------------------------------------------
        public override bool EventHandler(UIEvent uiEvent)
        {
            bool retVal = true;

            DebugEvent(uiEvent);

            // Let selector code check for lamp button events
            _selector.CheckForLampButton(ref uiEvent);


           switch (uiEvent.EventCode)
            {
                case UIEventCode.COMP_ENTER:
                    Entry();                   
                    break;

                case UIEventCode.COMP_REENTER:
                    // Reentry is skipped during recovery; the pending COMP_UPDATE does the
                    // cleanup.
                    if (_inRecovery) break;
                    Reentry();
                    break;

                case UIEventCode.COMP_UPDATE:
                    if (_inRecovery)
                    {
                        // First update after recovery: the saved buttons are restored, the volume
                        // graphic is zeroed and the component exits without polling.
                        _inRecovery = false;
                        if (_disableButtons)
                        {
                            _mf.SetUpDownButtonEnable(_upSave, _downSave);
                            _mf.EnableFunctionButtons(_funcSave);
                        }
                        _pf.DisplayVolumeFX = 0;
                        _pf.TipContentFX = 0;
                        _uie.Exit();

                        break;
                    }
                    Update();                    
                    break;

                case UIEventCode.BT_ASP_UP:
                    // Up release continues only a waiting aspirate whose up button is active, and
                    // is otherwise reported unhandled; when nothing waits, the event is consumed.
                    if (_isWaiting)
                    {
                       //---------------------------------------------------
                       // Up button release applies to aspirate mode only
                       //---------------------------------------------------
                       // Up button release is not permitted if the basket sensor
                       // has disabled the Up button.
                       if (_opcode == PeOpcode.ASPIRATE && _mf.UpButtonActive)
                       {
                           SignalContinue();
                       }
                       else
                       {
                           retVal = false;
                       }
                    }
                    break;

                case UIEventCode.BT_DSP_UP:
                    _holdReleased = false;
                    // Continues a waiting DISPENSE, BLOWOUT or DELAY. A paused engine is resumed
                    // instead, and any other state leaves the event unhandled.
                    if (_isWaiting &&
                        (_opcode == PeOpcode.DISPENSE ||
                         _opcode == PeOpcode.BLOWOUT ||
                         _opcode == PeOpcode.DELAY))
                    {   
                        _holdReleased = false;
                        SignalContinue();
                        if (_autoDispenseActive) _mf.SetSoftKey(SoftKey.RIGHT, Properties.Resources.PID_SK_PAUSE, new SoftKeyHandler(SK_Pause), true); // Display PAUSE Soft Key
                    }
                    else if (_pep.State == PeExternalState.PAUSED)
                    {
                        SK_Resume(); // Force resume via down button
                    }
                    else
                    {
                        retVal = false;
                    }
                    break;

                case UIEventCode.BT_DSP_DOWN:
                    // Set Condition to Signal Continue While Waiting
                    _holdReleased = true;
                    break;

                                     
                // Lamp control
                case UIEventCode.BT_LAMP:                
                    _selector.IncrementInstrumentLightLevel();
                    break;

                default:
                    retVal = _mf.EventHandler(uiEvent);
                    break;
            }
            return retVal;
        }

        #endregion

        #region Exported Methods

        public void InvokeMix(MonCtrlNewInstListener listener, bool resetEnabled, bool jsBlowoutDisabled, int resetSpeed, bool manualMix)
        {
            // Clears every run flag, then calls this component by its id. _initialDelayMs and
            // _volumeLimitFX keep old values but have no effect while their flags are cleared.
            _limitVolumeDisplay = false;
            _listener = listener;
            _resetEnabled = resetEnabled;
            _operWasReset = false;
            _mixBypassed = false;
            _jsBlowoutDisabled = jsBlowoutDisabled;
            _resetSpeed = resetSpeed;
            _autoBlowoutRelease = false;
            _enablePrompts = true;
            _disableButtons = true;
            _dispTimeouts = false;
            _graphicUpdates = true;
            _useReverseReset = false;
            _inRecovery = false;
            _manualMix = manualMix;
            _uie.Call(_id);
        }

        public void Invoke(MonCtrlNewInstListener listener, bool resetEnabled, bool jsBlowoutDisabled, int resetSpeed)        
        {
            // Same as InvokeMix with manual mix off.
            InvokeMix(listener, resetEnabled, jsBlowoutDisabled, resetSpeed, false);
        }


        public void InvokeSimple(bool disableButtons, bool enablePrompts)
        {
            // No listener and no reset key, joystick blowout disabled and reset speed 10; the
            // caller chooses button saving and prompts.
            _limitVolumeDisplay = false;
            _listener = null;
            _resetEnabled = false;
            _operWasReset = false;
            _mixBypassed = false;
            _jsBlowoutDisabled = true;
            _resetSpeed = 10;
            _autoBlowoutRelease = false;
            _disableButtons = disableButtons;
            _enablePrompts = enablePrompts;
            _dispTimeouts = false;
            _graphicUpdates = true;
            _useReverseReset = false;
            _manualMix = false;
            _inRecovery = false;
            _uie.Call(_id);
        }

        public void InvokeReset()
        {
            _limitVolumeDisplay = false;
            _listener = null;
            _resetEnabled = false;
            // The run counts as reset from the start, so every instruction subtitle shows reset.
            // _useReverseReset is not cleared here and keeps its earlier value.
            _operWasReset = true;
            _mixBypassed = false;
            _jsBlowoutDisabled = true;
            _resetSpeed = 10;
            _autoBlowoutRelease = false;
            _disableButtons = true;
            _enablePrompts = false;
            _dispTimeouts = false;
            _graphicUpdates = true;
            _manualMix = false;
            _inRecovery = false;
            _uie.Call(_id);
        }

        public void UseReverseReset()
        {
            // Makes SK_Reset load the reverse reset program; InvokeMix and InvokeSimple clear it.
            _useReverseReset = true;
        }

        public void LimitVolumeDisplay(UInt16 volumeFX)
        {
            // Caps the displayed volume, e.g. a cap of 500 shows 500 while the engine reports
            // more.
            _limitVolumeDisplay = true;
            _volumeLimitFX = volumeFX;
        }

        public void EnablePrompts(bool enable)
        {
            _enablePrompts = enable;
        }

        public void DisableGraphicUpdates()
        {
            _graphicUpdates = false;
        }
        

        public void EnableDelayDisplay(int initialDelayMs)
        {
            // Turns on the auto-dispense countdown for waiting DISPENSE instructions, starting
            // from the given delay.
            _initialDelayMs = initialDelayMs;
            _dispTimeouts = true;
        }

        public void SetAutoBlowoutRelease()
        {
            _autoBlowoutRelease = true;
        }

        #endregion

        #region Public Interface

        public bool IsReturnFrom(Object objectRef)
        {
            // Compares identity with an event reference, as UicBasic does with EventReference.
            return (objectRef == (Object)this);
        }

        public bool WasReset() 
        {
            // Results for the caller after the run returns; _operFailed is cleared in Entry.
            return _operWasReset;
        }

        public bool MixBypassed()
        {
            return _mixBypassed;
        }

        public bool OperationFailed()
        {
            return _operFailed;
        }

        #endregion
    }
}
