/*
 * Acts as the mode selector: it builds the row of mode and function buttons from the static
 * modeDefs table, tracks whether a validated pipette head is loaded, and passes control to other
 * components by id through _uie.Call. A COMP_ENTER event runs Entry, which reads the head code,
 * decides whether an instrument reset is needed, sets up the display and buttons, then calls
 * ExecuteActiveSelection. ExecuteActiveSelection works through a fixed priority: first-startup
 * login, pending reset, hardware init, head loss, head change, and only then the pending mode.
 * MS_NUM events only record the pending selector, and later COMP_UPDATE events either carry out a
 * pending shutdown, exit or restart, or run the selection again. IsSelectorEvent reports which
 * events belong here, and it may rewrite an event in place: a changed head becomes SYS_RESET and a
 * lamp press becomes BT_LAMP.
 */
namespace Jalbevio.Development.UIApplication
{
    using System;

    using Jalbevio.Development.RAP;
    using Jalbevio.Development.UIEngine;
    using Jalbevio.Development.E4Remote;
    using Jalbevio.Development.UIApplication.Properties;

    internal class UicActiveSelector : UIComponent
    {
        /// <summary>
        /// Component id passed to the base constructor. Other components look components up by such
        /// ids through _uie.GetComponentById.
        /// </summary>
        public const string ModuleID = "ActiveSelector";

        /// <summary>
        /// Head codes compared with _bm.HeadNumber. Codes below HEAD_NONE pass HeadIsValid, and
        /// ValidateHeadConfig accepts each one only together with a matching model configuration.
        /// </summary>
        private const uint HEAD_ULTRA_MICRO = 0;
        private const uint HEAD_HALF = 1;
        private const uint HEAD_REDUCED = 2;
        private const uint HEAD_NONE = 3;

        /// <summary>
        /// Values written to _ps.noHeadOp by the NoHeadOperation property. Only the value 1 reads
        /// back as enabled.
        /// </summary>
        private const byte NO_HEAD_OP_DISABLED = 0;
        private const byte NO_HEAD_OP_ENABLED = 1;

        /// <summary>
        /// Lighting levels that SetLampButton maps to four icons (0, 1, 4, 7 give lamp0 to lamp3).
        /// Any other level shows the off icon.
        /// </summary>
        private const int LAMP_OFF = 0;
        private const int LAMP_LOW = 1;
        private const int LAMP_MEDIUM = 4;
        private const int LAMP_HIGH = 7;

        /// <summary>
        /// Access codes read per mode from terminal system data. Code 1 marks the mode's component
        /// locked, and any code of 2 or more leaves the button invalid.
        /// </summary>
        private const int ACCESS_LOCKED = 1;
        private const int ACCESS_DISABLED = 2;


        private MainFrame _mf;
        private PipetteFrame _pf;
        private PipetteDataProxy _pdp;
        private RemoteDisplayProxy _rdp;
        private ModelConfiguration _mc;
        private PipetteStatus _ps;
        private TerminalSystemData _tsd;
        private TerminalUserData _tud;
        private PipetteEngineProxy _pep;
        private ModeManagerProxy _mmp;
        private UicTipLoad _tipLoadComp;
        private UicTipEject _tipEjectComp;
        private ButtonManager _bm;

        /// <summary>
        /// Both start at HEAD_NONE, so HeadIsValid is false until Entry or HeadChangeComplete
        /// stores a head code.
        /// </summary>
        private uint _headNumber = HEAD_NONE;
        private uint _lastHeadNumber = HEAD_NONE;
        /// <summary>
        /// While true, the next logged-in selection calls HeadChange before any mode. Entry clears
        /// it only for a validated head.
        /// </summary>
        private bool _runHeadChange = true;
        private bool _validHeadLoaded = false;
        /// <summary>
        /// Set by IsSelectorEvent when the head changes under a validated head, and cleared after
        /// ExecuteActiveSelection calls HeadLoss.
        /// </summary>
        private bool _runHeadLossHandler = false;
        /// <summary>
        /// Set in Entry when the engine was busy or held volume with a validated head.
        /// ExecuteActiveSelection then invokes ResetPipette once and clears it.
        /// </summary>
        private bool _instrumentResetPending = false;

