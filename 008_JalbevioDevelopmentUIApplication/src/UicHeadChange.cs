/*
 * Runs the head change (or head load) flow as a popup message. Entry opens the popup window, shows
 * MessageFrame and the popup icon, then calls Setup. When a valid head is loaded, Setup offers Tip
 * Eject and Continue soft keys. Otherwise it shows a head-load message and continues at once.
 * Continue loads the head-change program, starts the pipette engine and sets _waitForReady.
 * COMP_UPDATE events then poll the engine and swap to the "HeadChangeComplete" component once the
 * engine waits for continue. The tip-eject branch first lists instructions, then runs the
 * tip-eject program and hands monitoring to the "MonCtrl" component.
 */
using Jalbevio.Development.UIEngine;

namespace Jalbevio.Development.UIApplication
{
    public class UicHeadChange : UIComponent
    {
        public const string ModuleID = "HeadChange";
        private MainFrame _mf;
        private PipetteDataProxy _pdp;
        private MessageFrame _msgf;
        private PipetteEngineProxy _pep;
        private ModeManagerProxy _mmp;
        private RemoteDisplayProxy _rdp;
        private UicActiveSelector _selector;
        private bool _waitForReady;

        public UicHeadChange() : base(ModuleID)
        {
            _mf = MainFrame.Instance;
            _msgf = MessageFrame.Instance;
            _pdp = PipetteDataProxy.Instance;
            _mmp = ModeManagerProxy.Instance;
            _pep = PipetteEngineProxy.Instance;
            _rdp = RemoteDisplayProxy.Instance;
            // The selector is looked up by ID once, at construction, and cast directly; a
            // component of another type under that ID makes the cast throw.
            _selector = (UicActiveSelector)_uie.GetComponentById("ActiveSelector");
        }

        private void Exit()
        {
            _uie.Exit();
        }
        
        private void SKCancelTipEject()
        {
            // Cancelling goes back to the first prompt, because Setup rebuilds the message body
            // and both soft keys.
            Setup();
        }

        /// <summary>
        /// Tip-Eject Instructions
        /// </summary>
        private void SKTipEjectSetup()
        {
            _msgf.SetTextAlignmentLeft();
            _msgf.SetBody(Properties.Resources.PID_MS_To_EJECT_Tips + "\n"
                                + "    1." + Properties.Resources.PID_MS_Insert_empty_tip_rack + "\n"
                                + "    2." + Properties.Resources.PID_MS_Lower_head + "\n"
                                + "    3." + Properties.Resources.PID_MS_Press_tip_eject_button + "\n"
                                + "    4." + Properties.Resources.PID_MS_Raise_head + "\n\n"
                                + Properties.Resources.PID_MS_Press_Tip_Eject_Cancel_Head_Change);
            // After the instructions are shown, the left key runs the eject itself, not the
            // instructions again, and the right key cancels back to Setup.
            _mf.SetSoftKey(SoftKey.LEFT, Properties.Resources.PID_SK_TIP_EJECT, new SoftKeyHandler(SKTipEject), true);
            _mf.EnableLeftSKGraphic();
            _mf.SetSoftKey(SoftKey.RIGHT, Properties.Resources.PID_SK_CANCEL, new SoftKeyHandler(SKCancelTipEject), true);
        }
        
        /// <summary>
        /// Perform Tip-Eject
        /// </summary>
        private void SKTipEject()
        {
            UicMonCtrl monitor = (UicMonCtrl)_uie.GetComponentById("MonCtrl");
            _msgf.SetTextAlignmentCenter();
            // The engine program is loaded through the mode manager before the pipette engine is
            // told to run it.
            _msgf.SetBody(Properties.Resources.PID_MS_Ejecting_tips_please_wait, 1);
            _mmp.TipEjectProgram();
            _pep.ExecuteProgram();
            monitor.Invoke(null, false, true, 10);
            // Both soft keys are cleared once the eject has started, so neither can be pressed
            // again from this screen.
            _mf.ClearSoftKey(SoftKey.LEFT);
            _mf.ClearSoftKey(SoftKey.RIGHT);
        }

