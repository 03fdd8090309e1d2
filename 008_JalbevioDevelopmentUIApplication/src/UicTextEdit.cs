/*
 * A reusable single-line text editor. Callers start it with Invoke, or with InvokePopup to open it
 * inside a popup window with a title. Once it exits, they read GetResult and EditCanceled. It acts
 * as the data server for an EditDefText, so the child EditComp reads and writes the text through
 * DataObjectValue while this class mirrors it onto TextEditFrame. When input is hidden, the frame
 * shows one asterisk per character while the real text stays in _editValue.
 */
using Jalbevio.Development.RAP;
using Jalbevio.Development.UIEngine;
using Jalbevio.Development.UIApplication.Properties;

namespace Jalbevio.Development.UIApplication {

    internal class UicTextEdit : UIComponent, IObjectServer {

        public const string ModuleID = "TextEdit";

        #region Private_Members
        private MainFrame       _mf;
        private TextEditFrame   _tef;
        private EditComp        _editComp;
        private EditText        _editValue;
        private EditDefBase     edt;
        private string          _label;
        private int             _maxLength;
        /// <summary>
        /// Set by InvokePopup and cleared by Invoke. It decides whether COMP_ENTER enters, and
        /// COMP_EXIT leaves, a popup window.
        /// </summary>
        private bool			_usePopup;
		private bool			_editCanceled;
		private string	_popupTitle;
        private bool _hideInput;
        #endregion Private_Members

        #region Constructors and Destructors

        public UicTextEdit() : base(ModuleID) {
            _mf     = MainFrame.Instance;
            _tef  = TextEditFrame.Instance;
        }
        #endregion Constructors and Destructors

        #region DataObjectValue
        /// <summary>
        /// Name:           DataObjectValue
        /// 
        /// Description:    Data object definition.
        /// Used with EditText class to display the value string to the operator.
        ///
        /// </summary>
        public object DataObjectValue {
            // The getter copies the frame's current text (unless input is masked) and cursor position
            // into the shared EditText before returning it, so the editor always works on what is on screen.
            get {
                // With hidden input the frame holds asterisks, so its text is not copied back, and
                // _editValue keeps the real characters. Only the cursor position is taken from the
                // frame.
                if (!_hideInput)
                    _editValue.Text  = this._tef.EditText;
                _editValue.CursorPos = this._tef.CursorPos;
                return _editValue;
            }
            set {
                _editValue = (EditText) value;
                UpdateTextDisp(_editValue.Text, _editValue.CursorPos);
            }

        }

        public void UpdateTextDisp(string text, int cursPos)
        {
            if (_hideInput)
            {
                string editText = "";
                // Masks the text with one asterisk per character. For example, "abc" shows as
                // "***" and the cursor position is kept.
                for (int i = 0; i < text.Length; i++)
                {
                    editText += "*";
                }
                this._tef.EditText = editText;
            }
            else
            {
                this._tef.EditText = text;
            }
            this._tef.CursorPos = cursPos;
        }

        #endregion DataObjectValue

        #region EventHandler

        public void Entry() {
            // Cleared on every entry, so a result reported after a return from EditComp never
            // carries an old cancel.
            this._editCanceled = false;
            this._editComp  = (EditComp) this._uie.GetComponentById ("EditComp");
            this._tef.ShowFrame();
            this._tef.Label     = this._label;
            this.UpdateTextDisp(this._editValue.Text, this._editValue.CursorPos);
            this._tef.CursorPos = this._editValue.CursorPos;
            // EditComp does the actual editing through edt, whose data server is this object.
            this._editComp.Invoke (this.edt, 0);
        }

        public override bool EventHandler(UIEvent uiEvent) {
            // Defaults to true, so events handled here count as consumed. Only the default branch
            // reports the main frame's answer.
            bool ret = true;
			
            switch (uiEvent.EventCode) {
			    case UIEventCode.COMP_ENTER:
                    if (this._usePopup)
                    {
						this._mf.EnterPopupWindow();
						this._mf.Title = this._popupTitle;
						// if the msgFrame had been used, it needs this to allow the user to exit.
						MessageFrame.Instance.CloseOn = false;
                    }
                    this.Entry();
                    break;
                case UIEventCode.COMP_REENTER:
                    // When EditComp returns, its cancel state is saved and this component exits,
                    // so the caller's Reentry can read GetResult and EditCanceled. A return from
                    // any other component restarts the edit.
                    if (uiEvent.EventReference == this._editComp){
                        this._editCanceled = this._editComp.EditCanceled();
                        this._uie.Exit();
                    }else {
                        this.Entry();
                    }
                    break;
			    case UIEventCode.COMP_EXIT:
                    if (this._usePopup)
                    {
                        this._mf.ExitPopupWindow();
                    }
                    break;
			    default:
				    ret = this._mf.EventHandler(uiEvent);
				    break;
            }
            return ret;
        }
        #endregion EventHandler

        #region Public Methods
        
        public void Invoke(string label, string textValue, int maxLength, bool hideInput) {
            this._usePopup = false;
            // The cursor starts after the last character. For example, "abc" gives cursor position
            // 3.
            this._editValue = new EditText(textValue, textValue.Length);
            this._label     = label;
            this._maxLength = maxLength;
            this._hideInput = hideInput;
			this.edt = new EditDefText(this, maxLength, this._editValue.Text.Length); 

            // Must come last: the call enters this component, and Entry uses the label, the value
            // and edt set above.
            this._uie.Call(_id);
        }

        public void InvokePopup(string title, string label, string textValue, int maxLength, bool hideInput)
        {
			_popupTitle					= title;
            this._usePopup              = true;
            this._editValue             = new EditText(textValue, textValue.Length);
            this._label                 = label;
            this._maxLength             = maxLength;
            this._hideInput             = hideInput;
			this.edt = new EditDefText(this, maxLength, this._editValue.Text.Length); 

            this._uie.Call(_id);
        }

		public string GetResult(){
            // Returns the real text even when input was hidden, because the DataObjectValue getter
            // never copies the masked frame text back.
            return this._editValue.Text;
        }
		
		public bool EditCanceled(){
			return this._editCanceled;
		}

		#endregion Public Methods
	}
}
