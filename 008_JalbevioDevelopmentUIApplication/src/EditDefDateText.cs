/*
 * Edits a date held as fixed-width text in one of three layouts: MM/DD/YYYY, DD/MM/YYYY or
 * YYYY/MM/DD. Digits overwrite the character at the cursor, and the cursor steps over the '/'
 * separators in both directions. After each accepted change the text is decoded, clamped to a real
 * date between 2010 and 2065, reformatted by Validate and written back to the server, so the
 * stored text always holds a possible date. Cancel restores the text captured at ED_START.
 */
using System;
using System.Collections.Generic;

using Jalbevio.Development.UIEngine;

namespace Jalbevio.Development.UIApplication
{
    public class EditDefDateText:EditDefBase
    {
        /// <summary>
        /// Format codes; any other value makes FormatDate return an empty string and DecodeDateStr
        /// return false.
        /// </summary>
        public const int FORMAT_MDY = 0;
        public const int FORMAT_DMY = 1;
        public const int FORMAT_YMD = 2;

        public const int MAX_MONTH = 12;
        public const int MIN_MONTH = 1;
        public const int MIN_DAY = 1;
        public const int MAX_DAY = 31;
        /// <summary>
        /// DecodeDateStr clamps years typed outside this range to it.
        /// </summary>
        public const int MIN_INSTRUMENT_YEAR = 2010;
        public const int MAX_INSTRUMENT_YEAR = 2065;

        private string _saveValue;
        private EditText _editValue;
        private int _formatCode;

        public EditDefDateText(RAP.IObjectServer server, Int32 cursorPos, int formatCode):base()
        {
            _editType = EditType.TEXT;
            Server = server;
            _formatCode = formatCode;
        }

        public override UInt32 GetInputSources()
        {
            return NUMERIC_INPUT;
        }

        /// <summary>
        /// Zero-pads each field; for example year 2015, month 3, day 7 with FORMAT_DMY gives
        /// 07/03/2015.
        /// </summary>
        public static string FormatDate(int year, int month, int day, int formatCode)
        {
            string dateStr = "";
            if (formatCode == FORMAT_MDY)
            {
                dateStr = string.Format("{0:00}/{1:00}/{2:0000}",month, day, year);
            }
            else if (formatCode == FORMAT_DMY)
            {
                dateStr = string.Format("{0:00}/{1:00}/{2:0000}",day, month, year);
            }
            else if (formatCode == FORMAT_YMD)
            {
                dateStr = string.Format("{0:0000}/{1:00}/{2:00}", year, month, day);
            }
            return dateStr;
        }

