/*
 * Popup that counts down from 120 seconds after inactivity and then requests a shutdown, unless
 * the user cancels. Time comes from COMP_UPDATE events, whose EventReference carries elapsed
 * milliseconds summed into _delayMS. The message is redrawn only when the whole-second value
 * changes. A warning sounds on both the remote device and the terminal on every multiple of five
 * seconds.
 */
namespace Jalbevio.Development.UIApplication
{
    using System;
    using Jalbevio.Development.UIEngine;
    using Properties;

    public class UicAutoShutdown : UIComponent
    {
        public const string ModuleID = "AutoShutdown";

        /// <summary>
        /// Countdown length in seconds.
        /// </summary>
        const int SECONDS_TO_WAIT = 120;
        /// <summary>
        /// Warning period in seconds.
        /// </summary>
        const int REPEAT_WARNING = 5;

        MainFrame _mf;
        MessageFrame _msgf;
        TerminalUserData _tud;
        Jalbevio.Development.E4Remote.UIMethods _uim;
        /// <summary>
        /// Milliseconds since entry, reset only in Entry.
        /// </summary>
        int _delayMS;
        /// <summary>
        /// Last second value drawn; it stops redraws and sounds within the same second.
        /// </summary>
        int _lastMsgSecs;

        public UicAutoShutdown() : base(ModuleID)
        {
            _mf = MainFrame.Instance;
            _msgf = MessageFrame.Instance;
            _tud = TerminalUserData.Instance;
            _uim = RemoteDisplayProxy.Instance.UIMethods;
        }

        /// <summary>
        /// Marks the shutdown through the ActiveSelector component, then unwinds to the root frame.
        /// </summary>
        private void Shutdown()
        {
            // Tell the server to shutdown at the next self test
            UicActiveSelector uicAs = (UicActiveSelector)_uie.GetComponentById("ActiveSelector");
            uicAs.SetupShutdown(false);

            // Return to the application start frame
            _uie.ExitToRoot();
        }

        private void SKCancel()
        {
            _uie.Exit();
        }

        /// <summary>
        /// Warnings fall on 120, 115, 110 and so on, including the first draw at 120.
        /// </summary>
        private void ShutdownMessage(int seconds)
        {
            if (seconds != _lastMsgSecs)
            {
                _lastMsgSecs = seconds;

                string msg = Properties.Resources.PID_MS_System_inactivity_has_initiated +
                    " " + seconds.ToString() + " " +
                    Properties.Resources.PID_MS_seconds_if_not_canceled;

                // Every 5 seconds, sound a warning
                if (seconds % REPEAT_WARNING == 0)
                {
                    _uim.UI_PlaySound(E4Remote.UIMethods.DEVICE_SOUNDIDS.SOUND_WARNING,
                        1,
                        _tud.RemoteSoundLevel);
                    _mf.PlaySound(TermSound.WARNING);
                }

                _msgf.SetBody(msg, 1);
            }
        }

        /// <summary>
        /// Right soft key is Cancel and the left is cleared, so only cancel or timeout leaves the
        /// popup.
        /// </summary>
        protected override void Setup()
        {
            base.Setup();

            _mf.SetPopupMode(PopupMode.ACTION);
            _msgf.Reset();
            _msgf.SetHead(Properties.Resources.PID_MS_AUTO_SHUTDOWN);
            _msgf.CloseOn = (false);
            _msgf.SetTextAlignmentCenter();

            ShutdownMessage(SECONDS_TO_WAIT);

            _mf.ClearSoftKey(SoftKey.LEFT);
            _mf.SetSoftKey(SoftKey.RIGHT, Properties.Resources.PID_SK_CANCEL, SKCancel, true);
        }

        /// <summary>
        /// The counter is cleared before Setup so each invocation starts a full countdown.
        /// </summary>
        private void Entry()
        {
            _delayMS = (0);
            _mf.EnterPopupWindow();
            _msgf.ShowFrame();
            Setup();
        }

        private void Reentry()
        {
            Setup();
        }

        /// <summary>
        /// Cases handled here return false; only the default branch returns MainFrame's result.
        /// </summary>
        public override bool EventHandler(UIEvent uiEvent)
        {
            bool handledEvent = (false);

            switch (uiEvent.EventCode)
            {
                case UIEventCode.COMP_UPDATE:
                    _delayMS += (int)uiEvent.EventReference;
                    // Integer division: 1,500 ms gives 120 - 1 = 119; at 120,000 ms or more the
                    // result is 0 or less and Shutdown runs.
                    int remainingSeconds = SECONDS_TO_WAIT - (_delayMS / 1000);
                    if (remainingSeconds > 0)
                    {
                        ShutdownMessage(remainingSeconds);
                    }
                    else
                    {
                        Shutdown();
                    }
                    break;

                case UIEventCode.COMP_ENTER:
                    Entry();
                    break;

                case UIEventCode.COMP_REENTER:
                    Reentry();
                    break;

                case UIEventCode.BT_CLOSE:
                    SKCancel();
                    break;

                case UIEventCode.COMP_EXIT:
                    _mf.SetPopupMode(PopupMode.NORMAL);
                    _mf.ExitPopupWindow();
                    break;

                default:
                    handledEvent = _mf.EventHandler(uiEvent);
                    break;
            }

            return (handledEvent);
        }
    }
}