        private string _userName = "";

        /// <summary>
        /// Number of modeDefs rows walked by the button loops. It must not exceed the table length,
        /// which is currently 10.
        /// </summary>
        private int _count = 10;

        /// <summary>
        /// -1 means no mode has been run yet. A pending value of -1 also stops COMP_UPDATE from
        /// re-running the selection while logged in.
        /// </summary>
        private int _lastModeSelector = -1;
        private int _selectorPending = -1;

        private bool _loginActive = false;
        private bool _wasReconnected = false;

        /// <summary>
        /// Index of the INSTLAMP row, found by ActivateButtons. EnableLampButton does nothing while
        /// it is still negative.
        /// </summary>
        private int _lampButtonIndex = -1;

        /// <summary>
        /// Shutdown, exit and restart requests are only armed here. The next COMP_UPDATE carries
        /// out the first one set, in that order.
        /// </summary>
        private bool _shutdownPending = false;
        private bool _exitPending = false;
        private bool _restartPending = false;
        /// <summary>
        /// Passed to ExitApplication on exit and then cleared. SetupProgramExit sets it to the
        /// opposite of allowRestart.
        /// </summary>
        private bool _suspendRestarts = false;

        private int updateCounter = 500; // force it to run right away
        private bool _userLoggedIn = false;
        /// <summary>
        /// Makes the first-startup ADMIN login and language setup run only on the first selection
        /// pass.
        /// </summary>
        private bool _firstEntry = true;


        public uint HeadNumber
        {
            get {return _headNumber;}

            // Each assignment moves the old value into _lastHeadNumber, so LastHeadNumber holds
            // the code from before the latest change.
            private set
            {
                _lastHeadNumber = _headNumber;
                _headNumber = value;
            }
        }
        public uint LastHeadNumber { get {return _lastHeadNumber;} }



        /// <summary>
        /// Caches the singletons once. _mc and _ps are read from _pdp here, so later calls use
        /// those same objects.
        /// </summary>
        public UicActiveSelector() : base(ModuleID)
        {
            _mf = MainFrame.Instance;
            _pf = PipetteFrame.Instance;
            _pdp = PipetteDataProxy.Instance;
            _rdp = RemoteDisplayProxy.Instance;
            _tsd = TerminalSystemData.Instance;
            _tud = TerminalUserData.Instance;
            _bm = ButtonManager.Instance;
            _mc = _pdp.ModelConfiguration;
            _ps = _pdp.PipetteStatus;
            _pep = PipetteEngineProxy.Instance;
            _mmp = ModeManagerProxy.Instance;
        } // end UicActiveSelector()


        ///////////////////////////////
        //
        // LAMP BUTTON
        //

        public void SetLampButton(int lampLevel)
        {
            // Draws onto the button at _lampButtonIndex. That index is -1 until ActivateButtons
            // has run, for example when LoginOK calls this first.
            switch(lampLevel)
            {
                case LAMP_OFF:
                    _mf.SetModeButtonBaseImage(_lampButtonIndex, "../images/lamp0icon");
                    break;

                case LAMP_LOW:
                    _mf.SetModeButtonBaseImage(_lampButtonIndex, "../images/lamp1icon");
                    break;

                case LAMP_MEDIUM:
                    _mf.SetModeButtonBaseImage(_lampButtonIndex, "../images/lamp2icon");
                    break;

                case LAMP_HIGH:
                    _mf.SetModeButtonBaseImage(_lampButtonIndex, "../images/lamp3icon");
                    break;


                default:
                    _mf.SetModeButtonBaseImage(_lampButtonIndex, "../images/lamp0icon");
                    break;
            }
        } // end SetLampButton()


        public void IncrementInstrumentLightLevel()
        {
            // Stores the next level from the LampOffLowMediumHigh selector in user data, then
            // updates the button icon and the remote LED from that stored value.
            _tud.InstLightingLevel = TextSelectors.Increment(TextSelectors.LampOffLowMediumHigh, _tud.InstLightingLevel);
            SetLampButton(_tud.InstLightingLevel);
            UserManager.Instance.UpdateRemoteLEDLightLevel();
        }


        ///////////////////////////////
        //
        // BUTTON MANAGEMENT
        //

