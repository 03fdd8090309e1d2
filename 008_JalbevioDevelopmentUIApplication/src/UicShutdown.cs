/*
 * Shows a popup asking the operator to confirm that the terminal should shut down. Shutdown shows
 * a progress message, clears both softkeys, sets the flag that IsShutdown reports, tells the
 * ActiveSelector component to set up the shutdown, and then exits. Cancel and the close button
 * simply exit. Entry clears the flag, so it describes only the latest visit to this screen.
 */
using RemoteDisplayProxy = Jalbevio.Development.UIApplication.RemoteDisplayProxy;
using MainFrame = Jalbevio.Development.UIApplication.MainFrame;
using MessageFrame = Jalbevio.Development.UIApplication.MessageFrame;
using Jalbevio.Development.UIEngine;
using Jalbevio.Development.UIApplication.Properties;

namespace Jalbevio.Development.UIApplication
{
    public class UicShutdown : UIComponent
    {
        public const string ModuleID = "Shutdown";

        #region Private_Members
        private MainFrame           _mf;
        private MessageFrame        _msgf;
        private RemoteDisplayProxy  _rdp;
        private PipetteEngineProxy  _pep;
        private ModeManagerProxy    _mmp;
        /// <summary>
        /// Set only by SKShutdown and reset on each Entry. Callers read it through IsShutdown after
        /// this component exits.
        /// </summary>
        private bool                _isShutdown;
        #endregion Private_Members

        #region Constructors and Destructors
        public UicShutdown() : base(ModuleID)
        {
            this._mf  = MainFrame.Instance;
            this._msgf = MessageFrame.Instance;
            this._rdp  = RemoteDisplayProxy.Instance;
            this._pep = PipetteEngineProxy.Instance;
            this._mmp = ModeManagerProxy.Instance;
        }
        #endregion Constructors and Destructors

        #region EventHandler
        #region SoftKeys
        private void SKShutdown()
        {
            // set message to indicate safe to unplug
            this._msgf.SetBody(Resources.PID_MS_Shutdown_in_progress, 1);
            // Both softkeys are removed so the operator cannot cancel or press shutdown again
            // while it is in progress.
            this._mf.ClearSoftKey(SoftKey.LEFT);
            this._mf.ClearSoftKey(SoftKey.RIGHT);
            _isShutdown = true;
            UicActiveSelector activeSelector = (UicActiveSelector)_uie.GetComponentById("ActiveSelector");
            activeSelector.SetupShutdown(false);
            this._uie.Exit();
        }

        private void SKCancel()
        {
            this._rdp.ClearPopupIcon();
            this._uie.Exit();
        }
        #endregion SoftKeys

        #region Setup Methods
        protected override void Setup()
        {
            base.Setup();
            this._mf.SetPopupMode(PopupMode.NONE);
            this._msgf.Reset();
            this._msgf.SetHead(Resources.PID_MS_TERMINAL_SHUTDOWN);
            // CloseOn is false, so the message frame offers no close action of its own; the popup
            // is left through the softkeys or BT_CLOSE.
            this._msgf.CloseOn = false;
            this._msgf.SetBody(Resources.PID_MS_Press_SHUTDOWN_to_close_this_program, 1);
            this._mf.SetSoftKey(SoftKey.LEFT, Resources.PID_SK_SHUTDOWN, new SoftKeyHandler(this.SKShutdown), true);
            this._mf.SetSoftKey(SoftKey.RIGHT, Resources.PID_SK_CANCEL, new SoftKeyHandler(this.SKCancel), true);
            // This icon is cleared by SKCancel. COMP_EXIT resets the remote display on both the
            // cancel path and the shutdown path.
            this._rdp.DisplayPopupIcon("power");
        }

        private void Entry()
        {
            this._isShutdown = false;
            this._mf.EnterPopupWindow();
            this._msgf.ShowFrame();
            this.Setup();
        }

        private void Reentry()
        {
            this.Setup();
        }
        #endregion Setup Methods
        public override bool EventHandler(UIEvent uiEvent)
        {
            bool ret = false;

            switch (uiEvent.EventCode)
            {
                case UIEventCode.COMP_ENTER:
                    this.Entry();
                    break;
                case UIEventCode.COMP_REENTER:
                    this.Reentry();
                    break;
                // The close button behaves exactly like Cancel and never starts a shutdown.
                case UIEventCode.BT_CLOSE:
                    this.SKCancel();
                    break;
                case UIEventCode.COMP_EXIT:
                    this._rdp.Reset();
                    this._mf.ExitPopupWindow();
                    break;
                // Update events are handled here with no action, so they are not passed to the
                // main frame.
                case UIEventCode.COMP_UPDATE:
                    break;
                default:
                    ret = this._mf.EventHandler(uiEvent);
                    break;
            }
            return ret;
        }

        #endregion
        public bool IsShutdown()
        {
            return this._isShutdown;
        }
    }
}
