/*
 * Shows a popup telling the user to lower the head, then starts the tip load program. In manual
 * mode loading starts from the load key or the Load soft key; in automatic mode it starts a delay
 * after the basket sensor turns active. Entry opens the popup window, calls Setup to draw the
 * prompt and soft keys, and may start the countdown. Each COMP_UPDATE counts the countdown down
 * and calls RunTipLoad when it reaches zero. RunTipLoad invokes the monitor component, whose
 * return as COMP_REENTER closes the popup through Exit.
 */
namespace Jalbevio.Development.UIApplication
{
    using Jalbevio.Development.UIEngine;
    using System;

    public class UicTipLoadPopUp : UIComponent
    {
        /// <summary>
        /// Counts manual loads refused because the sensor was inactive; every Setup resets it,
        /// including on reentry.
        /// </summary>
        private int _failedCount;
        [NonSerialized]
        private UicActiveSelector _selector;
        /// <summary>
        /// Delay between sensor activation and an automatic load, set to 400 ms in the constructor;
        /// a value of 0 would load at once.
        /// </summary>
        private int _tipLoadDelayMs;
        /// <summary>
        /// Countdown to an automatic load; 0 means no load is pending.
        /// </summary>
        private int _tipLoadRemaininMs;
        public const string ModuleID = "TipLoadPopUp";
        private ButtonManager _bm;
        private MainFrame _mf;
        private ModeManagerProxy _mmp;
        private UicMonCtrl _monCtrl;
        private MessageFrame _msgf;
        private PipetteDataProxy _pdp;
        private PipetteEngineProxy _pep;
        private RemoteDisplayProxy _rdp;
        private TerminalSystemData _tsd;

        public UicTipLoadPopUp() : base("TipLoadPopUp")
        {
            this._tipLoadDelayMs = 400;
            this._mf = MainFrame.Instance;
            this._msgf = MessageFrame.Instance;
            this._pdp = PipetteDataProxy.Instance;
            this._mmp = ModeManagerProxy.Instance;
            this._pep = PipetteEngineProxy.Instance;
            this._rdp = RemoteDisplayProxy.Instance;
            this._bm = ButtonManager.Instance;
            this._selector = (UicActiveSelector) this._uie.GetComponentById("ActiveSelector");
            this._tsd = TerminalSystemData.Instance;
        }

        private void Entry()
        {
            this._mf.EnterPopupWindow();
            this._rdp.DisplayPopupIcon("tipload");
            // Cleared before Setup so that no earlier countdown can fire on this visit.
            this._tipLoadRemaininMs = 0;
            this._monCtrl = (UicMonCtrl) this._uie.GetComponentById("MonCtrl");
            this.Setup();
            // If the sensor is already active at entry, the countdown starts here rather than
            // waiting for SNSR_BASKET_ACTIVE.
            if (this._tsd.TipLoadAutomatic && this._bm.BasketSensorActive)
            {
                this._tipLoadRemaininMs = this._tipLoadDelayMs;
            }
        }

        private void Exit()
        {
            this._mf.ExitPopupWindow();
            this._uie.Exit();
        }