        private void SetHeadNumber(uint headNumber, string reasonForChange)
        {
            // Only the head code is stored. The reason text is not used here.
            HeadNumber = headNumber;
        }


        public bool HeadIsValid()
        {
            // HEAD_NONE is 3 and the value is unsigned, so codes 0 to 2 count as valid and every
            // other code counts as invalid.
            return ( (HeadNumber < HEAD_NONE) );
        }


        public void ForceHeadChange()
        {
            // Takes effect on the next logged-in ExecuteActiveSelection, unless a reset, hardware
            // init or head loss comes first.
            _runHeadChange = true;
        } // end ForceHeadChange()


        public bool NoHeadOperation
        {
            // Any stored value other than 1 reads as disabled.
            get { bool retVal; retVal = (_ps.noHeadOp == NO_HEAD_OP_ENABLED); return retVal; }

            set
            {
                if(value == true) _ps.noHeadOp = NO_HEAD_OP_ENABLED;
                else _ps.noHeadOp = NO_HEAD_OP_DISABLED;

                // Every assignment calls _ps.UpdateAll, even when the value does not change.
                _ps.UpdateAll();
            }
        } // end property NoHeadOperation


        /// <summary>
        /// uiEvent is passed by ref and may be replaced. The first check catches a COMP_UPDATE that
        /// arrives while a validated head is loaded and the button manager reports a valid but
        /// different head code. In that case the head is marked lost and the no-head text is shown.
        /// The event then becomes SYS_RESET, which EventHandler ignores, and the HeadLoss call is
        /// left to a later ExecuteActiveSelection.
        /// </summary>
        public bool IsSelectorEvent(ref UIEvent uiEvent)
        {
            bool isSelector = false;

            // check here for events that indicate loss of valid head status

            if(
                (uiEvent.EventCode == UIEventCode.COMP_UPDATE) &&
                _validHeadLoaded && _bm.HeadNumberValid && (_bm.HeadNumber != HeadNumber)
              )
            {
                _validHeadLoaded = false;
                _runHeadLossHandler = true;
                SetHeadNumber(HEAD_NONE, "Head removed or change detected!!!");

                _mf.VolumeRange = Resources.PID_MS_No_Head_Loaded;
                _rdp.SetTitle(Resources.PID_MT_NO_HEAD);
                uiEvent = new UIEvent(UIEventCode.SYS_RESET);
                isSelector = true;
            }


            if(!isSelector)
            {
                // process incoming events to determine from contest of event if scanning/repainting
                // of display shall be done, or if some other component shall process the event

                if(uiEvent.EventCode == UIEventCode.BT_SETUP)
                    isSelector = true;
                else if(uiEvent.EventCode == UIEventCode.LOGOUT)
                    isSelector = true;
                else if((uiEvent.EventCode == UIEventCode.SELECTOR_HELP) && (_validHeadLoaded || NoHeadOperation) )
                    isSelector = true;
                else if((uiEvent.EventCode == UIEventCode.BT_TIP_LOAD) && (_validHeadLoaded || NoHeadOperation) )
                    isSelector = true;
                else if((uiEvent.EventCode == UIEventCode.BT_TIP_EJECT) && (_validHeadLoaded || NoHeadOperation) )
                    isSelector = true;
                else if((uiEvent.EventCode == UIEventCode.BT_LOAD_DOWN) && (_validHeadLoaded || NoHeadOperation) )
                    isSelector = true;
                else if((uiEvent.EventCode == UIEventCode.BT_EJECT_DOWN) && (_validHeadLoaded || NoHeadOperation) )
                    isSelector = true;
                else if(uiEvent.EventCode == UIEventCode.MS_NUM)
                {
                    // EventReference is 1-based. For example, reference 9 gives index 8, the
                    // INSTLAMP row, so the event is rewritten to BT_LAMP and false is returned. An
                    // index that is not a valid button also returns false.
                    int pending = (int)uiEvent.EventReference -1;

                    if(_mf.ModeButtonValid(pending))
                    {
                        if(pending == _lampButtonIndex)
                            uiEvent = new UIEvent(UIEventCode.BT_LAMP);
                        else
                            isSelector = true;
                    }
                }

                // check here to see if hardware may need to be rehomed, etc. before pending operation
                else if((uiEvent.EventCode == UIEventCode.COMP_UPDATE) && HardwareNeedsService())
                    isSelector = true;
            }

            return(isSelector);
        } // end IsSelectorEvent()


