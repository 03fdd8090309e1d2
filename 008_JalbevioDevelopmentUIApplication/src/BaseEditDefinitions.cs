/*
 * Edits values one UI event at a time. Each EditData call takes an event code, updates the
 * editor's working copy and returns ACTIVE, DONE, INVALID or LIMITED. On the start event an editor
 * reads the current value from Server.DataObjectValue and keeps a saved copy. Cancel restores from
 * that copy; finishing writes the result back to the server, with SetEditMade in most editors.
 * Most editors create their working text or selector only on the start event, so that event has to
 * arrive before any other. Values pass through the server as boxed ushort, byte, TextSelector or
 * EditText objects, and the unboxing casts require exactly those types.
 */
using Jalbevio.Development.RAP;
using Jalbevio.Development.UIEngine;
using System;
using System.Linq;

namespace Jalbevio.Development.UIApplication
{
	/// <summary>
	/// Edit Def Implementation for EditDefFixedPtText.
	/// Provided 
	/// for Vol type fixed point values who have a fixed scale.  
	/// 
	/// </summary>
	public class EditDefFixedPtText : EditDefBase
	{
		const int VOL_FIXED_COUNT = 32767;
        /// <summary>
        /// Longest edit text accepted from the keyboard; further characters are rejected and the
        /// end-input event cuts longer text to this length.
        /// </summary>
        public const int MAX_CHARS = 9;
        /// <summary>
        /// Format used for every FormatData call; the format constructor replaces it, and the other
        /// constructors keep VOLUME.
        /// </summary>
        FormatCode _format = FormatCode.VOLUME;

		/// <summary>
		/// Bounds are in scaled integer units, the displayed value times 10^_decPlaces; with 2
		/// places, 1.50 is stored as 150.
		/// </summary>
		public int _min;
		public int _max;
		/// <summary>
		/// Number of fraction digits in the text; it sets the scale between text and stored
		/// integer.
		/// </summary>
		public int _decPlaces;
		/// <summary>
		/// Step sizes for the small and large increment buttons, also in scaled units; the small
		/// step is also the grid a typed value is snapped to on completion.
		/// </summary>
		int _smallInc;
		int _largeInc;
		/// <summary>
		/// Value read at the start event; ESC, cancel and ValueString all format from it, never
		/// from the edited text.
		/// </summary>
		int _valueSave;
		int _editCopy;
        /// <summary>
        /// Working text and cursor; created on the start event, so EditString and GetTempValue need
        /// that event first.
        /// </summary>
        EditText _editText;
        /// <summary>
        /// Set by typed characters, cursor-left and the step buttons; a DONE with this still false
        /// commits nothing to the server.
        /// </summary>
        bool _keyInput = false;

		public EditDefFixedPtText(int min, int max, int decPlaces, int smallInc, int largeInc, IObjectServer server) 
		{
			_editType = EditType.VOLUME;
			_min = min;
			_max = max;
			_decPlaces = decPlaces;
			_smallInc = smallInc;
			_largeInc = largeInc;
			Server = server;
		}
      public EditDefFixedPtText(int min, int max, int decPlaces, int smallInc, int largeInc) : this (min, max, decPlaces, smallInc, largeInc, null)
      {
      }

      /// <summary>
      /// Chains with a null server, so Server must be assigned before the start event reads its
      /// value.
      /// </summary>
      public EditDefFixedPtText(int min, int max, int decPlaces, int smallInc, int largeInc, FormatCode format) : this (min, max, decPlaces, smallInc, largeInc, null)
      {
          _format = format;
      }
      public override uint GetInputSources()
      {
          return 2;
      }
      public override string EditString()
      {
          return _editText.Text;
      }

      /// <summary>
      /// Shows the value captured at the start of the edit, not the text being edited.
      /// </summary>
      public override string ValueString()
      {
          return Formatter.FormatData(_valueSave, _format);
      }

      /// <summary>
      /// Parses the text as a decimal, rounds it to _decPlaces places away from zero and scales it
      /// to an integer. With 2 places, "1.005" rounds to 1.01 and gives 101. Any failure returns 0:
      /// text that does not parse, such as "", and values too large for int, because the
      /// decimal-to-int cast throws OverflowException into the catch.
      /// </summary>
      int ValueFromString(string strval)
      {
            int diVal = 0;
            
            try {
              decimal dVal = Convert.ToDecimal(strval);
              diVal = (int)(decimal.Round(dVal, _decPlaces, MidpointRounding.AwayFromZero) * (decimal)Math.Pow(10.0, (double)_decPlaces));
            }
            catch (Exception ) {
            }
            
            return diVal;
		}