        public override bool EventHandler(UIEvent uiEvent)
        {
            bool handled = false;
            // The load key bypasses the selector check so that it reaches the load case below.
            if ((uiEvent.EventCode != UIEventCode.BT_LOAD_DOWN) && this._selector.IsSelectorEvent(ref uiEvent))
            {
                this._uie.ExitToCaller(uiEvent);
                return true;
            }
            switch (uiEvent.EventCode)
            {
                case UIEventCode.COMP_ENTER:
                    this.Entry();
                    break;

                case UIEventCode.COMP_REENTER:
                    // A return from the monitor started by RunTipLoad closes the popup; any other
                    // return redraws it.
                    if (uiEvent.EventReference == this._monCtrl)
                    {
                        this.Exit();
                    }
                    else
                    {
                        this.Reentry();
                    }
                    break;

                case UIEventCode.COMP_EXIT:
                    this._rdp.ClearPopupIcon();
                    break;

                case UIEventCode.BT_CLOSE:
                    this.SKCancel();
                    break;

                case UIEventCode.COMP_UPDATE:
                    // With no animation, updates only drive the countdown. For example, 400 ms
                    // with 120 ms updates goes 280, 160, 40, then -80, which is clamped to 0, and
                    // the load runs on the fourth update.
                    if (this._tipLoadRemaininMs > 0)
                    {
                        this._tipLoadRemaininMs -= (int) uiEvent.EventReference;
                        if (this._tipLoadRemaininMs <= 0)
                        {
                            this._tipLoadRemaininMs = 0;
                            this.RunTipLoad();
                        }
                    }
                    break;

                case UIEventCode.SNSR_BASKET_ACTIVE:
                    if (this._tsd.TipLoadAutomatic)
                    {
                        // Each sensor event restarts the countdown at the full delay, even if one
                        // is already running.
                        if (this._tipLoadDelayMs == 0)
                        {
                            this.RunTipLoad();
                        }
                        else
                        {
                            this._tipLoadRemaininMs = this._tipLoadDelayMs;
                        }
                    }
                    break;

                case UIEventCode.BT_LOAD_DOWN:
                    // In automatic mode the load key is ignored, and loading starts from the
                    // sensor instead.
                    if (!this._tsd.TipLoadAutomatic)
                    {
                        this.SKLoad();
                    }
                    break;

                default:
                    handled = this._mf.EventHandler(uiEvent);
                    break;
            }
            return handled;
        }

        private void Reentry()
        {
            this.Setup();
        }

        /// <summary>
        /// Clears both soft keys so that Cancel and Load cannot be pressed while loading. It then
        /// runs the program, invokes the monitor with its prompts off and shows the wait message.
        /// </summary>
        private void RunTipLoad()
        {
            this._mf.Subtitle = Properties.Resources.PID_MT_TIP_LOAD;
            this._mf.ClearSoftKey(SoftKey.RIGHT);
            this._mf.ClearSoftKey(SoftKey.LEFT);
            this._mmp.TipLoadProgram();
            this._pep.ExecuteProgram();
            this._monCtrl.Invoke(null, false, false, 10);
            this._monCtrl.EnablePrompts(false);
            this._msgf.SetBody(Properties.Resources.PID_MS_Loading_tips_please_wait, 1);
            this._msgf.ShowFrame();
        }

        private void SKCancel()
        {
            this.Exit();
        }

        /// <summary>
        /// Shared by the Load soft key and the load key. It loads when the sensor is active or
        /// sensor checking is disabled; otherwise it plays a warning and counts the refusal.
        /// </summary>
        private void SKLoad()
        {
            if (this._bm.BasketSensorActive || !this._tsd.BasketSensorEnabled)
            {
                this.RunTipLoad();
            }
            else
            {
                this._mf.PlaySound(TermSound.WARNING);
                this._failedCount++;
            }
        }

        protected override void Setup()
        {
            base.Setup();
            this._mf.Title = Properties.Resources.PID_MT_TIP_LOAD;
            this._rdp.SetTitle(this._mf.Title);
            this._rdp.RemoveAllSettingsElements();
            this._msgf.Reset();
            this._mf.SetPopupMode(0);
            this._msgf.SetHead(Properties.Resources.PID_MT_TIP_LOAD);
            this._msgf.CloseOn = false;
            this._msgf.SetIconType(MessageIconType.NONE);
            this._msgf.SetTextAlignmentCenter();
            // The prompt text depends on the mode, since only manual mode waits for a key press.
            if (this._tsd.TipLoadAutomatic)
            {
                this._msgf.SetBody(Properties.Resources.PID_MS_Lower_head_to_load_tips, 1);
            }
            else
            {
                this._msgf.SetBody(Properties.Resources.PID_MS_Lower_head_to_tip_load_position, 1);
            }
            this._msgf.ShowFrame();
            this._mf.SetSoftKey(SoftKey.LEFT, Properties.Resources.PID_SK_CANCEL, new SoftKeyHandler(this.SKCancel), true);
            // Only manual mode gets a Load soft key.
            if (this._tsd.TipLoadAutomatic)
            {
                this._mf.ClearSoftKey(SoftKey.RIGHT);
            }
            else
            {
                this._mf.SetSoftKey(SoftKey.RIGHT, Properties.Resources.PID_SK_LOAD, new SoftKeyHandler(this.SKLoad), true);
            }
            this._mf.SetUpDownButtonEnable(false, true);
            this._failedCount = 0;
        }
    }
}