        /// <summary>
        /// Does the same lamp rewrite as IsSelectorEvent, without checking whether the button is
        /// valid.
        /// </summary>
        public void CheckForLampButton(ref UIEvent uiEvent)
        {
            if(
                (uiEvent.EventCode == UIEventCode.MS_NUM) &&
                (((int)uiEvent.EventReference -1) == _lampButtonIndex)
              )
            {
                uiEvent = new UIEvent(UIEventCode.BT_LAMP);
            }
        } // end CheckForLampButton()


        public void EnableLampButton(bool isEnabled)
        {
            if(_lampButtonIndex >= 0)
                _mf.EnableFunctionButton(_lampButtonIndex, isEnabled);
        } // end EnableLampButton()


        /// <summary>
        /// Does nothing unless a login is active. If no-head operation was on, it turns it off and,
        /// unless bypassMotorOps is set, runs the head-load position program. It returns true only
        /// in that case, so callers know a head move has already started.
        /// </summary>
        public bool Logout(bool bypassMotorOps)
        {
            bool headUnloadStarted = false;

            if(_loginActive)
            {
                if(NoHeadOperation == true)
                {
                    NoHeadOperation = false;
                    if(bypassMotorOps == false)
                    {
                        _mmp.HeadloadPosProgram();
                        _pep.ExecuteProgramDone();
                        headUnloadStarted = true;
                    }
                }

                _mf.ShowSplash();

                UserManager.Instance.Logout();
                _userName = "";
                _loginActive = false;
            }

            return(headUnloadStarted);
        } // end Logout()

        /// <summary>
        /// Restores the last mode used as both last and pending selector, so the next selection
        /// resumes that mode.
        /// </summary>
        public void LoginOK(string userName)
        {
            _userLoggedIn = true;
            _userName = userName;
            _loginActive = true;
            _lastModeSelector = _tud.LastModeUsed;
            _selectorPending = _tud.LastModeUsed;
            SetLampButton(_tud.InstLightingLevel);
        } // end LoginOK()


        /// <summary>
        /// Checks the head code now reported by the button manager against the model configuration.
        /// On success it stores the code, clears the head-change request and shows the volume
        /// range. On failure it stores HEAD_NONE and shows the no-head text, but leaves
        /// _runHeadChange as it was.
        /// </summary>
        public void HeadChangeComplete()
        {
            if(ValidateHeadConfig() == true)
            {
                SetHeadNumber(_bm.HeadNumber, "Head change completed and head is VALID");
                _validHeadLoaded = true;
                _runHeadChange = false;
                _mf.VolumeRange = VolRangeStr();
            }
            else
            {
                SetHeadNumber(HEAD_NONE, "Head change completed and head is NOT VALID");
                _validHeadLoaded = false;
                _mf.VolumeRange = Resources.PID_MS_No_Head_Loaded;
                _rdp.SetTitle(Resources.PID_MT_NO_HEAD);
            }
        }


        /// <summary>
        /// Order matters here: Logout may already move the head. The move here runs only for a user
        /// who logged in at some point, when no move has started, motors are allowed and no head is
        /// loaded. Data is saved before the shutdown is armed.
        /// </summary>
        public void SetupShutdown(bool bypassMotorOps)
        {
            bool headUnloadStarted = Logout(bypassMotorOps);

            if(  (_userLoggedIn == true) &&
                 (headUnloadStarted != true) && 
                 (bypassMotorOps == false) &&
                  !ButtonManager.Instance.HeadLoaded
              )
            {
                _mmp.HeadloadPosProgram();
                _pep.ExecuteProgramDone();
            }

            _pdp.SavePersistData();
            SetupNoSaveShutdown();
        }


        /// <summary>
        /// Only arms the shutdown. The next COMP_UPDATE sleeps the display and then shuts down the
        /// system, or exits the application off target.
        /// </summary>
        public void SetupNoSaveShutdown()
        {
            _rdp.Reset();
            _rdp.SetTitle(Resources.PID_MT_SHUTDOWN);

            _shutdownPending = true; // wait for blank display, unless forced funx
        }