		#region Edit Sequencer Event Code Values
		/*  EditSeqStart: 				202
			EditSeqHelp: 				203
			EditSeqBegin: 				208
			EditSeqChangeKeyLeft: 		528
			EditSeqChangeKeyRight: 		529
		        EditSeqAltKeyInput          AlphaKey
			EditSeqIncrement: 			231
			EditSeqDecrement: 			233
			EditSeqIncrementLarge: 		232
			EditSeqDecrementLarge: 		234
			EditSeqDone: 				201
			EditSeqCancel: 				200
			EditSeqEnd: 				209  */
        #endregion 
		public override EditResult EditData(UIEventCode eventCode)
		{
		    EditResult result = EditResult.ACTIVE;

#region Edit Sequencer Switch
			if (eventCode == UIEventCode.ED_START) // EditSeqStart
			{
				// The server value is unboxed as a ushort, so the server must hold one; the commit
				// below writes back a ushort too.
				_editCopy  	= (int)(ushort)Server.DataObjectValue;
				_valueSave	= _editCopy;
                // Text stays "0" until the begin event replaces it with the formatted saved value.
                string text = "0";
                _editText = new EditText(text, text.Length);	// place cursor after last character in source string
                _dispUpdate = true;
                // A new session starts with no input, so finishing without edits leaves the server
                // value alone.
                _keyInput = false;
			} else if (eventCode == (UIEventCode)208) // EditSeqBegin
			{
                // use FormatData to be consistant with Dialog text echo and numeric entry
                _editText.Text = Formatter.FormatData(_valueSave, _format);
				_editText.CursorPos = _editText.Text.Length;	// advance cursor to after last position
            } else if (eventCode == UIEventCode.KB_BACK) // EditSeqChangeKeyLeft
			{
				// Moves the cursor left, stopping at 0. Unlike moving right, this marks the edit
				// as input, so a later DONE re-parses and commits the text.
				_editText.CursorPos--;
				if (_editText.CursorPos < 0)
				{
					_editText.CursorPos = 0;
				}
                _keyInput = true;
            } else if (eventCode == UIEventCode.KB_FWD) // EditSeqChangeKeyRight
			{
				// Moves the cursor right, never past the end of the text.
				_editText.CursorPos++;
				if (_editText.CursorPos > _editText.Text.Length)
				{
					_editText.CursorPos = _editText.Text.Length;
				}
            } else if (UIEvent.IsKeyboardChar(eventCode))
			{
                // Any keyboard character counts as input, including ones rejected below.
                _keyInput = true;

#region Numeric Key Input
                char kchar = UIEvent.GetKeyboardChar(eventCode); // key char value
                // Backspace deletes the character before the cursor; at position 0 nothing changes
                // and the key is reported INVALID.
                if (kchar == '\b')	// BACK space
				{
					if (_editText.CursorPos > 0)
					{
					    _editText.CursorPos--;
					    _editText.Text = _editText.Text.Remove(_editText.CursorPos, 1);
					} else {
						result = EditResult.INVALID;
					}
                }
                else if (kchar == '\n') // DONE
				{
					// Only sets DONE; the commit block after this chain parses, snaps and
					// range-checks the text.
					result = EditResult.DONE;
                }
                else if (kchar == (char)27) // ESC will completely reset edit text to beginning...
				{
				    // ESC reloads the saved value's text but leaves the edit ACTIVE.
				    _editText.Text = Formatter.FormatData(_valueSave, _format);
				    _editText.CursorPos = _editText.Text.Length;
                }
                else if (_editText.Text.Length >= MAX_CHARS) 
				{
					result = EditResult.INVALID;
                }
                else if (kchar == '.') 
				{
                    // Only one decimal point is allowed; a second one is INVALID.
                    if (!(_editText.Text.Contains('.'))) 
					{	
                        String x = kchar.ToString();
                        // A lone "0" becomes "0." whatever the cursor position, so a point typed
                        // with the cursor at 0 does not give ".0".
                        if (_editText.Text.Equals("0"))
                        {
                            _editText.Text = "0.";
                            _editText.CursorPos = 2;
                        }
                        else
                        {
                            _editText.Text = _editText.Text.Insert(_editText.CursorPos, x);
                            _editText.CursorPos += 1;
                        }
                    }
                    else
                    {
                        result = EditResult.INVALID;
                    }
                }
                else if ((kchar >= '0') && (kchar <= '9'))
				{
                    String x = kchar.ToString();
                    // A digit replaces a lone "0" instead of inserting beside it, so "0" plus '5'
                    // gives "5" rather than "05" or "50".
                    if (_editText.Text.Equals("0"))
                    {
                        _editText.Text = x;
                        _editText.CursorPos = 1;
                    }
                    else
                    {
                        _editText.Text = _editText.Text.Insert(_editText.CursorPos, x);
                        _editText.CursorPos += 1;
                    }
				} else {
					// Any other character is INVALID and the text is unchanged.
					result = EditResult.INVALID;
				}
#endregion
            } else if ((eventCode == UIEventCode.BT_SDEC) // EditSeqDecrement
                || (eventCode == UIEventCode.BT_BDEC)  // EditSeqDecrementLarge
                || (eventCode == UIEventCode.BT_SINC) // EditSeqIncrement
                || (eventCode == UIEventCode.BT_BINC)  // EditSeqIncrementLarge)
            )
            {
                _keyInput = true;
#region Direct Increment/Decrement
                // Step buttons parse the current text, with empty text counted as 0, change the
                // value and reformat it with the cursor at the end.
                int diValue = 0;
                if (!_editText.Text.Equals(""))
                {
                    diValue = ValueFromString(_editText.Text);
                }
                if (eventCode == UIEventCode.BT_SDEC) // EditSeqDecrement
                {
                    // At or below _min the value wraps to _max. Above _min it drops by _smallInc
                    // with no clamp, so min 5, value 7, step 5 gives 2 until a later step or the
                    // completion checks correct it.
                    if (diValue <= _min)
                    {
                        diValue = _max;
                    }
                    else
                    {
                        diValue -= _smallInc;
                    }
                }
                else if (eventCode == UIEventCode.BT_BDEC) // EditSeqDecrementLarge
                {
                    // If a large step would reach or pass _min, the value goes to _min, or wraps
                    // to _max when it is already at _min. Otherwise it snaps down to a multiple of
                    // _largeInc: with step 100, 250 becomes 200 and 300 becomes 200.
                    if ((diValue - _largeInc) <= _min)
                    {
                        if (diValue != _min)
                        {
                            diValue = _min;
                        }
                        else
                        {
                            diValue = _max;
                        }
                    }
                    else
                    {
                        int modLarge = diValue % _largeInc;
                        if (modLarge == 0)
                        {
                            diValue -= _largeInc;
                        }
                        else
                        {
                            diValue -= modLarge;
                        }
                    }
                }
                else if (eventCode == UIEventCode.BT_SINC) // EditSeqIncrement
                {
                    // Wraps to _min only when the value equals _max exactly; any other value gains
                    // _smallInc.
                    if (diValue == _max)
                    {
                        diValue = _min;
                    }
                    else
                    {
                        diValue += _smallInc;
                    }
                }
                else if (eventCode == UIEventCode.BT_BINC) // EditSeqIncrementLarge
                {
                    // If a large step would reach or pass _max, the value goes to _max, or wraps
                    // to _min when it is already there. Otherwise it rounds down to a multiple and
                    // adds one step: with step 100, 250 becomes 300 and 300 becomes 400.
                    if ((diValue + _largeInc) >= _max)
                    {
                        if (diValue == _max)
                        {
                            diValue = _min;
                        }
                        else
                        {
                            diValue = _max;
                        }
                    }
                    else
                    {
                        int modLarge = diValue % _largeInc;
                        if (modLarge != 0)
                        {
                            diValue -= modLarge;
                        }
                        diValue += _largeInc;
                    }
                }
                
                _editText.Text = Formatter.FormatData(diValue, _format);
                _editText.CursorPos = _editText.Text.Length;
#endregion
            } else if (eventCode == (UIEventCode)205) // EditSeqEndInput - on inter edit/menu change
			{
				// The end-input event only trims the text to MAX_CHARS; the value is not parsed.
				if (_editText.Text.Length > MAX_CHARS)
				{
					_editText.Text = _editText.Text.Substring(0, MAX_CHARS);
				}
			} else if (eventCode == (UIEventCode)209) // EditSeqEnd
			{
				// The end event turns empty text into _min, clamps parsed text into range and
				// shows it reformatted. It does not write to the server.
				int diValue = _min;
				if (!_editText.Text.Equals(""))
				{
					diValue = ValueFromString(_editText.Text);
					if (diValue < _min)
					{
						diValue = _min;
					} else if (diValue > _max)
					{
						diValue = _max;
					}
				}
                _editText.Text = Formatter.FormatData(diValue, _format);
                _editText.CursorPos = _editText.Text.Length;
            }
			else if (eventCode == UIEventCode.ED_CANCEL) // EditSeqCancel
			{
			    // Cancel reloads the saved value's text and finishes; the commit block below skips
			    // ED_CANCEL, so the server is not written.
			    _editText.Text = Formatter.FormatData(_valueSave, _format);
			    result = EditResult.DONE;
			}
#endregion
			
			// Checked outside the chain above, so ED_DONE reaches the same commit path as a typed
			// newline.
			if (eventCode == UIEventCode.ED_DONE) // EditSeqDone
			{
				result = EditResult.DONE;
			}
            // The value is committed only when the edit finished by some means other than cancel,
            // and only when input was made during the session.
            if ((result == EditResult.DONE) && (eventCode != UIEventCode.ED_CANCEL)) {
                if (_keyInput) {
                    int diValue = 0;                        // Default to 0 in case all else fails
                    // (Fixes bug where the hiden 0 points don't get saved to the pipette)
                    if (!(_editText.Text.Equals("") || _editText.Text.Equals("."))) {
                        // The next steps snap the typed value to the nearest multiple of the small
                        // step. With 2 places and _smallInc 5 the step is 0.05. Typing "1.23"
                        // gives diValue 123; 1.23/0.05 = 24.6 rounds to 25; 25*0.05 = 1.25, so
                        // tempVal is 125.
                        diValue = ValueFromString(_editText.Text);

                        /*****************************************
                         * NUMBER ADJUSTMENT LOGIC STARTS HERE
                         *****************************************/
                        // logic to round displayed value to correct increment
                        decimal dVal = Convert.ToDecimal(_editText.Text);               // get displayed value
                        decimal dInc = (decimal)(_smallInc * Math.Pow(10.0, -_decPlaces));
                        decimal numInc = dVal / dInc;                       // figure number of increments
                        // adjust number of increments by assuming the user missed the increment
                        numInc = decimal.Round(numInc, 0, MidpointRounding.AwayFromZero);
                        decimal correct = dInc * numInc;                   // calculate actual value

                        // VOLUME max check must be outside dVal calculation
                        if (_decPlaces > 0) {
                            // Caps the decimal so the scaling multiply below fits in an int; with
                            // 2 places the cap is 2147483647/100 = 21474836.
                            int vMax = Int32.MaxValue / (int)Math.Pow(10.0, _decPlaces);  // avoid integer overflow!
                            if ((decimal)vMax < correct) {
                                correct = (decimal)vMax;
                            }
                        }

                        int tempVal = (int)(correct * (decimal)(Math.Pow(10.0, _decPlaces)));
                        // A snapped value that differs from the typed one is not committed yet:
                        // the result is LIMITED and the adjusted text is shown. Another DONE then
                        // parses the same value and commits it.
                        if (tempVal != diValue) {
                            diValue = tempVal;
                            result = EditResult.LIMITED;
                        }

                        /*****************************************
                         * END OF NUMBER ADJUSTMENT LOGIC
                         *****************************************/

                    }
                    // verify against minimum and maximum boundaries
                    if (diValue < _min) {
                        // Range clamping also returns LIMITED rather than writing, so an
                        // out-of-range entry needs a second confirmation.
                        diValue = _min;
                        result = EditResult.LIMITED;
                    } else if (diValue > _max) {
                        diValue = _max;
                        result = EditResult.LIMITED;
                    }

                    if (result != EditResult.LIMITED) {
                        // The commit path writes the value as a ushort and calls SetEditMade.
                        Server.DataObjectValue = (ushort)diValue;	// include display value temporarily to STS
                        SetEditMade();
                    } else {
                        _editText.Text = Formatter.FormatData(diValue, _format);
                        _editText.CursorPos = _editText.Text.Length;
                    }
                }
            } else {
                // While still editing, or after a cancel, leading zeros are stripped unless a
                // point follows: "007" becomes "7", "00" becomes "0", and "0.5" is kept. Empty
                // text becomes "0" with the cursor at 0.
                while ((!_editText.Text.Equals("")) && (_editText.Text[0] == '0') && ((_editText.Text.Length > 1) && (_editText.Text[1] != '.'))) {
                    _editText.Text = _editText.Text.Remove(0, 1);
                }
                if (_editText.Text.Equals("")) {
                    _editText.Text = "0";
                    _editText.CursorPos = 0;
                }
            }
			return result;
		}
		/// <summary>
		/// Gives the live text as a scaled int for preview, with no snapping or clamping; empty or
		/// "." gives 0.
		/// </summary>
		public override object GetTempValue()
		{
            int diValue = 0;
            if (!(_editText.Text.Equals("") || _editText.Text.Equals(".")))
            {
                diValue = ValueFromString(_editText.Text);
            }
			return diValue;
		}
	}