        /// <summary>
        /// Reads the fields at fixed offsets for the layout and clamps year, then month, then day
        /// against DaysInMonth of the clamped year and month; for example MDY 02/30/2019 gives
        /// 2019, 2, 28. A string that is too short or not numeric makes Substring or Convert throw,
        /// and the catch returns false with any fields read before the failure and zeros for the
        /// rest.
        /// </summary>
        public static Boolean DecodeDateStr(string dateStr, ref int year, ref int month, ref int day, int formatCode)
        {
            Boolean success = false;
            year = 0;
            month = 0;
            day = 0;
            try
            {
                // Validate the date
                if (formatCode == FORMAT_MDY)
                {
                    year = Convert.ToInt32(dateStr.Substring(6, 4));
                    if (year < MIN_INSTRUMENT_YEAR)
                    {
                        year = MIN_INSTRUMENT_YEAR;
                    }
                    if (year > MAX_INSTRUMENT_YEAR)
                    {
                        year = MAX_INSTRUMENT_YEAR;
                    }
                    month = Convert.ToInt32(dateStr.Substring(0, 2));
                    if (month < 1)
                    {
                        month = 1;
                    }
                    if (month > MAX_MONTH)
                    {
                        month = MAX_MONTH;
                    }
                    day = Convert.ToInt32(dateStr.Substring(3, 2));
                    // Day is checked after the month is clamped, so February in a leap year such
                    // as 2016 allows 29.
                    int days = DateTime.DaysInMonth(year, month);
                    if (day > days)
                    {
                        day = days;
                    }
                    if (day < 1)
                    {
                        day = 1;
                    }
                    success = true;
                }
                else if (formatCode == FORMAT_DMY)
                {
                    year = Convert.ToInt32(dateStr.Substring(6, 4));
                    if (year < MIN_INSTRUMENT_YEAR)
                    {
                        year = MIN_INSTRUMENT_YEAR;
                    }
                    if (year > MAX_INSTRUMENT_YEAR)
                    {
                        year = MAX_INSTRUMENT_YEAR;
                    }
                    month = Convert.ToInt32(dateStr.Substring(3, 2));
                    if (month < 1)
                    {
                        month = 1;
                    }
                    if (month > MAX_MONTH)
                    {
                        month = MAX_MONTH;
                    }
                    day = Convert.ToInt32(dateStr.Substring(0, 2));
                    int days = DateTime.DaysInMonth(year, month);
                    if (day < 1)
                    {
                        day = 1;
                    }
                    if (day > days)
                    {
                        day = days;
                    }
                    success = true;
                }
                else if (formatCode == FORMAT_YMD)
                {
                    year = Convert.ToInt32(dateStr.Substring(0, 4));
                    if (year < MIN_INSTRUMENT_YEAR)
                    {
                        year = MIN_INSTRUMENT_YEAR;
                    }
                    if (year > MAX_INSTRUMENT_YEAR)
                    {
                        year = MAX_INSTRUMENT_YEAR;
                    }
                    month = Convert.ToInt32(dateStr.Substring(5, 2));
                    if (month > MAX_MONTH)
                    {
                        month = MAX_MONTH;
                    }
                    if (month < 1)
                    {
                        month = 1;
                    }
                    day = Convert.ToInt32(dateStr.Substring(8, 2));
                    int days = DateTime.DaysInMonth(year, month);
                    if (day < 1)
                    {
                        day = 1;
                    }
                    if (day > days)
                    {
                        day = days;
                    }
                    success = true;
                }
            }
            catch (Exception)
            {
            }
            return success;
        }

        /// <summary>
        /// Normalizes text into a valid date in the same layout. The success flag is not checked,
        /// so the result formats whatever values DecodeDateStr left, which are zero where nothing
        /// was read.
        /// </summary>
        public static string Validate(string input, int formatCode)
        {
            int year = 0;
            int month = 0;
            int day = 0;
            DecodeDateStr(input, ref year, ref month, ref day, formatCode);
            return FormatDate(year, month, day, formatCode);
        }

