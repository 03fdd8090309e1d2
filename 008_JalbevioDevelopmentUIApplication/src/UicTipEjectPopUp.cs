/*
 * Shows a popup asking the user to confirm tip ejection, then runs the eject program. Entry opens
 * the popup window and calls Setup, which draws the prompt, binds Continue to RunTipEject and
 * binds Cancel to SKCancel. The hardware eject key also reaches RunTipEject. RunTipEject invokes
 * the monitor component; its return as COMP_REENTER closes the popup through Exit, whose
 * ExitPopupWindow pairs with the EnterPopupWindow in Entry.
 */
namespace Jalbevio.Development.UIApplication
{
    using Jalbevio.Development.UIEngine;
    using System;

    internal class UicTipEjectPopUp : UIComponent
    {
        [NonSerialized]
        private UicActiveSelector _selector;
        public const string ModuleID = "TipEjectPopUp";
        private ButtonManager _bm;
        private MainFrame _mf;
        private ModeManagerProxy _mmp;
        private UicMonCtrl _monCtrl;
        private MessageFrame _msgf;
        private PipetteDataProxy _pdp;
        private PipetteEngineProxy _pep;
        private RemoteDisplayProxy _rdp;

        public UicTipEjectPopUp() : base("TipEjectPopUp")
        {
            this._mf = MainFrame.Instance;
            this._msgf = MessageFrame.Instance;
            this._pdp = PipetteDataProxy.Instance;
            this._mmp = ModeManagerProxy.Instance;
            this._pep = PipetteEngineProxy.Instance;
            this._rdp = RemoteDisplayProxy.Instance;
            this._bm = ButtonManager.Instance;
            // The selector is fetched once and reused for every event.
            this._selector = (UicActiveSelector) this._uie.GetComponentById("ActiveSelector");
        }

        private void Entry()
        {
            this._mf.EnterPopupWindow();
            this._rdp.DisplayPopupIcon("tipeject");
            // Looked up here so that COMP_REENTER can tell the monitor's return apart from other
            // returns.
            this._monCtrl = (UicMonCtrl) this._uie.GetComponentById("MonCtrl");
            this.Setup();
        }

        private void Exit()
        {
            this._mf.ExitPopupWindow();
            this._uie.Exit();
        }

        public override bool EventHandler(UIEvent uiEvent)
        {
            bool handled = false;
            // The eject key skips the selector check so it reaches RunTipEject. Other events the
            // selector claims leave through ExitToCaller and are reported as handled.
            if ((uiEvent.EventCode != UIEventCode.BT_EJECT_DOWN) && this._selector.IsSelectorEvent(ref uiEvent))
            {
                this._uie.ExitToCaller(uiEvent);
                return true;
            }
            switch (uiEvent.EventCode)
            {
                case UIEventCode.COMP_ENTER:
                    this.Entry();
                    return handled;

                case UIEventCode.COMP_REENTER:
                    if (uiEvent.EventReference == this._monCtrl)
                    {
                        this.Exit();
                    }
                    else
                    {
                        this.Reentry();
                    }
                    return handled;

                case UIEventCode.COMP_EXIT:
                    this._rdp.ClearPopupIcon();
                    return handled;

                case UIEventCode.BT_CLOSE:
                    this.SKCancel();
                    return handled;

                case UIEventCode.BT_EJECT_DOWN:
                    this.RunTipEject();
                    return handled;

                // Updates are consumed here and do not reach the main frame, since this popup has
                // no animation.
                case UIEventCode.COMP_UPDATE:
                    return handled;
            }
            // Only codes not matched above go to the main frame, and only that result can be true.
            handled = this._mf.EventHandler(uiEvent);
            return handled;
        }

        private void Reentry()
        {
            this.Setup();
        }

        /// <summary>
        /// Clears both soft keys so that neither Continue nor Cancel can be pressed during the
        /// eject, and shows the wait message. It then runs the program and invokes the monitor.
        /// </summary>
        private void RunTipEject()
        {
            this._mf.Subtitle = Properties.Resources.PID_MT_TIP_EJECT;
            this._mf.ClearSoftKey(SoftKey.RIGHT);
            this._mf.ClearSoftKey(SoftKey.LEFT);
            this._msgf.SetBody(Properties.Resources.PID_MS_Ejecting_tips_please_wait, 1);
            this._mmp.TipEjectProgram();
            this._pep.ExecuteProgram();
            this._monCtrl.InvokeSimple(true, false);
        }

        private void SKCancel()
        {
            this.Exit();
        }

        protected override void Setup()
        {
            base.Setup();
            this._mf.Title = Properties.Resources.PID_MT_TIP_EJECT;
            this._rdp.SetTitle(this._mf.Title);
            this._rdp.RemoveAllSettingsElements();
            this._msgf.Reset();
            this._mf.SetPopupMode(0);
            this._msgf.SetHead(Properties.Resources.PID_MT_TIP_EJECT);
            this._msgf.CloseOn = false;
            this._msgf.SetIconType(MessageIconType.NONE);
            this._msgf.SetTextAlignmentCenter();
            this._msgf.SetBody(Properties.Resources.PID_MS_Press_CONTINUE_to_eject, 1);
            this._msgf.ShowFrame();
            // Continue takes the same eject path as the hardware eject key.
            this._mf.SetSoftKey(SoftKey.RIGHT, Properties.Resources.PID_SK_CONTINUE, new SoftKeyHandler(this.RunTipEject), true);
            this._mf.SetSoftKey(SoftKey.LEFT, Properties.Resources.PID_SK_CANCEL, new SoftKeyHandler(this.SKCancel), true);
            this._mf.SetUpDownButtonEnable(false, true);
        }
    }
}
