/*
 * Edits an integer by typing digits into a text buffer or by stepping with small and large
 * increment buttons that wrap between _min and _max. Once a key or button has been used, the text,
 * not the stored integer, is the working value; before that, buttons start from the value saved at
 * ED_START. When the edit ends with DONE, the text is parsed and range-checked. It is then either
 * written to the server in its original integer type, or returned as LIMITED with the clamped
 * value shown. Between events, leading zeros are stripped from the text.
 */
using System;
using System.Collections.Generic;

using Jalbevio.Development.RAP;
using Jalbevio.Development.UIEngine;

namespace Jalbevio.Development.UIApplication
{
    public class EditDefIntText:EditDefBase
    {
        /// <summary>
        /// Nine digits keep typed text below Int32.MaxValue, 2147483647, so Convert.ToInt32 cannot
        /// overflow on digits alone.
        /// </summary>
        public const int MAX_CHARS = 9;

        private const int DEFAULT_SMALL_INC = 1;
        private const int DEFAULT_LARGE_INC = 5;

        private int _valueSave;
        private int _editValue;
        private EditText _editText;
        /// <summary>
        /// Set once the user types or presses a step button; until then DONE writes nothing and
        /// buttons step from _valueSave.
        /// </summary>
        private bool _keyInput;
        private int _smallInc;
        private int _largeInc;
        public int _min;
        public int _max;

        public EditDefIntText(int min, int max, IObjectServer server):base()
        {
            _editType = EditType.VOLUME;
            _min = min;
            _max = max;
            _smallInc = DEFAULT_SMALL_INC;
            _largeInc = DEFAULT_LARGE_INC;
            Server = server;
        }

        public EditDefIntText(int min, int max) :
            this(min, max, null)
        {
        }

        public override UInt32 GetInputSources()
        {
            return NUMERIC_INPUT;
        }

        public override string EditString()
        {
            return _editText.Text;
        }

        public override string ValueString()
        {
            return Formatter.FormatData(_valueSave, FormatCode.INT32);
        }