	/// <summary>
	/// Summary description for TextSelector.
	/// </summary>
	public class TextSelector  
	{
		/// <summary>
		/// Holds either an IObjectServer whose value is the index, or a boxed uint index used
		/// directly.
		/// </summary>
		object		_selector;
		public String[]		_descriptors;
		/// <summary>
		/// Fixed at construction from the array length.
		/// </summary>
		uint 		_count;
		uint		_selection;

		public TextSelector(String[] descriptors, object selector)
		{
			_count = (uint)descriptors.Length;
			_descriptors = descriptors;
			_selector = selector;

			if (_selector is IObjectServer)
			{
				_selection = Selection;	// select direct from server if it's an ios
			} else { // no fallback options built into config UI - simple direct edit (PF_UI)
				// A non-server selector must be a boxed uint, or the unboxing cast throws.
				_selection = (uint)selector;
			}
        }

		public override string ToString()
		{
			// Reads through Selection, so a server-backed selector shows the server's current
			// index.
			return _descriptors[Selection];
		}

		/// <summary>
		/// Out-of-range indexes give "" rather than throwing.
		/// </summary>
		public string GetSelectorText(uint index)
		{
			string returnMe = "";
			if (index < Count)
			{
				returnMe = _descriptors[index];
			}
			return returnMe;
		}
		public uint Selection
		{
			get {
				if (_selector is IObjectServer) {
					// A server-backed index is re-read on every get and must be a boxed byte, so
					// only indexes up to 255 pass through the server.
					_selection = (byte)((IObjectServer)_selector).DataObjectValue;
				}
				return _selection;
			}
			set {
                // An index at or past the array length throws, so callers have to wrap the index
                // themselves before setting it.
                if (value < _descriptors.Length)
                {
                    _selection = value;
                    if (_selector is IObjectServer)
                    {
                        ((IObjectServer)_selector).DataObjectValue = (byte)_selection;
                    }
                }
                else
                {
                    throw (new System.Exception("TextSelector.Selection: value exceeds descriptor array size"));
                }
            }
		}
		public uint Count { get {return _count; } }
	}

