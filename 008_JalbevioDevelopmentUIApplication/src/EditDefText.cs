/*
 * Edits a free text value of up to _maxSize characters, inserting typed characters at the cursor.
 * The EditText loaded from the server at ED_START is written back after every event, and ED_VALID
 * upper-cases and truncates it. Escape and ED_CANCEL restore the text saved at entry and end the
 * edit.
 */
using System;
using System.Collections.Generic;

using Jalbevio.Development.UIEngine;

namespace Jalbevio.Development.UIApplication
{
    public class EditDefText : EditDefBase
    {
        private string _saveValue;
        private EditText _editText;
        private Int32 _maxSize;

        public EditDefText(RAP.IObjectServer server, Int32 maxSize, Int32 cursorPos):base()
        {
            _editType = EditType.TEXT;
            Server = server;
            _maxSize = maxSize;
        }

        public override UInt32 GetInputSources()
        {
            return ALPHANUMERIC_INPUT;
        }

        public override string EditString()
        {
            return _editText.Text;
        }

        public override string ValueString()
        {
            return _saveValue;
        }

        public override EditResult EditData(UIEventCode eventCode)
        {
            EditResult result = EditResult.ACTIVE;
            // Starts true, so every event, rejected keys included, writes _editText back to the
            // server.
            bool passOn = true;

            if (eventCode == UIEventCode.ED_START)
            {
                _editText = (EditText)Server.DataObjectValue;
                _saveValue = _editText.Text.ToString();
            }
            else if (eventCode == UIEventCode.KB_BACK)
            {
                // Cursor moves clamp to 0 and to the text length, and report INVALID when they hit
                // an end.
                _editText.CursorPos -= 1;
                if (_editText.CursorPos < 0)
                {
                    _editText.CursorPos = 0;
                    result = EditResult.INVALID;
                }
            }
            else if (eventCode == UIEventCode.KB_FWD)
            {
                _editText.CursorPos += 1;
                if (_editText.CursorPos > _editText.Text.Length)
                {
                    _editText.CursorPos = _editText.Text.Length;
                    result = EditResult.INVALID;
                }
            }
            else if (UIEvent.IsKeyboardChar(eventCode))
            {
                char keyChar = UIEvent.GetKeyboardChar(eventCode);
                if (keyChar == '\x0008')
                {
                    // Backspace deletes the character left of the cursor, or is INVALID at
                    // position 0.
                    if (_editText.CursorPos > 0)
                    {
                        _editText.CursorPos -= 1;
                        _editText.Text = _editText.Text.Remove(_editText.CursorPos, 1);
                    }
                    else
                    {
                        result = EditResult.INVALID;
                    }
                }
                else if (keyChar == '\x000A')
                {
                    result = EditResult.DONE;
                }
                else if (keyChar == '\x001B')
                {
                    _editText.Text = _saveValue;
                    passOn = true;
                    result = EditResult.DONE;
                }
                else if (_editText.Text.Length < _maxSize)
                {
                    string stringChar = keyChar.ToString();
                    _editText.Text = _editText.Text.Insert(_editText.CursorPos, stringChar);
                    _editText.CursorPos += 1;
                }
                else
                {
                    result = EditResult.INVALID;
                }
            }
            else if (eventCode == UIEventCode.ED_VALID)
            {
                // Upper-cases the whole text, so lower-case typing is stored in capitals once
                // validated; truncation covers a text already longer than _maxSize when loaded.
                _editText.Text = _editText.Text.ToUpper();
                if (_editText.Text.Length > _maxSize)
                {
                    _editText.Text = _editText.Text.Substring(0, _maxSize);
                }
                passOn = true;
            }
            else if (eventCode == UIEventCode.ED_CANCEL)
            {
                _editText.Text = _saveValue;
                passOn = true;
                result = EditResult.DONE;
            }

            // Kept apart from the chain above, so ED_DONE ends the edit after the text has been
            // written.
            if (eventCode == UIEventCode.ED_DONE)
            {
                result = EditResult.DONE;
            }

            if (passOn)
            {
                Server.DataObjectValue = _editText;
            }

            return result;
        }

        /// <summary>
        /// Returns the working text, which may still be lower-case before ED_VALID.
        /// </summary>
        public override object GetTempValue()
        {
            return _editText.Text;
        }
    }
}