        public override EditResult EditData(UIEventCode eventCode)
        {
            EditResult result = EditResult.ACTIVE;

            // The text starts as "0" rather than the current value, so the first typed digit
            // replaces it; ED_COPY loads the current value into the text instead.
            if (eventCode == UIEventCode.ED_START)
            {
                _editValue = GetIntegerObject(Server.DataObjectValue);
                _valueSave = _editValue;
                string eText = "0";
                _editText = new EditText(eText, eText.Length);
                _dispUpdate = true;
                _keyInput = false;
            }
            else if(eventCode == UIEventCode.ED_COPY)
            {
                _editText.Text = Formatter.FormatData(_valueSave, FormatCode.INT32);
                _editText.CursorPos = _editText.Text.Length;
            }
            else if (eventCode == UIEventCode.KB_BACK)
            {
                _editText.CursorPos -= 1;
                if (_editText.CursorPos < 0)
                {
                    _editText.CursorPos = 0;
                }
            }
            else if (eventCode == UIEventCode.KB_FWD)
            {
                _editText.CursorPos += 1;
                if (_editText.CursorPos > _editText.Text.Length)
                {
                    _editText.CursorPos = _editText.Text.Length;
                }
            }
            else if (UIEvent.IsKeyboardChar(eventCode))
            {
                _keyInput = true;
                char keyChar = UIEvent.GetKeyboardChar(eventCode);
                if (keyChar == '\x0008')
                {
                    // Backspace removes the character left of the cursor; at position 0 there is
                    // none, so the key is INVALID.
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
                else if(keyChar == '\x000A')
                {
                    result = EditResult.DONE;
                }
                else if(keyChar == '\x001B')
                {
                    // Escape puts the saved value back in the text but doesn't end the edit.
                    _editText.Text = Formatter.FormatData(_valueSave, FormatCode.INT32);
                    _editText.CursorPos = _editText.Text.Length;
                }
                else if (keyChar == '.')
                {
                    result = EditResult.INVALID;
                }
                else if(_editText.Text.Length >= MAX_CHARS)
                {
                    result = EditResult.INVALID;
                }
                else
                {
                    string stringChar = keyChar.ToString();
                    // A lone "0" is replaced instead of prefixed, so typing 7 shows 7, not 07.
                    if (_editText.Text.Equals("0"))
                    {
                        _editText.Text = stringChar;
                        _editText.CursorPos = 1;
                    }
                    else
                    {
                        _editText.Text = _editText.Text.Insert(_editText.CursorPos, stringChar);
                        _editText.CursorPos += 1;
                    }
                }
            }
            else if (eventCode == UIEventCode.BT_SDEC || 
                    eventCode == UIEventCode.BT_BDEC ||
                    eventCode == UIEventCode.BT_SINC ||
                    eventCode == UIEventCode.BT_BINC)
            {
                // The first step starts from the saved value; later ones start from the text, with
                // an empty text counting as 0.
                bool fromText = _keyInput;
                _keyInput = true;
                int tempValue = fromText ? 0 : _valueSave;
                if (fromText && !_editText.Text.Equals(""))
                {
                    tempValue = Convert.ToInt32(_editText.Text);
                }
                if (eventCode == UIEventCode.BT_SDEC)
                {
                    // Small steps wrap at the ends: at or below _min a decrement jumps to _max,
                    // while only exactly _max makes an increment wrap to _min.
                    if (tempValue <=  _min)
                    {
                        tempValue = _max;
                    }
                    else
                    {
                        tempValue -= _smallInc;
                    }
                }
                else if (eventCode == UIEventCode.BT_BDEC)
                {
                    // Large decrements snap to multiples of _largeInc. With _min 0, _max 100 and
                    // _largeInc 5: 23 goes to 20, 20 goes to 15, 3 stops at 0, and 0 wraps to 100.
                    if (tempValue - _largeInc <= _min)
                    {
                        if (tempValue != _min)
                        {
                            tempValue = _min;
                        }
                        else
                        {
                            tempValue = _max;
                        }
                    }
                    else
                    {
                        int remainder = tempValue % _largeInc;
                        if (remainder == 0)
                        {
                            tempValue -= _largeInc;
                        }
                        else
                        {
                            tempValue -= remainder;
                        }
                    }
                }
                else if (eventCode == UIEventCode.BT_SINC)
                {
                    if (tempValue == _max)
                    {
                        tempValue = _min;
                    }
                    else
                    {
                        tempValue += _smallInc;
                    }
                }
                else if (eventCode == UIEventCode.BT_BINC)
                {
                    // Large increments mirror this: 23 goes to 25, 97 stops at 100, and 100 wraps
                    // to 0.
                    if (tempValue + _largeInc >= _max)
                    {
                        if (tempValue == _max)
                        {
                            tempValue = _min;
                        }
                        else
                        {
                            tempValue = _max;
                        }
                    }
                    else
                    {
                        int remainder = tempValue % _largeInc;
                        if (remainder != 0)
                        {
                            tempValue -= remainder;
                        }
                        tempValue += _largeInc;
                    }
                }
                _editText.Text = Formatter.FormatData(tempValue, FormatCode.INT32);
                _editText.CursorPos = _editText.Text.Length;
            }
            else if (eventCode == UIEventCode.ED_VALID)
            {
                // Truncates to MAX_CHARS, keeping only the leading digits.
                if (_editText.Text.Length > MAX_CHARS)
                {
                    _editText.Text = _editText.Text.Substring(0, MAX_CHARS);
                }
            }
            else if (eventCode == UIEventCode.ED_RANGE_CHK)
            {
                // Clamps the text into the range _min to _max and reformats it; an empty text
                // becomes _min.
                int tempValue = _min;
                if (!_editText.Text.Equals(""))
                {
                    tempValue = Convert.ToInt32(_editText.Text);
                    if (tempValue < _min)
                    {
                        tempValue = _min;
                    }
                    else if (tempValue > _max)
                    {
                        tempValue = _max;
                    }
                }
                _editText.Text = Formatter.FormatData(tempValue, FormatCode.INT32);
                _editText.CursorPos = _editText.Text.Length;
            }
            else if (eventCode == UIEventCode.ED_CANCEL)
            {
                // Cancel ends the edit; the check below excludes ED_CANCEL, so nothing is written
                // to the server.
                Formatter.FormatData(_valueSave, FormatCode.INT32);
                result = EditResult.DONE;
            }

            if (eventCode == UIEventCode.ED_DONE)
            {
                result = EditResult.DONE;
            }

            // Only edits that used a key or a step button are committed; a DONE straight after
            // ED_START leaves the server value alone.
            if (result == EditResult.DONE && eventCode != UIEventCode.ED_CANCEL)
            {
                if (_keyInput)
                {
                    int finalValue = 0;
                    if (!_editText.Text.Equals(""))
                    {
                        finalValue = Convert.ToInt32(_editText.Text);
                    }
                    // An out-of-range value is not written. It is clamped into the text and the
                    // result becomes LIMITED; for example 250 with _max 100 shows 100.
                    if (finalValue < _min)
                    {
                        finalValue = _min;
                        result = EditResult.LIMITED;
                    }
                    else if (finalValue > _max)
                    {
                        finalValue = _max;
                        result = EditResult.LIMITED;
                    }

                    if (result != EditResult.LIMITED)
                    {
                        // SetIntegerObject keeps the server's integer type, and SetEditMade raises
                        // both static edit flags.
                        Server.DataObjectValue = SetIntegerObject(Server.DataObjectValue, finalValue);
                        SetEditMade();
                    }
                    else
                    {
                        _editText.Text = Formatter.FormatData(finalValue, FormatCode.INT32);
                        _editText.CursorPos = _editText.Text.Length;
                    }
                }
            }
            else
            {
                // Strip leading zeroes
                while (_editText.Text.Equals(""))
                {
                    _editText.Text = "0";
                    _editText.CursorPos = 0;
                }
                while (_editText.Text.Length > 1 && _editText.Text[0] == '0')
                {
                    _editText.Text = _editText.Text.Remove(0, 1);
                }
            }
            return result;
        }

        /// <summary>
        /// Parses the working text, with empty counting as 0; it reflects typed digits before they
        /// are range-checked.
        /// </summary>
        public override object GetTempValue()
        {
            int result = 0;
            if (!_editText.Text.Equals(""))
            {
                result = Convert.ToInt32(_editText.Text);
            }
            return result;
        }

    }
}