	/// <summary>
	/// Edit Def Implementation for TextSelector.
	/// Provided when the data value is a text selector.
	/// </summary>
	public class EditDefTextSelector : EditDefBase
	{
		/// <summary>
		/// Taken from the server value on the start event; the server must hold a TextSelector
		/// there.
		/// </summary>
		TextSelector _ts;
		/// <summary>
		/// Index at the start of the edit, used to restore it on cancel and to tell whether
		/// anything changed.
		/// </summary>
		uint _saveSelection;

		public EditDefTextSelector(IObjectServer server)
		{
			_editType = EditType.SELECTOR;
			Server = server;
		}

        public EditDefTextSelector() : this (null)
        {
		}

        public override string EditString()
		{
			return _ts.ToString();
		}

        public override string ValueString()
		{			
			// Shows the entry selected when the edit began.
			return _ts.GetSelectorText(_saveSelection);
		}

        public override EditResult EditData(UIEventCode eventCode)
		{
			EditResult returnVal = EditResult.ACTIVE;
			// Recognised events write the selector back to the server; any other event leaves the
			// server untouched.
			bool set = true;

            if (eventCode == UIEventCode.ED_START) // start
            {
                _ts = (TextSelector)Server.DataObjectValue;
				_saveSelection = _ts.Selection;
			} 
            else if (eventCode == (UIEventCode)207) // Decrement
            {
				// Stepping down from index 0 wraps to the last entry.
				if (_ts.Selection == 0) 
				{
					_ts.Selection = _ts.Count -1;
				}
				else
				{
					_ts.Selection--;
				}
			} 
            else if (eventCode == (UIEventCode)206) // Increment
			{
				// Stepping up from the last entry wraps to index 0.
				if (_ts.Selection >= (_ts.Count-1))
				{
					_ts.Selection = 0;
				}
				else
				{
					_ts.Selection++;
				}
			}
			else if (eventCode == UIEventCode.ED_DONE) // done
			{
				returnVal = EditResult.DONE;
			}
			else if (eventCode == UIEventCode.ED_CANCEL) // cancel
			{
				// Cancel restores the start index and finishes.
				_ts.Selection = _saveSelection;
				returnVal = EditResult.DONE;
			}
			else {
				set = false;
			}

			if (set)
			{
				// The same selector object is stored back on the server after its index moves.
				Server.DataObjectValue = _ts;
			}

			if (returnVal == EditResult.DONE)
			{
				// SetEditMade runs only if the final index differs from the start index; a cancel
				// never differs.
				if (_ts.Selection != _saveSelection)
				{
					SetEditMade();
				}
			}
			return returnVal;
		}
		public override object GetTempValue()
		{ 
			return _ts; 
		}
	}


