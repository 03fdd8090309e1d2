/*
 * Wraps a text-edit view model in a single shared frame that MainFrame can show. SetViewModel must
 * be called before ShowFrame or any property, since each of them dereferences _tevm. ShowFrame
 * first sets the keypad's three key labels from resources, then makes the view model MainFrame's
 * content. Label, EditText and CursorPos hold no state of their own and read or write the view
 * model directly. Label can only be set. The instance is created lazily behind a double-checked
 * lock. Its constructor only captures MainFrame, so the view model stays null until it is
 * supplied.
 */
using Jalbevio.Development.UIApplication;
using System;
using Jalbevio.Development.RAP;

namespace Jalbevio.Development.UIApplication
{
    class TextEditFrame
    {
        private static volatile TextEditFrame _instance;
        private static object _syncRoot = new Object();
        private MainFrame _mf;
        private ITextEditViewModel _tevm;

        //------------------------------------------------------------------------
        // Instance - Singleton Reference
        //------------------------------------------------------------------------
        public static TextEditFrame Instance
        {
            get
            {
                // The second null check inside the lock makes sure concurrent first callers share
                // one frame; volatile makes the stored reference visible to every thread.
                if (_instance == null)
                {
                    lock (_syncRoot)
                    {
                        if (_instance == null)
                        {
                            _instance = new TextEditFrame();
                        }
                    }
                }
                return _instance;
            }
        }

        //------------------------------------------------------------------------
        // Private Constructor
        //------------------------------------------------------------------------
        private TextEditFrame()
        {
            // No view model is assigned here; _tevm remains null until SetViewModel.
            _mf = MainFrame.Instance;
        }

        //------------------------------------------------------------------------
        // SetViewModel
        //------------------------------------------------------------------------
        public void SetViewModel(ITextEditViewModel tevm)
        {
            // Replaces any earlier view model; later calls to ShowFrame and the accessors act on
            // this one.
            _tevm = tevm;
        }

        //------------------------------------------------------------------------
        // ShowFrame
        //------------------------------------------------------------------------
        public void ShowFrame()
        {
            // The keypad labels are set before the view model becomes the content, so it is shown
            // with enter, delete and copy keys.
            _tevm.UpdateKeypad(Properties.Resources.PID_KY_ENTER, Properties.Resources.PID_KY_DEL, Properties.Resources.PID_KY_COPY);
            _mf.SetContentViewModel(_tevm);
        }

        //------------------------------------------------------------------------
        // Label - Accessors:
        //------------------------------------------------------------------------
        public String Label
        {
            set
            {
                // Write-only: the label is pushed to the view model and not kept here.
                _tevm.Label = value;
            }
        }

        //------------------------------------------------------------------------
        // EditText - Accessors:
        //------------------------------------------------------------------------
        public String EditText
        {
            get
            {
                // The text is read from the view model each time, so it reflects any edits made on
                // screen.
                return _tevm.EditText;
            }

            set
            {
                _tevm.EditText = value;
            }
        }

        //------------------------------------------------------------------------
        // CursorPos - Accessors:
        //------------------------------------------------------------------------
        public int CursorPos
        {
            get
            {
                // The cursor position passes straight through, with no range check here.
                return _tevm.CursorPos;
            }

            set
            {
                _tevm.CursorPos = value;
            }
        }
    }
}
