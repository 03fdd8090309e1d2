/*
 * A modal message prompt: Invoke stores the icon, texts, soft-key labels, timeout, beep interval
 * and done callback, then has the UI engine call this component. On COMP_ENTER it opens a popup,
 * binds both soft keys, fills the shared message frame and beeps; COMP_UPDATE ticks count down the
 * timeout and the repeat beep. A key press records the key and exits unless the done callback
 * returns false. COMP_EXIT clears the icon and closes the popup.
 */
using System;
using Jalbevio.Development.UIEngine;
using Jalbevio.Development.UIApplication.Properties;

namespace Jalbevio.Development.UIApplication
{
    class PromptComp : UIComponent
    {
        public const string ModuleID = "PromptComp";
        MainFrame _mf;
        MessageFrame _msgf;

        MessageIconType _iconType;
        string _msgHead, _msgBody;
        int _timeout, _repeatDelay;
        string _leftSK, _rightSK;
        PromptDoneCallback _pdc;
        PromptReadyCallback _prc;
        SoftKey _lastKey;

        /// <summary>
        /// Prompt the input information to the user.
        /// </summary>
        public PromptComp() : base(ModuleID)
        {
            _mf = MainFrame.Instance;
            _msgf = MessageFrame.Instance;
        }

        /// <summary>
        /// Countdown to the next repeat beep, in the same units as the COMP_UPDATE EventReference,
        /// and reloaded from _repeatDelay after each beep.
        /// </summary>
        int _repeatCounter;

        /// <summary>
        /// With a done callback, the prompt exits only when it returns true, so the callback can
        /// keep the prompt open; without one it always exits.
        /// </summary>
        void SKRight()
        {
            _lastKey = SoftKey.RIGHT;
            if (_pdc != null)
            {
                if (_pdc(SoftKey.RIGHT))
                    _uie.Exit();
            }
            else
                _uie.Exit();
        }

        /// <summary>
        /// Also reached when the timeout expires, so a timeout looks like a left key press to the
        /// callback and to GetLastKey.
        /// </summary>
        void SKLeft()
        {
            _lastKey = SoftKey.LEFT;
            if (_pdc != null)
            {
                if (_pdc(SoftKey.LEFT))
                    _uie.Exit();
            }
            else
                _uie.Exit();
        }

        /// <summary>
        /// Runs on enter, reenter and wake, so soft keys and the frame are rebound and redrawn
        /// after another component has used them.
        /// </summary>
        protected override void Setup()
        {
            base.Setup();
            _mf.SetSoftKey(SoftKey.LEFT, _leftSK, SKLeft, true);
            _mf.SetSoftKey(SoftKey.RIGHT, _rightSK, SKRight, true);

            _msgf.Reset();
            _msgf.CloseOn = false;
            _msgf.SetTextAlignmentCenter();

            _msgf.Update(_iconType, _msgHead, _msgBody);
            _msgf.ShowFrame();
        }

        void Enter()
        {
            _mf.EnterPopupWindow();

            // GetLastKey reports NONE until a key is pressed or the timeout fires.
            _lastKey = SoftKey.NONE;
            Setup();

            _mf.PlaySound(TermSound.WARNING);
        }

        void Reenter()
        {
            Setup();
        }

        public override bool EventHandler(UIEvent uiEvent)
        {
            bool res = true;

            switch (uiEvent.EventCode)
            {
                case UIEventCode.COMP_ENTER:
                    Enter();
                    if (_prc != null)
                    {
                        _prc();
                    }
                    break;

                case UIEventCode.COMP_EXIT:
                    _msgf.SetIconType(MessageIconType.NONE);
                    _mf.ExitPopupWindow();
                    break;

                case UIEventCode.COMP_REENTER:
                case UIEventCode.COMP_WAKE:
                    Reenter();
                    break;

                case UIEventCode.COMP_UPDATE:
                    if (_timeout > 0)
                    {
                        // Example: timeout 3000 with ticks of 1000 reaches 0 on the third tick and
                        // triggers SKLeft.
                        _timeout -= (int)uiEvent.EventReference;
                        if (_timeout <= 0)
                        {
                            // Clamping to 0 stops the timeout from firing again on later ticks if
                            // the callback keeps the prompt open.
                            _timeout = 0;
                            SKLeft();
                        }
                    }
                    if (_repeatDelay > 0)
                    {
                        _repeatCounter -= (int)uiEvent.EventReference;
                        // Strict less-than: with repeatDelay 500 and ticks of 250, the counter
                        // goes 250, 0, -250, so the beep sounds every third tick.
                        if (_repeatCounter < 0)
                        {
                            _repeatCounter = _repeatDelay;
                            // Beep
                            _mf.PlaySound(TermSound.WARNING);
                        }
                    }
                    break;
                default:
                    // Events not handled here go to the main frame, and its result is returned.
                    res = _mf.EventHandler(uiEvent);
                    break;
            }

            return res;
        }

        public void Invoke(MessageIconType iconType, string msgHead, string msgBody,
            int timeout, int repeatDelay, PromptDoneCallback pdc, string leftSK, string rightSK)
        {
            //Regular Message Prompt Form
            _iconType = iconType;
            _msgHead = msgHead;
            _msgBody = msgBody;
            _repeatDelay = repeatDelay;
            _repeatCounter = _repeatDelay;
            _timeout = timeout;
            _leftSK = leftSK;
            _rightSK = rightSK;
            _pdc = pdc;
            // Any ready callback set before Invoke is cleared here.
            _prc = null;
            _uie.Call(_id);
        }

        /// <summary>
        /// Continue -> Show message windows with a simplified input
        /// </summary>
        public void InvokeContinue(MessageIconType iconType, string msgHead, string msgBody, 
            int timeout, int repeat, PromptDoneCallback pdc)
        {
            // No label for the left key; the right key shows the Continue text.
            Invoke(iconType, msgHead, msgBody, timeout, repeat, pdc, null, Resources.PID_SK_CONTINUE);
        }

        // workaround to set prompt message alignment
        public void SetTestAlignmentLeft()
        {
            _msgf.SetTextAlignmentLeft();
        }
        public void SetPromptReadyCallback(PromptReadyCallback prc)
        {
            _prc = prc;
        }

        public SoftKey GetLastKey()
        {
            return _lastKey;
        }
    }
}