	#region EditDefTime
	/**************************************************************************
	 * text editing where the value is in the form of hh:mm:ss, using 
	 * 24 hour format
	 * 
	 * The following key input events are expected:
	 * EditSeqChangeKeyLeft and EditSeqChangeKeyRight to change the cursor
	 * positon 
	 * 
	 * The following key input events are expected while the cursor is 
	 * pointing to 
	 * 
	 *   EditSeqIncrement and EditSeqDecrement to increment and decrement 
	 *    values and to move the postion
	 *    
	 ***************************************************************************/
	
	/// <summary>
	/// Edit Def Implementation for time of day
	/// </summary>
	public class EditDefTimeText : EditDefBase
	{
		/// <summary>
		/// Text at the start of the edit, restored by cancel.
		/// </summary>
		string _saveValue;
		EditText _editText;

		public EditDefTimeText(IObjectServer server, int cursorPos)
		{
			_editType = EditType.TEXT;
			Server = server;
		}
		
		public override uint GetInputSources()
		{
            return 2;
		}

		/// <summary>
		/// Pads each field to two digits: 7, 5, 9 gives "07:05:09".
		/// </summary>
		public static string FormatTime(int hours, int mins, int secs)
		{
			return string.Format("{0:00}:{1:00}:{2:00}", hours, mins, secs);
		}
		
