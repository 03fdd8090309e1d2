/*
 * Edits an integer with step buttons, working in int while remembering the boxed type the server
 * supplied. Steps may leave the range; after the event is handled the value is then wrapped, or
 * held at the limit it crossed. Line feed and ED_DONE clamp instead. Depending on _notifyServer,
 * each change is either written to the server at once or only flagged for a display update. The
 * final value is written whenever the edit ends with DONE.
 */
using System;

using Jalbevio.Development.UIEngine;

namespace Jalbevio.Development.UIApplication
{
    public class EditDefInteger:EditDefBase
    {
        private int _editValue;
        private int _saveValue;
        public int _increment;
        public int _min;
        public int _max;
        public int _largeInc;
        /// <summary>
        /// Runtime type of the server value, recorded at ED_START so GetTempValue can box the same
        /// type.
        /// </summary>
        private Type _objType;

        public EditDefInteger(int increment, int min, int max, int largeInc, RAP.IObjectServer server)
        {
            _editType = EditType.INT16;
            _increment = increment;
            _min = min;
            _max = max;
            _largeInc = largeInc;
            Server = server;
        }

        public EditDefInteger(int increment, int min, int max, int largeInc)
            : this(increment, min, max, largeInc, null)
        {
        }

        public override string EditString()
        {
            return _editValue.ToString();
        }

        public override string ValueString()
        {
            return _saveValue.ToString();
        }

        public override UInt32 GetInputSources()
        {
            return JOYSTICK_INPUT | NUMERIC_INPUT;
        }

        public override EditResult EditData(UIEventCode eventCode)
        {
            EditResult result = EditResult.ACTIVE;
            bool setLimit = false;
            bool handled = true;
            // Value before this event; comparing against it decides whether the server or display
            // needs updating.
            int _oldValue = _editValue;

            if (eventCode == UIEventCode.ED_START)
            {
                object attrValue = Server.DataObjectValue;
                _objType = attrValue.GetType();
                _editValue = GetIntegerObject(attrValue);
                _oldValue = _editValue;
                _saveValue = _editValue;
            }
            else if (eventCode == UIEventCode.BT_SDEC)  // Down arrow
            {
                _editValue -= _increment;
            }
            else if (eventCode == UIEventCode.BT_BDEC)    // Down arrow hold
            {
                // Large steps snap to multiples of _largeInc unless the next step would reach
                // _min. With _min 0 and _largeInc 10, 37 goes to 30 and 5 goes to 0; at exactly 0
                // it subtracts 10, and the range check below wraps the value or holds it at _min.
                if (_editValue != _min && _editValue - _largeInc <= _min)
                {
                    _editValue = _min;
                }
                else
                {
                    int remainder = _editValue % _largeInc;
                    if (remainder == 0)
                    {
                        _editValue -= _largeInc;
                    }
                    else
                    {
                        _editValue -= remainder;
                    }
                }
            }
            else if (eventCode == UIEventCode.BT_SINC)  // Up arrow
            {
                _editValue += _increment;
            }
            else if (eventCode == UIEventCode.BT_BINC) // Up arrow hold
            {
                // The increment mirrors this; for example 37 goes to 40 and, with _max 50, 45 goes
                // to 50.
                if (_editValue != _max && _editValue + _largeInc >= _max)
                {
                    _editValue = _max;
                }
                else
                {
                    int remainder = _editValue % _largeInc;
                    if (remainder != 0)
                    {
                        _editValue -= remainder;
                    }
                    _editValue += _largeInc;
                }
            }
            else if (UIEvent.IsKeyboardChar(eventCode))
            {
                char keyChar = UIEvent.GetKeyboardChar(eventCode);
                // Line feed clamps rather than wraps, since the range check below is skipped for
                // DONE.
                if (keyChar == '\x000A')
                {
                    if (_editValue > _max)
                    {
                        _editValue = _max;
                    }
                    else if (_editValue < _min)
                    {
                        _editValue = _min;
                    }
                    result = EditResult.DONE;
                }
                else if (keyChar == '\x001B')
                {
                    _editValue = _saveValue;
                    result = EditResult.DONE;
                }
            }
            else if (eventCode == UIEventCode.ED_DONE)
            {
                if (_editValue > _max)
                {
                    _editValue = _max;
                }
                else if (_editValue < _min)
                {
                    _editValue = _min;
                }
                result = EditResult.DONE;
            }
            else if (eventCode == UIEventCode.ED_CLEAR)
            {
                // Clear sets the minimum, which then goes to the server or display like any other
                // change.
                _editValue = _min;
            }
            else if (eventCode == UIEventCode.ED_CANCEL)
            {
                // Cancel restores the entry value; because the result is DONE, that value is
                // written back, and the edit flags rise if it differed.
                _editValue = _saveValue;
                result = EditResult.DONE;
            }
            else
            {
                // Events not recognized change nothing and skip the update below; NULL is the
                // exception and still runs it.
                handled = false;
            }

            if (handled || eventCode == UIEventCode.NULL)
            {
                // An out-of-range value during editing wraps to the other end unless WrapHold
                // reports a held repeat, in which case it stays at the limit it crossed.
                if (_editValue < _min && result != EditResult.DONE && !setLimit)
                {
                    if (this.WrapHold())
                    {
                        _editValue = _min;
                    }
                    else
                    {
                        _editValue = _max;
                    }
                }
                else if (_editValue > _max && result != EditResult.DONE && !setLimit)
                {
                    if (this.WrapHold())
                    {
                        _editValue = _max;
                    }
                    else
                    {
                        _editValue = _min;
                    }
                }

                // Do not yet update the pipette data if
                // either it is faster not to due to communications overhead
                // or if is not at a valid end limit or
                // if the value did not change
                // unless we are entering the editor.
                if (result == EditResult.DONE ||
                    _editValue != _oldValue ||
                    eventCode == UIEventCode.ED_START ||
                    eventCode == UIEventCode.NULL)
                {
                    // Update the server with edited value if the editor expects us to do so,
                    // or if we done with our editing
                    if (_notifyServer || result == EditResult.DONE)
                    {
                        // Writes in the server's original integer type via SetIntegerObject; an
                        // ED_START with _notifyServer set writes back the value just read.
                        Server.DataObjectValue = SetIntegerObject(Server.DataObjectValue, _editValue);
                    }
                    else
                    {
                        // The editor expects us to tell it when the value changes
                        // so that it can update the display
                        _dispUpdate = true;
                    }
                }

                // _oldValue is the value before this event, so the flags rise when the finishing
                // event itself changed the value, such as line feed clamping or escape restoring.
                if (result == EditResult.DONE && _editValue != _oldValue)
                {
                    SetEditMade();
                }
            }
            return result;
        }

        public override object GetTempValue()
        {
            // Return the value as the type it was read with, so that a caller
            // fetching it gets the integer type it expects.
            if (_objType == typeof(Int16))
            {
                return (Int16)_editValue;
            }
            else if (_objType == typeof(sbyte))
            {
                return (byte)_editValue;
            }
            else if (_objType == typeof(byte))
            {
                return (byte)_editValue;
            }
            else if (_objType == typeof(UInt16))
            {
                return (UInt16)_editValue;
            }
            else if (_objType == typeof(UInt32))
            {
                return (UInt32)_editValue;
            }
            // Int32, and any type not listed, falls through to a plain boxed int.
            return _editValue;
        }
    }
}
