/*
 * Drives the remote display through a UIMethods object and keeps a little state beside it so some
 * calls can be skipped: five settings text box slots, the option icon bit flags and the last popup
 * icon id. SetClientConnection must run before any display method, because each of them calls
 * through _uim, which is null until then. Reset chains the clear methods to blank the title,
 * subtitle, icons, arrows, popup and text boxes.
 */
using System;
using System.Linq;
using Jalbevio.Development.UIEngine;
using Jalbevio.Development.RAP;
using Jalbevio.Development.E4Remote;

namespace Jalbevio.Development.UIApplication
{
	/// <summary>
	/// Proxy to Remote Display functions.
	/// </summary>
	/// <remarks>
	/// Since there is only one RAP client connection, this class implements the
	/// singleton pattern per the following.
	/// http://msdn.microsoft.com/en-us/library/ff650316.aspx
	/// It is accessed via 
	/// "RemoteDisplayProxy rdp = RemoteDisplayProxy.Instance;"
	/// </remarks>
	internal class RemoteDisplayProxy
	{
		/// <summary>
		/// Number of settings slots, so indices 0 to 4 are the valid slots in _elements and in the
		/// text box calls.
		/// </summary>
		private const int MAX_ELEMENTS = 5;
		/// <summary>
		/// The volatile field and the second null check inside the lock in Instance let two racing
		/// threads get the same object without taking the lock on every read.
		/// </summary>
		private static volatile RemoteDisplayProxy instance;
		private static object syncRoot = new Object();

		private int _nextElement;
		private SetupElementDef[] _elements;
		private RemoteDataClient _dataClient;
		private ClientConnection _connection;
		private TerminalSystemData _tsd;

		public UIMethods _uim;

		/// <summary>
		/// Bit flags sent to UI_SetOptionIcons: LOCKED 1, BLOWOUT_OFF 2, MIX 4, AUTO_PACE 8,
		/// VOL_SEQ 16.
		/// </summary>
		ushort _optionIconFlags;

		public static RemoteDisplayProxy Instance
		{
			get {
				if (instance == null)
				{
					lock (syncRoot)
					{
						if (instance == null)
							instance = new RemoteDisplayProxy();
					}
				}
				return instance;
			}
		}

		public RemoteDisplayProxy()
		{
			_elements = new SetupElementDef[MAX_ELEMENTS];
			_nextElement = 0;

			_tsd = TerminalSystemData.Instance;
		}

		public void SetClientConnection(RemoteDataClient client)
		{
			_dataClient = client;
			_connection = client.GetConnection();
			_uim = new UIMethods(_connection);
		}

		public UIMethods UIMethods
		{
			get {
				return _uim;
			}
		}

		public void SetTitle(string title)
		{
			_uim.UI_SetTitleMF(title);
		}

		public void SetSubTitle(string subTitle)
		{
			_uim.UI_SetModeTextMF(subTitle);
		}

		/// <summary>
		/// Swaps each ▲ for ¤ and each ▼ for ¥ before a label is sent, so "▲ Speed" goes out as "¤
		/// Speed"; text without arrows is returned unchanged.
		/// </summary>
		private string ReplaceUpDownArrowChars(string input)
		{
			if (input.Contains('▲'))
				input = input.Replace('▲', '¤');

			if (input.Contains('▼'))
				input = input.Replace('▼', '¥');

			return input;
		}

		public void RemoveAllSettingsElements()
		{
			_nextElement = 0;

			for (int i = 0; i < MAX_ELEMENTS; i++)
			{
				_elements[i] = null;
			}

			_uim.UI_ResetAllTextBoxes();
		}

		/// <summary>
		/// Resends the label and value of each filled slot and skips null slots, so boxes blanked
		/// by RemoveAllSettingsElements stay blank.
		/// </summary>
		public void UpdateSettingsElements()
		{
			for (int i = 0; i < MAX_ELEMENTS; i++)
			{
				SetupElementDef element = _elements[i];

				if (element != null)
				{
					_uim.UI_SetLabelTB((ushort) i, ReplaceUpDownArrowChars(element._label1));
					_uim.UI_SetTextTB((ushort) i, element._valueStr);
				}
			}
		}

		public void AddSettingsElement(SetupElementDef element, int index)
		{
			if (index < MAX_ELEMENTS)
			{
				_elements[index] = element;
				_uim.UI_EnableTextBox((ushort) index, ReplaceUpDownArrowChars(element._label1), element._valueStr);
			}
		}