		/// <summary>
		/// Reads fixed positions 0-1, 3-4 and 6-7 without checking the separators, clamping hours
		/// to 23 and minutes and seconds to 59. On a parse failure or short string it returns
		/// false; fields already read keep their values and the rest stay 0, so "12:3" gives 12, 0,
		/// 0.
		/// </summary>
		public static bool DecodeTimeStr(string timeStr, ref int hours, 
			ref int mins, ref int secs)
		{
			bool valid = false;
			hours = 0;
			mins = 0;
			secs = 0;
			try {
				hours = System.Convert.ToInt32(timeStr.Substring(0, 2));
				if (hours > 23) hours = 23;
				mins = System.Convert.ToInt32(timeStr.Substring(3, 2));
				if (mins > 59) mins = 59;
				secs = System.Convert.ToInt32(timeStr.Substring(6, 2));
				if (secs > 59) secs = 59;
				valid = true;
			} catch {
			}
			return valid;
		}

		/// <summary>
		/// Normalises any text to hh:mm:ss: "25:61:00" gives "23:59:00", and text that does not
		/// parse at all gives "00:00:00".
		/// </summary>
		public static string Validate(string input)
		{
			int hours = 0;
			int mins = 0;
			int secs = 0;

			DecodeTimeStr(input, ref hours, ref mins, ref secs);
			return FormatTime(hours, mins, secs);
		}

		public override EditResult EditData(UIEventCode eventCode)
		{
			EditResult returnVal = EditResult.ACTIVE;
			bool update = false;
			// Backspace is turned into cursor-left and ESC into cursor-right, so the switch below
			// treats them as cursor moves.
			if (UIEvent.IsKeyboardChar(eventCode))
			{
				char kchar = UIEvent.GetKeyboardChar(eventCode); // key char value

				if (kchar == '\b')	// back space
				{
					eventCode = UIEventCode.KB_BACK; // left arrow
                }
                else if (kchar == (char)27) // ESC
				{
					eventCode = UIEventCode.KB_FWD; // right arrow
				}
			}

			switch (eventCode)
			{
				case UIEventCode.ED_START: // start of edit
                    _editText = (EditText)Server.DataObjectValue;
					// An empty value starts as "00:00:00" with the cursor on the first digit.
					if (_editText.Text == "") 
					{
						_editText.Text = "00:00:00";
						_editText.CursorPos = 0;
					}
					_saveValue = _editText.Text.ToString();
					break;
				case UIEventCode.KB_BACK: // left arrow
					update = true;
					// Moving left skips the colons at positions 2 and 5, so from 3 the cursor
					// lands on 1; at 0 the key is INVALID.
					if (_editText.CursorPos > 0) 
					{
						_editText.CursorPos--;
						if ((_editText.CursorPos == 2) 
							|| (_editText.CursorPos == 5)) 
						{
							_editText.CursorPos--;
						}
					} 
					else 
					{
						returnVal = EditResult.INVALID;
					}
					break;
				case UIEventCode.KB_FWD: // right arrow
					update = true;
					// Moving right skips the colons too, so from 1 the cursor lands on 3. It can
					// reach the text length, where digits are then rejected.
					if (_editText.CursorPos < _editText.Text.Length) 
					{
						_editText.CursorPos++;
						if (_editText.CursorPos == 2 || _editText.CursorPos == 5) 
						{
							_editText.CursorPos++;
						}
					} 
					else 
					{
						returnVal = EditResult.INVALID;
					}
					break;
				default:
					if (UIEvent.IsKeyboardChar(eventCode))
					{
						char kchar = UIEvent.GetKeyboardChar(eventCode); 
                        if (kchar == '\n')
						{
                            returnVal = EditResult.DONE;
                        }
                        else if (kchar >= '0' && kchar <= '9') 
						{
							// A digit overwrites the character at the cursor and the cursor steps
							// over a following colon. Typing '4' at position 1 of "12:30:00" gives
							// "14:30:00" with the cursor on 3.
							if (_editText.CursorPos < _editText.Text.Length)
							{
                                string x = kchar.ToString();
								_editText.Text = _editText.Text.Remove(_editText.CursorPos, 1);
								_editText.Text = _editText.Text.Insert(_editText.CursorPos, x);
								_editText.CursorPos++;
								if (_editText.CursorPos == 2)
								{
									_editText.CursorPos = 3;
								}
								else if (_editText.CursorPos == 5)
								{
									_editText.CursorPos = 6;
								}
								update = true;
							} 
							else 
							{
								returnVal = EditResult.INVALID;
							}
						}
						else
						{
							returnVal = EditResult.INVALID;
						}
					}
					break;
			}
			
			// End of input only forces the normalise-and-write step below.
			if (eventCode == (UIEventCode)205) // end of input
			{
				update = true;
			}
            else if (eventCode == UIEventCode.ED_CANCEL) // cancel
			{
				// Cancel restores the saved text and finishes; no validation or server write
				// follows.
				_editText.Text = _saveValue;
                returnVal = EditResult.DONE;
			}

			if (eventCode == UIEventCode.ED_DONE) // done
			{
				returnVal = EditResult.DONE;
			}
			
			if (update == true)
			{
				// Every cursor move or typed digit is normalised at once. Typing '9' at position 0
				// of "02:00:00" gives "92:00:00", which becomes "23:00:00".
				_editText.Text = Validate(_editText.Text);
				Server.DataObjectValue = _editText;
			}

			return returnVal;
		}
		
