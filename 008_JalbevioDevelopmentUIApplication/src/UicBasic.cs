/*
 * Runs the basic pipetting screen. On entry it lays out the main and pipette frames. It binds a
 * volume element and a speed element to the basic-mode data and mirrors both to the remote
 * display. Releasing the aspirate or dispense button loads a program through the mode manager,
 * starts the pipette engine and calls the "MonCtrl" component to watch the run. When that
 * component returns, a COMP_REENTER event restores the buttons and refreshes the settings.
 * Selector events leave the screen, a selected element opens the "Settings" editor unless the
 * screen is locked, and unhandled events go to the main frame.
 */
using System;
using Jalbevio.Development.RAP;
using Jalbevio.Development.UIEngine;
using Jalbevio.Development.E4Remote;
using Jalbevio.Development.UIApplication.Properties;

namespace Jalbevio.Development.UIApplication
{
    public class UicBasic : UIComponent
    {
        /// <summary>
        /// Id passed to the base constructor; other components are found the same way by id, as
        /// with "ActiveSelector", "MonCtrl" and "Settings" here.
        /// </summary>
        public const String ModuleID = "Basic";

        #region Private Data

        /// <summary>
        /// The monitor and settings components are looked up in Entry, not in the constructor, so
        /// they stay null until the first COMP_ENTER has been handled.
        /// </summary>
        UicMonCtrl _monCtrl;
        UicSettings _settings;
        MainFrame _mf;
        PipetteFrame _pf;
        PipetteDataProxy _pdp;
        ModelConfiguration _mc;
        PipetteStatus _ps;
        BasicModeData _bmd;
        ModeManagerProxy _mmp;
        PipetteEngineProxy _pep;
        RemoteDisplayProxy _rdp;
        UicActiveSelector _selector;
        String[] _helpText;
        HelpPage _helpPage;
        /// <summary>
        /// Created in Entry. The same instances are added to the pipette frame and to the remote
        /// display, so both views read one bound value.
        /// </summary>
        SetupElementDef seVolume;
        SetupElementDef seSpeed;

        #endregion

        #region Constructor

        public UicBasic()
            : base(ModuleID)
        {
            _mf = MainFrame.Instance;
            _pf = PipetteFrame.Instance;
            _pdp = PipetteDataProxy.Instance;
            // Cached parts of the data proxy; _bmd supplies the aspFxVolRef and spdNumRef
            // references the setup elements edit.
            _mc = _pdp.ModelConfiguration;
            _ps = _pdp.PipetteStatus;
            _bmd = _pdp.BasicModeData;
            _mmp = ModeManagerProxy.Instance;
            _pep = PipetteEngineProxy.Instance;
            _rdp = RemoteDisplayProxy.Instance;

            // Fetched in the constructor because EventHandler checks the selector before its
            // switch on every event.
            _selector = (UicActiveSelector)_uie.GetComponentById("ActiveSelector");             
        }

        #endregion

        #region Overrides and Soft Keys

        //-------------------------------------------------------------------
        // [GetHelpPage]
        //-------------------------------------------------------------------
        protected override Object GetHelpPage()
        {
            // The help page is rebuilt on each call: two body texts under the pipette-mode
            // heading, passed with true to HelpPage.
            _helpText = new String[2];

            _helpText[0] = Resources.PID_HE_Allows_selection_of_;
            _helpText[1] = Resources.PID_HE_Volume_and_speed_set;
            _helpPage = new HelpPage(Resources.PID_HE_Pipette_Mode, _helpText, true);

            return _helpPage;
        }

        //-------------------------------------------------------------------
        // [SK_Help]
        //-------------------------------------------------------------------
        public void SK_Help()
        {
        }

        //-------------------------------------------------------------------
        // [EditDoneCallback]
        // Called at end of settings edit (if anything changed)
        //-------------------------------------------------------------------
        public void EditDoneCallback(SetupElementDef se)
        {
        }

        /// <summary>
        /// Shared by Entry and Reentry. It resets the title to basic and the subtitle to aspirate
        /// on both the local and remote displays, and clears option icons and both soft keys. It
        /// also re-enables the up, down and function buttons that a run may have turned off.
        /// </summary>
        protected override void Setup()
        {       
            base.Setup();
            _mf.SetButtonsForAspDsp();
            _mf.Title = Resources.PID_MT_BASIC;
            _rdp.SetTitle(_mf.Title);            
            _mf.Subtitle = Resources.PID_ST_ASPIRATE;
            _rdp.SetSubTitle(_mf.Subtitle);
            
            _mf.ClearOptionIcons();

            _mf.ClearSoftKey(SoftKey.LEFT);
            _mf.ClearSoftKey(SoftKey.RIGHT);
            _pf.SelectTip(true);
            _mf.SetUpDownButtonEnable(true, true);

            _mf.EnableFunctionButtons(true);
        }