        public override EditResult EditData(UIEventCode eventCode)
        {
            EditResult result = EditResult.ACTIVE;
            bool passOn = false;

            // Keyboard/Alpha-numeric keypad clear is the same as a left arrow key
            if (UIEvent.IsKeyboardChar(eventCode))
            {
                char keyChar = UIEvent.GetKeyboardChar(eventCode);
                if (keyChar == '\x0008')
                {
                    eventCode = UIEventCode.KB_BACK;
                }
                // Keyboard/Alpha-numeric keypad escape key is the same as right arrow key
                else if (keyChar == '\x001B')
                {
                    eventCode = UIEventCode.KB_FWD;
                }
            }

            // ED_START must precede the other events, since they all use the _editValue loaded
            // here. An empty text gets a default date in the right layout, with the cursor on the
            // first digit.
            if (eventCode == UIEventCode.ED_START)
            {
                _editValue = (EditText)Server.DataObjectValue;
                if (_editValue.Text == "")
                {
                    if (_formatCode != FORMAT_YMD)
                    {
                        _editValue.Text = "01/01/2015";
                    }
                    else
                    {
                        _editValue.Text = "2015/01/01";
                    }
                    _editValue.CursorPos = 0;
                }
                // Saved so ED_CANCEL can put back the text as it was on entry.
                _saveValue = _editValue.Text.ToString();
            }
            else if (eventCode == UIEventCode.KB_BACK)
            {
                passOn = true;
                // Moving left past the start clamps to 0 and reports INVALID; otherwise landing on
                // a separator steps one more, so in MM/DD/YYYY cursor 3 moves to 2 and then to 1.
                _editValue.CursorPos -= 1;
                if (_editValue.CursorPos < 0)
                {
                    _editValue.CursorPos = 0;
                    result = EditResult.INVALID;
                }
                else
                {
                    if (_formatCode != FORMAT_YMD)
                    {
                        if (_editValue.CursorPos == 2 || _editValue.CursorPos == 5)
                        {
                            _editValue.CursorPos -= 1;
                        }
                    }
                    else
                    {
                        if (_editValue.CursorPos == 4 || _editValue.CursorPos == 7)
                        {
                            _editValue.CursorPos -= 1;
                        }
                    }
                }
            }
            else if (eventCode == UIEventCode.KB_FWD)
            {
                passOn = true;
                _editValue.CursorPos += 1;
                // Moving right past the end clamps to the text length and reports INVALID, but the
                // text is still validated and sent because passOn is already set.
                if (_editValue.CursorPos > _editValue.Text.Length)
                {
                    _editValue.CursorPos = _editValue.Text.Length;
                    result = EditResult.INVALID;
                }
                else
                {
                    if (_formatCode != FORMAT_YMD)
                    {
                        if (_editValue.CursorPos == 2 || _editValue.CursorPos == 5)
                        {
                            _editValue.CursorPos += 1;
                        }
                    }
                    else
                    {
                        if (_editValue.CursorPos == 4 || _editValue.CursorPos == 7)
                        {
                            _editValue.CursorPos += 1;
                        }
                    }
                }
            }
            else if (UIEvent.IsKeyboardChar(eventCode))
            {
                char keyChar = UIEvent.GetKeyboardChar(eventCode);
                // Line feed ends the edit without setting passOn, so the server keeps the value
                // written after the previous accepted key.
                if (keyChar == '\x000A')
                {
                    result = EditResult.DONE;
                }
                else if (keyChar >= '0' && keyChar <= '9')
                {
                    // A digit replaces the character under the cursor rather than inserting, which
                    // keeps the fixed width; at the end of the text there is nothing to replace,
                    // so the key is INVALID.
                    if (_editValue.CursorPos < _editValue.Text.Length)
                    {
                        string digitChar = keyChar.ToString();
                        _editValue.Text = _editValue.Text.Remove(_editValue.CursorPos, 1);
                        _editValue.Text = _editValue.Text.Insert(_editValue.CursorPos, digitChar);

                        // The cursor then moves on and hops a separator, so typing 1 then 2 from
                        // position 0 of 01/01/2015 fills the month and leaves the cursor at 3 on
                        // the day.
                        _editValue.CursorPos += 1;
                        if (_editValue.CursorPos > _editValue.Text.Length)
                        {
                            _editValue.CursorPos = _editValue.Text.Length;
                        }
                        else
                        {
                            if (_formatCode != FORMAT_YMD)
                            {
                                if (_editValue.CursorPos == 2 || _editValue.CursorPos == 5)
                                {
                                    _editValue.CursorPos += 1;
                                }
                            }
                            else
                            {
                                if (_editValue.CursorPos == 4 || _editValue.CursorPos == 7)
                                {
                                    _editValue.CursorPos += 1;
                                }
                            }
                        }
                        passOn = true;
                    }
                    else
                    {
                        result = EditResult.INVALID;
                    }
                }
                else
                {
                    result = EditResult.INVALID;
                }
            }
            else if (eventCode == UIEventCode.ED_VALID)
            {
                passOn = true;
                
            }
            else if (eventCode == UIEventCode.ED_CANCEL)
            {
                // Restores the entry text and finishes without passOn, so no validated write
                // happens on this event.
                _editValue.Text = _saveValue;
                result = EditResult.DONE;
            }

            // Checked apart from the chain above, so ED_DONE only ends the edit, without changing
            // the text or writing to the server.
            if (eventCode == UIEventCode.ED_DONE)
            {
                result = EditResult.DONE;
            }

            if (passOn)
            {
                // Validation runs after every passed-on event, so a partly typed value is clamped
                // at once; typing 3 at position 0 of 01/01/2015 in MDY gives month 31, which
                // becomes 12/01/2015.
                _editValue.Text = Validate(_editValue.Text, _formatCode);
                Server.DataObjectValue = _editValue;
            }

            return result;
        }

        /// <summary>
        /// Returns the current date text, not a decoded date.
        /// </summary>
        public override object GetTempValue()
        {
            return _editValue.Text;
        }
    }
}
