/*
 * Reusable yes/no popup: a caller passes title, message, key labels, a warning flag and an
 * optional handler to Invoke. Invoke stores them and then starts the component. The left key
 * records true and the right key false, then the handler runs before the component exits.
 * GetResult exposes the same value afterwards.
 */
namespace Jalbevio.Development.UIApplication
{
    using Jalbevio.Development.UIEngine;

    public class UicConfirm : UIComponent
    {
        public const string ModuleID = "Confirm";

        MainFrame _mf;
        MessageFrame _msgf;
        string _title;      // Frame title
        string _msg;        // Body text to prompt user to select yes or no
        string _yesKey;     // Yes or continue key
        string _noKey;      // No or cancel key
        bool _isWarning;
        bool _result;       // The return value: true - Yes/Continue; false - No/Cancel
        ConfirmHandler _handler;    // Optional callback invoked with the result on exit

        public UicConfirm() : base(ModuleID)
        {
            _mf = MainFrame.Instance;
            _msgf = MessageFrame.Instance;
        }

        /// <summary>
        /// The handler is called before _uie.Exit, and only through the soft keys; other exits
        /// leave it uncalled.
        /// </summary>
        private void Exit()
        {
            if (_handler != null)
            {
                _handler(_result);
            }
            _uie.Exit();
        }

        private void SKYes()
        {
            _result = (true);
            Exit();
        }

        private void SKNo()
        {
            _result = (false);
            Exit();
        }


        /// <summary>
        /// A warning uses ACTION popup mode, anything else NORMAL; the left key is Yes and the
        /// right is No.
        /// </summary>
        protected override void Setup()
        {
            base.Setup();
            if (_isWarning)
            {
                _mf.SetPopupMode(PopupMode.ACTION);
            }
            else
            {
                _mf.SetPopupMode(PopupMode.NORMAL);
            }
            _msgf.Reset();
            _msgf.SetHead(_title);
            _msgf.CloseOn = (false);
            _msgf.SetTextAlignmentCenter();

            _msgf.SetBody(_msg, 1);

            // Configure soft key event handlers
            _mf.SetSoftKey(SoftKey.LEFT, _yesKey, SKYes, true);
            _mf.SetSoftKey(SoftKey.RIGHT, _noKey, SKNo, true);
        }

        /// <summary>
        /// Defaults the result to true before any key press.
        /// </summary>
        private void Entry()
        {
            _result = (true);    // Default setting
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
            bool handledEvent = false;

            switch (uiEvent.EventCode)
            {
                case UIEventCode.COMP_ENTER:
                    Entry();
                    break;

                case UIEventCode.COMP_REENTER:
                    Reentry();
                    break;

                case UIEventCode.COMP_EXIT:
                    _mf.ExitPopupWindow();
                    break;

                default:
                    handledEvent = _mf.EventHandler(uiEvent);
                    break;
            }

            return (handledEvent);
        }

        /// <summary>
        /// All fields are set before base.Invoke, since Entry and Setup read them.
        /// </summary>
        public void Invoke(string title, string msg, string yesKey, string noKey, bool isWarning, ConfirmHandler handler)
        {
            _title = title;
            _msg = msg;
            _yesKey = yesKey;
            _noKey = noKey;
            _isWarning = isWarning;
            _handler = handler;
            base.Invoke();
        }

        // Extra command for retrieving selected result
        public bool GetResult()
        {
            return _result;
        }
    }
}