		public override object GetTempValue()
		{
			return _editText.Text;
		}
	}
    #endregion

	/// <summary>
	///  This class should not be here.  This should be handled in UI.
	/// </summary>
	public class EditDefUserType : EditDefBase
	{
		/// <summary>
		/// Called with this editor and the event for each EditData call.
		/// </summary>
		EditDefUserTypeMethod	_edm;

		public EditDefUserType(EditDefUserTypeMethod edm, IObjectServer server)
		{
			_editType = EditType.USERDEF;
			_edm = edm;
			Server = server;
		}
		public EditDefUserType(EditDefUserTypeMethod edm) : this (edm, null)
		{	
		}
        public EditDefUserType() : this (null, null)
        {
        }
		// edit sequencer method supplied as place-holder;	serves no purpose
		public bool NullEditMethod(EditDefBase editDef, UIEventCode eventCode)
		{
			return true;
		}
        public override EditResult EditData(UIEventCode eventCode)
		{
			// Every event finishes the edit at once; the delegate's return value is not used, and
			// a null delegate does nothing else.
			EditResult returnVal = EditResult.DONE;
			if (_edm != null)
			{
				_edm(this, eventCode);
			}
			return returnVal;
		}
		public override object GetTempValue()
		{ 
			return null; 
		}
	}

    /// <summary>
    /// Edit Def Implementation for EditDefVolume.
    /// Provided 
    /// for Volume count values.  Handles rolling "done" and "16 bit int" checking
    /// in the simplest possible way.
    /// </summary>
    public class EditDefVolume : EditDefBase
    {
        const int VOL_MAX_COUNT = 32767;
        const int MAX_CHARS = 9;

        /// <summary>
        /// Unlike the fixed-point editor, these bounds and steps are plain integers with no decimal
        /// scaling.
        /// </summary>
        public int _increment;
        public int _min;
        public int _max;
        public int _largeInc;
        /// <summary>
        /// Value at the start of the edit; cancel and ESC restore it, and the commit runs only when
        /// the final value differs from it.
        /// </summary>
        int _valueSave;
        /// <summary>
        /// Working value, built digit by digit from typed keys.
        /// </summary>
        int _editCopy;

        public EditDefVolume(int increment, int min, int max, int largeInc, IObjectServer server)
        {
            _editType = EditType.VOLUME;
            _increment = increment;
            _min = min;
            _max = max;
            _largeInc = largeInc;
            Server = server;
        }

        public EditDefVolume(int increment, int min, int max, int largeInc)
            : this(increment, min, max, largeInc, null)
        {
        }

        public override string EditString()
        {
            return base.EditString();
        }

        public override string ValueString()
        {
            return base.ValueString();
        }

        public override uint GetInputSources()
        {
            return 3;
        }

