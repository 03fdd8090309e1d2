/*
 * Shows a low-battery popup in action mode whose only control is a Dismiss soft key. The close
 * button does the same, and Entry opens the popup window that COMP_EXIT closes. Events not handled
 * here go to MainFrame.
 */
namespace Jalbevio.Development.UIApplication
{
    using System;
    using Jalbevio.Development.UIEngine;
    using Properties;

    public class UicBatteryWarning : UIComponent
    {
        public const string ModuleID = "BatteryWarning";

        MainFrame _mf;
        MessageFrame _msgf;

        public UicBatteryWarning() : base(ModuleID)
        {
            _mf = MainFrame.Instance;
            _msgf = MessageFrame.Instance;
        }

        private void SKDismiss()
        {
            _uie.Exit();
        }

        protected override void Setup()
        {
            base.Setup();

            _mf.SetPopupMode(PopupMode.ACTION);
            _msgf.Reset();
            _msgf.SetHead(Properties.Resources.PID_MT_LOW_BATTERY_WARNING);
            // Set together with PopupMode.ACTION, leaving the right soft key as the way to
            // dismiss.
            _msgf.CloseOn = (false);
            _msgf.SetBody(Resources.PID_MS_Terminal_battery_is_low, 1);
            _mf.SetSoftKey(SoftKey.RIGHT, Resources.PID_SK_DISMISS, SKDismiss, true);
            _mf.ClearSoftKey(SoftKey.LEFT);
        }

        private void Entry()
        {
            _mf.EnterPopupWindow();
            _msgf.ShowFrame();
            Setup();
        }

        private void Reentry()
        {
            Setup();
        }

        public override bool EventHandler(UIEvent uiEvent)
        {
            bool handledEvent = (false);

            switch (uiEvent.EventCode)
            {
                case UIEventCode.COMP_ENTER:
                    Entry();
                    break;

                case UIEventCode.COMP_REENTER:
                    Reentry();
                    break;

                case UIEventCode.BT_CLOSE: // Dismiss
                    SKDismiss();
                    break;

                case UIEventCode.COMP_EXIT:
                    _mf.ExitPopupWindow();
                    break;

                default:
                    handledEvent = _mf.EventHandler(uiEvent);
                    break;
            }

            return handledEvent;
        }
    }
}