		/// <summary>
		/// Fills slots in order 0, 1, 2 and so on; after five elements, further calls are dropped
		/// without error until RemoveAllSettingsElements resets the counter. The indexed overload
		/// does not move _nextElement.
		/// </summary>
		public void AddSettingsElement(SetupElementDef element)
		{
			if (_nextElement < MAX_ELEMENTS)
			{
				AddSettingsElement(element, _nextElement);
				_nextElement++;
			}
		}

		private void SetOptionIcons(ushort flags)
		{
			_uim.UI_SetOptionIcons(flags);
		}

		public void ClearOptionIcons()
		{
			_optionIconFlags = 0;
			SetOptionIcons(_optionIconFlags);
		}

		/// <summary>
		/// Flags only accumulate here, and ClearOptionIcons is the one place that drops them. The
		/// display is updated only when a new bit appears: with flags at 4 (MIX), adding MIX again
		/// leaves 4 and sends nothing, while adding LOCKED gives 5 and sends it.
		/// </summary>
		public void AddOptionIcon(OptionIcon icon)
		{
			ushort orgFlags = _optionIconFlags;

			switch (icon)
			{
				case OptionIcon.BLOWOUT_OFF:
					_optionIconFlags |= 2;
					break;

				case OptionIcon.MIX:
					_optionIconFlags |= 4;
					break;

				case OptionIcon.VOL_SEQ:
					_optionIconFlags |= 16;
					break;

				case OptionIcon.AUTO_PACE:
					_optionIconFlags |= 8;
					break;	

				case OptionIcon.LOCKED:
					_optionIconFlags |= 1;
					break;
			}

			if (orgFlags != _optionIconFlags)
			{
				SetOptionIcons(_optionIconFlags);
			}
		}

		/// <summary>
		/// An arrow is lit only when its direction is requested and the matching button state in
		/// TerminalSystemData is on; up uses the Asp buttons and down uses the Dsp buttons. For
		/// up=true, down=false with only the left Asp button on, UI_SetSkArrows gets (true, false,
		/// false, false).
		/// </summary>
		public void SetUpDownIndicators(bool up, bool down)
		{
			bool iticLeft = false;
			bool ibofLeft = false;
			bool iticRight = false;
			bool ibofRigt = false;

			if (up)
			{
				if (_tsd.InstLeftAspButtonOn) 
					iticLeft = true;
				if (_tsd.InstRightAspButtonOn)
					iticRight = true;
			}

			if (down)
			{
				if (_tsd.InstLeftDspButtonOn)
					ibofLeft = true;
				if (_tsd.InstRightDspButtonOn)
					ibofRigt = true;
			}

			_uim.UI_SetSkArrows(iticLeft, ibofLeft, iticRight, ibofRigt);
		}

		public void UpdateTimeDataFormat()
		{
			int format = TerminalSystemData.Instance.TimeFormat;

			// TIME_24HR_FORMAT selects 24-hour time; every other value selects 12-hour time.
			if (format == TextSelectors.TIME_24HR_FORMAT)
			{
				_uim.UI_SetTimeDisplayFormat(UIMethods.TIMEDISP_FORMAT.DISP_24HR);
			}
			else
			{
				_uim.UI_SetTimeDisplayFormat(UIMethods.TIMEDISP_FORMAT.DISP_12HR);
			}
		}

		public void Reset()
		{
			ClearPopupIcon();
			SetTitle("");
			SetSubTitle("");
			ClearOptionIcons();
			SetUpDownIndicators(false, false);
			RemoveAllSettingsElements();
		}

		string _lastPopupIconId = "";

		/// <summary>
		/// The prompt is sent only when id differs from the last one shown. ClearPopupIcon resets
		/// the memory so the same id can be shown again, and a null id throws on Equals.
		/// </summary>
		public void DisplayPopupIcon(string id)
		{
			if (id.Equals(_lastPopupIconId))
				return;

			_lastPopupIconId = id;
			_uim.UI_PromptBM(id, 0, 0);
		}

		public void ClearPopupIcon()
		{
			_lastPopupIconId = "";
			_uim.UI_PromptCancel();
		}

		bool _enableDisplayVolume = true;

		/// <summary>
		/// Display for the Volume Display
		/// </summary>
		public bool EnableDisplayVolume
		{
			get { return _enableDisplayVolume; }
			// The setter always sends the state, even when it is unchanged; the initial true is
			// never sent until the property is first set.
			set
			{
				_enableDisplayVolume = value;
				_uim.UI_EnableVolumeDisplay(_enableDisplayVolume);
			}
		}

		public void DisplaySleep()
		{
			_uim.UI_Sleep();
		}

		public void DisplayWakeup()
		{
			_uim.UI_Wakeup();
		}
	}
}