        public override EditResult EditData(UIEventCode eventCode)
        {
            EditResult result = EditResult.ACTIVE;
            bool keyFlag = true;
            bool digitInput = false;

            // Snapshot taken before the event, so a change can be detected for the display update
            // and the live server write.
            int valueOld = _editCopy;
            EditEntry();

            if (eventCode == UIEventCode.ED_START) // EditSeqStart = 202
            {
                // The server value must be a boxed ushort.
                _editCopy = (ushort)Server.DataObjectValue;
                _valueSave = _editCopy;
            }
            else
            {
                // Every branch below runs for events that the keyboard-char test accepts, and for
                // the Done and Cancel event codes.
                if (UIEvent.IsKeyboardChar(eventCode) || eventCode == UIEventCode.ED_DONE || eventCode == UIEventCode.ED_CANCEL)
                {
                    char kchar = UIEvent.GetKeyboardChar(eventCode); // key char value
                    if ((kchar >= '0') && (kchar <= '9'))	// 0 - 9 
                    {
                        // A digit is appended as a decimal digit. While the result exceeds _max
                        // its leading digit is dropped: with max 500, 123 then '4' gives 1234,
                        // then 234. If every digit is dropped the value becomes 0.
                        _editCopy = _editCopy * 10 + (kchar - '0');
                        while (_editCopy > _max)
                        {
                            string x = _editCopy.ToString();
                            x = x.Remove(0, 1);
                            if (x.Length == 0)
                            {
                                _editCopy = 0;
                                break;
                            }
                            _editCopy = System.Convert.ToInt32(x);
                        }
                        digitInput = true;
                    }
                    else if (kchar == '\b')			// back space
                    {
                        // Backspace drops the last digit: 123 becomes 12.
                        _editCopy /= 10;
                        digitInput = true;
                    }
                    else if (kchar == '\n')			// done)
                    {
                        // Newline clamps the value into range and finishes.
                        if (_editCopy > _max)
                        {
                            _editCopy = _max;
                        }
                        else if (_editCopy < _min)
                        {
                            _editCopy = _min;
                        }
                        result = EditResult.DONE;
                    }
                    else if (kchar == (char)27)			// cancel)
                    {
                        // ESC restores the start value and finishes.
                        _editCopy = _valueSave;
                        result = EditResult.DONE;
                    }
                    // simple mouse volume cheat - allows click-in editing. Mouse delta on volume due to function
                    //  on positional update...
                    else if (eventCode == UIEventCode.ED_DONE) // EditSeqDone = 201
                    {
                        // The Done event clamps and finishes the same way as newline.
                        if (_editCopy > _max)
                        {
                            _editCopy = _max;
                        }
                        else if (_editCopy < _min)
                        {
                            _editCopy = _min;
                        }
                        result = EditResult.DONE;
                    }
                    else if (eventCode == UIEventCode.ED_CANCEL) // EditSeqCancel = 200
                    {
                        _editCopy = _valueSave;
                        // don't set display because value is not changed
                        result = EditResult.DONE;
                    }
                    else
                    {
                        // Other keyboard characters skip every step below.
                        keyFlag = false;
                    }

                    if (keyFlag || eventCode == UIEventCode.NULL)
                    {
                        // Wrap-or-hold applies only when the event neither typed a digit nor
                        // finished. If WrapHold() is true an out-of-range value sticks at the
                        // bound it crossed; otherwise it jumps to the opposite bound.
                        if ((_editCopy < _min) && (result != EditResult.DONE) && (digitInput == false))
                        {
                            if (WrapHold())
                            {
                                _editCopy = _min;
                            }
                            else
                            {
                                _editCopy = _max;
                            }                                
                        }
                        else if ((_editCopy > _max) && (result != EditResult.DONE) && (digitInput == false))
                        {
                            if (WrapHold())
                            {
                                _editCopy = _max;
                            }
                            else
                            {
                                _editCopy = _min;
                            }
                        }

                        // A changed value marks the display; the server also gets the live value,
                        // but only when _notifyServer is set.
                        if ((valueOld != _editCopy) || eventCode == UIEventCode.ED_START || eventCode == UIEventCode.NULL)
                        {
                            _dispUpdate = true;
                            if (_notifyServer)
                            {
                                Server.DataObjectValue = (ushort)_editCopy;
                            }
                        }

                        if (result == EditResult.DONE)
                        {
                            // When the edit finishes, the server is written and SetEditMade called
                            // only if the value differs from the start value.
                            if (_editCopy != _valueSave)
                            {
                                Server.DataObjectValue = (ushort)_editCopy;
                                SetEditMade();
                            }
                        }
                    }
                }
            }
            return result;
        }

        public override object GetTempValue()
        {
            // The live working value, as a ushort.
            return (ushort)_editCopy;
        }
    }
}