        /// <summary>
        /// Saves data at once but leaves the exit to the next COMP_UPDATE. When logoutUser is set,
        /// the logout runs with motor operations.
        /// </summary>
        public void SetupProgramExit(bool allowRestart, bool logoutUser)
        {
            if(logoutUser)
                Logout(false); // do normal motor ops

            _rdp.Reset();
            _rdp.SetTitle(Resources.PID_MT_SHUTDOWN);
            _pdp.SavePersistData();

            _exitPending = true; // wait for blank display, unless forced funx
            _suspendRestarts = !allowRestart;
        }


        /// <summary>
        /// Builds "min - max" from the model volume. For example, totalVolumeFX 2000 uses a minimum
        /// code of 50, and 1000 uses 100. Both values are formatted in volume units.
        /// </summary>
        private string VolRangeStr()
        {
            ushort minFlowCode;

            if(_mc.totalVolumeFX == 2000)
                minFlowCode = 50;
            else
                minFlowCode = 100;

            string volMin = Formatter.FormatData(minFlowCode, FormatCode.VOLUME_UNITS);
            string volMax = Formatter.FormatData(_mc.totalVolumeFX, FormatCode.VOLUME_UNITS);

            string rangeStr = (volMin + " - " + volMax);
            return(rangeStr);
        }


        /// <summary>
        /// Reads the button manager's current head code, not HeadNumber. HEAD_NONE and unknown
        /// codes fall through the switch and return false.
        /// </summary>
        public bool ValidateHeadConfig()
        {                                            
            bool isValid = false;

            switch(_bm.HeadNumber)
            {
                case HEAD_REDUCED:
                    if((_mc.totalVolumeFX == 1000) && (_mc.fpDecPlaces == 0))
                        isValid = true;
                    break;

                case HEAD_HALF:
                    if((_mc.totalVolumeFX == 2000) && (_mc.fpDecPlaces == 2))
                        isValid = true;
                    break;

                case HEAD_ULTRA_MICRO:
                    if((_mc.totalVolumeFX == 2000) && (_mc.fpDecPlaces == 1))
                        isValid = true;
                    break;
            }

            return(isValid);
        } // end ValidateHeadConfig()


        /// <summary>
        /// Shows the volume range for a validated head. Otherwise it shows the no-head text on both
        /// the main frame and the remote title.
        /// </summary>
        protected override void Setup()
        {
            base.Setup();

            if(_validHeadLoaded)
                _mf.VolumeRange = VolRangeStr();
            else
            {
                _mf.VolumeRange = Resources.PID_MS_No_Head_Loaded;
                _rdp.SetTitle(Resources.PID_MT_NO_HEAD);
            }
        } // end Setup()


        /// <summary>
        /// Row order is the button index used everywhere, with MS_NUM references being one higher.
        /// Rows whose moduleName is empty are ignored by MS_NUM. ExecuteActiveSelection compares
        /// moduleName with Logout, Shutdown and HeadChange.
        /// </summary>
        public static ModeDef[] modeDefs =
        {
            new ModeDef("BASIC", "Basic", true, "modeAccess.basic", "../images/basicicon", true),
            new ModeDef("ADVANCED", "Advanced", true, "modeAccess.advanced", "../images/advancedicon", true),
            new ModeDef("MULTI-DISP", "MultiDisp", true, "modeAccess.multidisp", "../images/multiicon", true),
            new ModeDef("DILUTE", "Dilute", true, "modeAccess.dilute", "../images/diluteicon", true),
            new ModeDef("REVERSE", "Reverse", true, "modeAccess.reverse", "../images/reverseicon", true),
            new ModeDef("", "", false, "", "", true), // empty spot for selector layout, *** must preceed functions ***
            new ModeDef("LOGOUT", "Logout", false, "", "../images/logouticon", false),
            new ModeDef("HEAD CHANGE", "HeadChange", false, "", "../images/headloadicon", false),
            new ModeDef("INSTLAMP", "", false, "", "../images/lampbuttonicon", false),
            new ModeDef("SHUTDOWN", "Shutdown", false, "", "../images/powericon", false)
        };