        /// <summary>
        /// Order matters: Setup clears option icons, so the LOCKED icon can only be added after it,
        /// and the data is relinked and refreshed before the elements that reference it are built.
        /// </summary>
        void Entry()
        {
            _monCtrl = (UicMonCtrl)_uie.GetComponentById("MonCtrl");            
            _settings = (UicSettings)_uie.GetComponentById("Settings"); 

            _pf.ShowFrame();

            Setup();
            
            _bmd.Relink();
            _bmd.RefreshAll();
            _pf.Reset();

            if (!IsLocked)
            {
                _pf.DefaultDispMode = SetupDispMode.SELECTABLE;
            }
            else
            {
                _mf.AddOptionIcon(OptionIcon.LOCKED);
                _pf.DefaultDispMode = SetupDispMode.VIEW;
            }

            _pf.EnableDisplayVolume = true;
            _pf.DisplayVolumeFX = 0;
            // Tip graphic starts empty, with its capacity set to the model's total volume in the
            // same fixed-point units.
            _pf.TipCapacityFX = _mc.totalVolumeFX;
            _pf.TipContentFX = 0;

            EditDefFixedPtText mvEditDef = EditHelper.GetModelVolumeEditDef();
            seVolume = new SetupElementDef(Resources.PID_LB_Volume, "", _bmd.aspFxVolRef,
                                               FormatCode.VOLUME_UNITS, mvEditDef);
            _pf.AddElement(seVolume);

            // Speed is editable from 1 to the model's speed count; with numSpeeds 10 the range is
            // 1..10.
            EditDefIntText spnEditDef = new EditDefIntText(1, (int)_mc.numSpeeds);
            seSpeed = new SetupElementDef(Resources.PID_LB_Speed, "", _bmd.spdNumRef,
                                                 FormatCode.UINT8, spnEditDef);
            _pf.AddElement(seSpeed);

            // The remote list is emptied first so repeated entries do not add the elements twice.
            _rdp.RemoveAllSettingsElements();
            _rdp.AddSettingsElement(seVolume);
            _rdp.AddSettingsElement(seSpeed);
        }

        /// <summary>
        /// Runs when a called component returns. Setup clears the icons again, so the lock icon is
        /// re-added. UpdateAll and UpdateSettingsElements pick up values the settings editor may
        /// have changed.
        /// </summary>
        void Reentry()
        {
            Setup();

            if (!IsLocked)
            {
                _pf.DefaultDispMode = SetupDispMode.SELECTABLE;
            }
            else
            {
                _pf.DefaultDispMode = SetupDispMode.VIEW;
                _mf.AddOptionIcon(OptionIcon.LOCKED);
            }
            
            _bmd.UpdateAll();
            _rdp.UpdateSettingsElements();
        }

        /// <summary>
        /// Aspirate run: both up and down are disabled while the program runs, and the monitor is
        /// called with no listener, with reset enabled and with the current speed as reset speed.
        /// </summary>
        void ProgramAndRun() 
        {
            _mf.SetUpDownButtonEnable(false, false);
            _mmp.BasicPipetProgram();
            _pep.ExecuteProgram(); 
            _monCtrl.Invoke(null, true, false, _bmd.spdNum); 
        }

        /// <summary>
        /// Blowout run: only the down button stays enabled, and the monitor is called with reset
        /// disabled; the current speed is passed to both the program and the monitor.
        /// </summary>
        void BlowoutProgramAndRun()
        {
            _mf.SetUpDownButtonEnable(false, true);
            _mmp.BlowoutProgram(_bmd.spdNum);
            _pep.ExecuteProgram();
            _monCtrl.Invoke(null, false, false, _bmd.spdNum);
        }
        #endregion
        #region Events

        //-----------------------------------------------------------------------
        // [EventHandler]
        //-----------------------------------------------------------------------
        public override bool EventHandler(UIEvent uiEvent)
        {
            bool retVal = true;

            // Let selector code check for selector events
            if (_selector.IsSelectorEvent(ref uiEvent))
            {
                // A selector event leaves this screen and passes the event on to the caller.
                _uie.ExitToCaller(uiEvent);
                return true;
            }

            switch (uiEvent.EventCode)
            {
                case UIEventCode.COMP_ENTER:
                    Entry();
                    break;

                case UIEventCode.COMP_REENTER:
                    // Only when returning from the monitor: its OperationFailed result is queried
                    // and the up and down buttons are re-enabled before the normal reentry.
                    if (uiEvent.EventReference == _monCtrl)
                    {
                        _monCtrl.OperationFailed();
                        _mf.SetUpDownButtonEnable(true, true);
                    }                    
                    Reentry();
                    break;

                case UIEventCode.COMP_EXIT:
                    _pf.Reset();
                    _rdp.Reset();
                    break;

                case UIEventCode.COMP_UPDATE:
                    // Up is made inactive while the basket sensor is active; BT_ASP_UP checks this
                    // flag, so no aspiration starts then.
                    if (ButtonManager.Instance.BasketSensorActive)
                    {
                        _mf.UpButtonActive = false;
                    }
                    else
                    {
                        _mf.UpButtonActive = true;
                    }
                    break;

                // Dispense release starts a blowout without any sensor check.
                case UIEventCode.BT_DSP_UP:
                    BlowoutProgramAndRun();
                    break;

                case UIEventCode.BT_ASP_UP:
                    if (_mf.UpButtonActive)
                    {
                        ProgramAndRun();
                    }
                    break;


                case UIEventCode.ELEMENT_SELECT:
                    if (!IsLocked)
                    {
                        // EventReference carries the element index. The editor is invoked with the
                        // callback first, then told which element to edit.
                        _settings.Invoke(new SettingsEditDoneCallback(EditDoneCallback));
                        _settings.SelectElement((int)uiEvent.EventReference, true);
                    }
                    break;

                case UIEventCode.BT_HELP:
                    ExecHelp();
                    break;

                // Lamp controls                       
                case UIEventCode.BT_LAMP:                
                    _selector.IncrementInstrumentLightLevel();
                    break;

                default:
                    // Unhandled events go to the main frame, and its result is returned.
                    retVal = _mf.EventHandler(uiEvent);
                    break;
            }

            return retVal;
        }

        #endregion
    }
}
