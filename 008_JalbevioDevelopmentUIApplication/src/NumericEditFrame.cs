/*
 * Thread-safe singleton that puts a shared text-edit view model on screen as the main frame's
 * content and forwards label, text and cursor access to it. SetViewModel must be called before
 * ShowFrame or any property. Each of those dereferences the view model and throws
 * NullReferenceException while it is unset.
 */
namespace Jalbevio.Development.UIApplication
{
    public class NumericEditFrame
    {
        /// <summary>
        /// Volatile so the double-checked lock in Instance never hands another thread a partly
        /// built object.
        /// </summary>
        private static volatile NumericEditFrame _instance;
        private static object _syncRoot = new object();
        private MainFrame _mf;
        private ITextEditViewModel _nevm;

        public static NumericEditFrame Instance
        {
            get
            {
                if (_instance == null)
                {
                    lock (_syncRoot)
                    {
                        if (_instance == null)
                        {
                            _instance = new NumericEditFrame();
                        }
                    }
                }

                return (_instance);
            }
        }
        /// <summary>
        /// Private, so the only instance comes from Instance; it captures MainFrame.Instance once.
        /// </summary>
        private NumericEditFrame()
        {
            _mf = MainFrame.Instance;
        }

        public void SetViewModel(ITextEditViewModel nevm)
        {
            _nevm = nevm;
        }

        /// <summary>
        /// Sets the keypad labels first, then makes the view model the main frame's content.
        /// </summary>
        public void ShowFrame()
        {
            _nevm.UpdateKeypad(Properties.Resources.PID_KY_ENTER, Properties.Resources.PID_KY_DEL, Properties.Resources.PID_KY_COPY);
            _mf.SetContentViewModel(_nevm);
        }

        /// <summary>
        /// Write-only; the value goes straight to the view model.
        /// </summary>
        public string Label
        {
            set { _nevm.Label = value; }
        }

        public string EditText
        {
            get { return (_nevm.EditText); }
            set { _nevm.EditText = value; }
        }

        public int CursorPos
        {
            get { return (_nevm.CursorPos); }
            set { _nevm.CursorPos = value; }
        }
    }
}