        /// <summary>
        /// Refreshes the validity, icon and lock state of every button, and records the lamp row
        /// index. It may also replace _selectorPending with the first valid row when the pending
        /// mode is disabled.
        /// </summary>
        private void ActivateButtons()
        {
            int backup = -1;

            for(int idx=0; idx < _count; idx++)
            {
                if(modeDefs[idx].modeDesc.Equals("INSTLAMP"))
                {
                    _lampButtonIndex = idx;

                    if(_tud.IsReady() == true)
                        SetLampButton(_tud.InstLightingLevel);
                    else
                        SetLampButton(LAMP_OFF);

                    _mf.SetModeButtonValid(idx, true);
                }
                else
                {
                    // Rows without an accessID keep whatever accessCode they already hold.
                    if((modeDefs[idx].accessID != null) && (modeDefs[idx].accessID.Length > 0))
                    {
                        modeDefs[idx].accessCode = (int)_tsd.GetDataById(modeDefs[idx].accessID);
                    }

                    _mf.SetModeButtonBaseImage(idx, modeDefs[idx].iconFilename);

                    // A button is valid only if it has an icon, an access code below 2, and either
                    // needs no head or has a validated head or no-head operation. The first such
                    // row is remembered as the fallback.
                    if
                    (
                        (modeDefs[idx].iconFilename != null) &&
                        (modeDefs[idx].iconFilename.Length > 0) &&
                        (modeDefs[idx].accessCode < ACCESS_DISABLED)
                    )
                    {
                        if( !modeDefs[idx].headRequired || _validHeadLoaded || NoHeadOperation )
                        {
                            _mf.SetModeButtonValid(idx, true);

                            if(backup < 0) backup = idx;
                        }
                        else
                            _mf.SetModeButtonValid(idx, false);
                    }
                    else
                        _mf.SetModeButtonValid(idx, false);


                    // The blank layout row has an empty modeDesc and is skipped. Every other row
                    // must name a component that _uie can find.
                    if(modeDefs[idx].modeDesc.Length > 0)
                    {
                        UIComponent uic = _uie.GetComponentById(modeDefs[idx].moduleName);
                        uic.IsLocked = (modeDefs[idx].accessCode == ACCESS_LOCKED);
                    }
                }
            }

            // A disabled pending mode is switched off and replaced by the fallback row. The
            // fallback stays -1 if no button was valid.
            if(modeDefs[_selectorPending].accessCode == ACCESS_DISABLED)
            {
                _mf.SetModeButtonActive(_selectorPending, false);
                _selectorPending = backup;
            }
        } // ActivateButtons()


        /// <summary>
        /// Resets head state from the hardware reading, then checks the engine for an interrupted
        /// program or leftover volume. It ends by running Setup, ActivateButtons and
        /// ExecuteActiveSelection, in that order.
        /// </summary>
        private void Entry()
        {
            if(_lastModeSelector >= 0)
                _selectorPending = _lastModeSelector;
            else
                _selectorPending = 0;

            // The tip components are fetched here, so tip events depend on Entry having run.
            _tipLoadComp = (UicTipLoad)_uie.GetComponentById("TipLoad");
            _tipEjectComp = (UicTipEject)_uie.GetComponentById("TipAction");


            _rdp.Reset();
            // _validHeadLoaded will be set acknowledging a head value
            _validHeadLoaded = false;
            _runHeadChange = true;

            // A head code counts only if the button manager reports it valid and it matches the
            // model configuration. In every other case _runHeadChange stays true and a head change
            // is requested.
            if(_bm.HeadNumberValid)
            {
                SetHeadNumber(_bm.HeadNumber, "ActiveSelector ENTRY detects valid head");

                if(HeadNumber != HEAD_NONE)
                {
                    if(ValidateHeadConfig() == true)
                    {
                        _runHeadChange = false;
                        _validHeadLoaded = true;
                    }
                }
            }

            // check here for discrepancy between data status and incoming head code
            _pep.UpdateStatus();
            // A busy engine is aborted and cleared. A busy engine, or an idle one still holding
            // volume, triggers a reset only when a validated head is present.
            if(!_pep.IsIdleState())
            {
                _pep.AbortProgram();
                _pep.ClearErrorStatus();

                if(!_runHeadChange)
                {
                    _instrumentResetPending = true;
                }
            }
            else if(!_pep.IsVolumeZero() && !_runHeadChange)
            {
                _instrumentResetPending = true;
            }

            // ActivateButtons relies on _validHeadLoaded as set above and may change
            // _selectorPending, which ExecuteActiveSelection then reads.
            Setup();
            ActivateButtons();

            ExecuteActiveSelection();
        } // end Entry()