        private void SKContinue()
        {
            // This order is required: select the head-change program, execute it, then arm
            // _waitForReady so COMP_UPDATE starts polling.
            _mmp.HeadChangeProgram();
            _pep.ExecuteProgram();
            _waitForReady = true;
            // Setup set CloseOn to true; it is turned off here once the program is running.
            _msgf.CloseOn = false;
            _mf.ClearSoftKey(SoftKey.LEFT);
            _mf.ClearSoftKey(SoftKey.RIGHT);
        }

        protected override void Setup()
        {
            base.Setup();
            _rdp.SetSubTitle("");
            _rdp.RemoveAllSettingsElements();
            _mf.SetPopupMode(2);
            _msgf.Reset();
            _msgf.CloseOn = true;

            // Both a loaded head and a valid head, as reported by the active selector, are needed
            // for the head-change prompt; failing either check leads to the head-load path.
            if (ButtonManager.Instance.HeadLoaded && _selector.HeadIsValid())
            {
                _rdp.SetTitle(Properties.Resources.PID_MT_HEAD_CHANGE);
                _msgf.SetHead(Properties.Resources.PID_MT_HEAD_CHANGE);
                _msgf.SetBody(Properties.Resources.PID_MS_Ensure_tips_have_been_ejected + "\n" 
                            + Properties.Resources.PID_MS_Press_TIP_EJECT_to_initiate + "\n" 
                            + Properties.Resources.PID_MS_Press_CONTINUE_to_proceed, 1);
                _mf.SetSoftKey(SoftKey.RIGHT, Properties.Resources.PID_SK_CONTINUE, new SoftKeyHandler(SKContinue), true);
                _mf.SetSoftKey(SoftKey.LEFT, Properties.Resources.PID_SK_TIP_EJECT, new SoftKeyHandler(SKTipEjectSetup), true);
                _mf.EnableLeftSKGraphic();
            }
            else
            {
                _rdp.SetTitle(Properties.Resources.PID_MT_HEAD_LOAD);
                _msgf.SetHead(Properties.Resources.PID_MT_HEAD_LOAD);
                _msgf.SetBody(Properties.Resources.PID_MS_Preparing_for_head_load, 1);
                // Without a valid loaded head there is no prompt: the program starts immediately,
                // and the soft keys are cleared.
                SKContinue();
            }
        }

        private void Entry()
        {
            // The flag is cleared on each entry, so an earlier visit that never finished cannot
            // trigger a swap.
            _waitForReady = false;
            _mf.EnterPopupWindow();
            _msgf.ShowFrame();
            _rdp.DisplayPopupIcon("headload");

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
                    Reentry();
                    // After Setup runs again, both soft keys are explicitly enabled.
                    _mf.EnableSoftKey(SoftKey.LEFT, true);
                    _mf.EnableSoftKey(SoftKey.RIGHT, true);
                    break;
                case UIEventCode.COMP_UPDATE:
                    // Polling happens only while armed; UpdateStatus refreshes the engine state
                    // before IsWaitingForContinue is checked.
                    if (_waitForReady)
                    {
                        _pep.UpdateStatus();
                        if (_pep.IsWaitingForContinue())
                        {
                            // The flag is cleared before the swap, so later updates cannot request
                            // a second swap.
                            _waitForReady = false;
                            _uie.Swap("HeadChangeComplete");
                        }
                    }
                    break;
                case UIEventCode.BT_CLOSE:
                    // Close removes the remote popup icon before exiting; the popup window itself
                    // is left when COMP_EXIT arrives.
                    _rdp.ClearPopupIcon();
                    Exit();
                    break;
                case UIEventCode.COMP_EXIT:
                    _mf.ExitPopupWindow();
                    break;
                default:
                    // Only this branch can report the event as handled, with MainFrame's result;
                    // the cases above leave handledEvent false.
                    handledEvent = _mf.EventHandler(uiEvent);
                    break;
            }
            return handledEvent;
        }
    }
}
