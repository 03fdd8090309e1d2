/*
 * Runs a popup screen that shows a Bluetooth setup header in the message frame and offers only a
 * Done soft key, which leaves the component. Entry opens the popup and shows the frame before
 * Setup fills it, while re-entry only refills it, and the component exit event closes the popup
 * again. BT_CLOSE leaves the same way as Done, and every other event goes to the main frame, whose
 * result is returned.
 */
using System;
using System.Windows.Forms;

using Microsoft.Win32;

using log4net;

using Jalbevio.Development.UIEngine;
using Jalbevio.Development.UIApplication.Properties;

using Jalbevio.Development;

namespace Jalbevio.Development.UIApplication
{
	public class UicSetupBluetooth : UIComponent
	{
        public const string ModuleID = "SetupBluetooth";

        MainFrame _mf;
        PipetteDataProxy _pdp;
        MessageFrame _msgf;

        public UicSetupBluetooth() : base("SetupBluetooth")
        {
            _mf = MainFrame.Instance;
            _msgf = MessageFrame.Instance;
            _pdp = PipetteDataProxy.Instance;
        }

        private void SKExit()
        {
            _uie.Exit();
        }

        protected override void Setup()
        {
            base.Setup();
            _msgf.Reset();

            _msgf.SetHead(Resources.PID_MT_BLUETOOTH_SETUP);

            _mf.SetSoftKey(SoftKey.LEFT, Resources.PID_SK_DONE, new SoftKeyHandler(SKExit), true);
            _mf.ClearSoftKey(SoftKey.RIGHT);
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
            // Events handled here report false, so only events delegated to the main frame can
            // return true.
            bool ret = false;
            
            switch (uiEvent.EventCode)
            {
                case UIEventCode.COMP_ENTER:
                    Entry();
                    break;

                case UIEventCode.COMP_REENTER:
                    Reentry();
                    break;

                case UIEventCode.BT_CLOSE:
                    SKExit();
                    break;

                case UIEventCode.COMP_EXIT:
                    _mf.ExitPopupWindow();
                    break;

                default:
                    ret = _mf.EventHandler(uiEvent);
                    break;
            }

            return ret;
        }
    }
}