        /// <summary>
        /// Refreshes the display on every reentry. The pending mode and buttons are restored only
        /// while a user is logged in.
        /// </summary>
        private void Reentry()
        {
            Setup();

            if(_loginActive)
            {
                if(_lastModeSelector >= 0)
                    _selectorPending = _lastModeSelector;
                else
                    _selectorPending = 0;

                ActivateButtons();
            }
        } // end Reentry()



        /// <summary>
        /// Refreshes pipette status only on every 501st call. Because the counter starts at 500,
        /// the first call reaches 501 and refreshes at once, then resets to 0.
        /// </summary>
        private bool HardwareNeedsService()
        {
            bool retVal = false;

            updateCounter++;

            if(updateCounter > 500)
            {
                _ps.RefreshAll();
                updateCounter = 0;
            }

            if(!_ps.homeInit)
                retVal = true;

            return(retVal);
        } // end HardwareNeedsService()


        /// <summary>
        /// Each branch calls at most one component and returns. When not logged in and no shutdown
        /// is pending, it shows the splash and calls Login.
        /// </summary>
        private void ExecuteActiveSelection()
        {
            // FCS [110504_04] first time pipette is turned on
            if( (_tsd.FirstStartup == true) && (_firstEntry == true) )
            {
                // _firstEntry is cleared before the login attempt, so this path runs once even
                // when the login fails.
                bool forceChange = false;
                _firstEntry = false;

                if(UserManager.Instance.Login("ADMIN", "", ref forceChange) == true)
                {
                    LoginOK("ADMIN"); // required before language setup only
                }

                _uie.Call("SetupLanguage");
                return;
            }

            if(_loginActive)
            {
                // The checks run in priority order: reset, hardware init, head loss, head change,
                // then the pending mode. Each handler branch resets the pending selector to 0.
                if(_instrumentResetPending == true)
                {
                    UicResetPipette uicrp = ((UicResetPipette)_uie.GetComponentById("ResetPipette"));
                    uicrp.Invoke(_wasReconnected);

                    _instrumentResetPending = false;
                    return;
                }
                if(HardwareNeedsService() == true)
                {
                    _uie.Call("InitPipette");
                    // make sure to clear pending state before any entry to active selector
                    _selectorPending = 0; // first active screen (basic)
                    return;
                }
                else if(_runHeadLossHandler == true)
                {
                    _uie.Call("HeadLoss");
                    _runHeadLossHandler = false;

                    // make sure to clear pending state before any entry to active selector
                    _selectorPending = 0; // first active screen (basic)
                    return;
                }
                else if(_runHeadChange == true)
                {
                    _uie.Call("HeadChange");
                    _runHeadChange = false;

                    // make sure to clear pending state before any entry to active selector
                    _selectorPending = 0; // first active screen (basic)
                    return;
                }
                else
                {
                    _mf.PlaySound(TermSound.MODE_CHANGE);


                    // Every button is switched off first, so only the button of the called mode
                    // ends up active.
                    for(int i=0; i < _count; i++)
                        _mf.SetModeButtonActive(i, false);


                    // A mode that needs a head, when there is no validated head and no-head
                    // operation is off, is not called.
                    if(
                        modeDefs[_selectorPending].headRequired &&
                        (_validHeadLoaded == false) && (NoHeadOperation == false)
                      )
                    {
                        _uie.Call("NullFunction"); // stay in selector, but don't continue
                    }
                    else
                    {
                        _mf.SetModeButtonActive(_selectorPending, true);

                        string moduleID = modeDefs[_selectorPending].moduleName;
                        _uie.Call(moduleID);

                        // Logout, Shutdown and HeadChange are not stored as the last mode, so a
                        // later entry resumes the previous working mode.
                        if( !moduleID.Equals("Logout") &&
                            !moduleID.Equals("Shutdown") &&
                            !moduleID.Equals("HeadChange") )
                        {
                            _lastModeSelector = _selectorPending;

                            _tud.LastModeUsed = _selectorPending;
                            _tud.UpdateAll();
                        }
                    }

                    // do not change handler to selector until call to modal event handled
                    // just save selector as a pending event. this is different from the one-shot
                    // in the call above

                    _selectorPending = 0; // first active screen (basic)
                    return;
                }
            }


            // if we are not active, and no shutdown flag pending, force login
            if(!_shutdownPending)
            {
                _mf.ShowSplash();
                _uie.Call("Login");
            }
        } // end ExecuteActiveSelection()
  

        /// <summary>
        /// A reconnect closes any popup window, and the splash is hidden for an active login.
        /// _wasReconnected is later passed to ResetPipette.
        /// </summary>
        public void Reconnect(bool firstConnection)
        {
            _wasReconnected = !firstConnection;

            if(firstConnection == false)
            {
                _mf.ExitPopupWindow();
            }

            if(_loginActive)
                _mf.HideSplash();

            _pdp.Relink();
            UserManager.Instance.UpdateRemoteUserSettings();
        } // end Reconnect()



        //////////////////////////////////////////////////////////////////////////////
        //
        // EVENT HANDLER
        //
        public override bool EventHandler(UIEvent uiEvent)
        {
            bool handled = true;

            switch(uiEvent.EventCode)
            {
                case UIEventCode.COMP_ENTER:
                    Entry();
                    break;

                case UIEventCode.COMP_REENTER:
                    Reentry();
                    break;

                case UIEventCode.COMP_UPDATE:
                    // Checks shutdown, then exit, then restart, then the selection, so only one of
                    // these runs per update.
                    if(_shutdownPending)
                    {
                        _shutdownPending = false;

                        _rdp.Reset();
                        _rdp.DisplaySleep();

                        if(_mf.RunningOnTarget())
                            _mf.ShutdownSystem();
                        else
                            _mf.ExitApplication(false); // do not force restart
                    }
                    else if(_exitPending)
                    {
                        _shutdownPending = false;

                        _rdp.DisplaySleep();
                        // Passes _suspendRestarts and then clears it, so a later exit does not
                        // reuse it.
                        _mf.ExitApplication(_suspendRestarts);
                        _suspendRestarts = false;
                    }
                    else if(_restartPending)
                    {
                        _restartPending = false;

                        _rdp.DisplaySleep();
                        _mf.RestartApplication();
                    }
                    // use this test to avoid display updates while in modal response
                    else if((_selectorPending >= 0) || (!_loginActive))
                    {
                        ExecuteActiveSelection();
                    }
                    break;


                case UIEventCode.MS_NUM:
                    // Converts the 1-based reference to a row index. Rows with an empty
                    // moduleName, such as the blank layout row, never become pending.
                    int _newSelector = ((int)uiEvent.EventReference -1);
                    if(!modeDefs[_newSelector].moduleName.Equals(""))
                        _selectorPending = _newSelector;

                    break;

                case UIEventCode.BT_SETUP:
                    _uie.Call("SetupMain");
                    break;

                case UIEventCode.LOGOUT:
                    _mf.ExitApplication(false);
                    break;

                // The load and load-down events both invoke the tip load component fetched in
                // Entry.
                case UIEventCode.BT_TIP_LOAD:
                    _tipLoadComp.Invoke();

                    break;

                case UIEventCode.BT_TIP_EJECT:
                    _tipEjectComp.Invoke();
                    break;

                case UIEventCode.BT_LOAD_DOWN:
                    _tipLoadComp.Invoke();
                    break;

                case UIEventCode.BT_EJECT_DOWN:
                    _tipEjectComp.Invoke();
                    break;

                // PROGRAM_UPDATE and SYS_RESET, including the SYS_RESET produced by
                // IsSelectorEvent, are consumed without action.
                case UIEventCode.PROGRAM_UPDATE:
                    break;

                case UIEventCode.SYS_RESET:
                    break;
                default:
                    _mf.EventHandler(uiEvent); // get universal things thrown here...

                    break;
            }

            return (handled);
        }
    } // end UicActiveSelector
}
