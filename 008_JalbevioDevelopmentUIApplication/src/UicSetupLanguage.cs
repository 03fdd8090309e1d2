/*
 * Shows the six application languages, marks the current one with a check and switches language
 * when a row is picked. Setup reads each name while its own code is the app language, adds one row
 * per name in code order and marks the row whose index equals the user's language code. On SELECT
 * the check moves from the old row to the new one, the row index is stored as the user's language
 * code, the app language is switched and the labels are redrawn. If an admin is active, the
 * selection also becomes the system default.
 */
using Jalbevio.Development.UIEngine;
using System;

namespace Jalbevio.Development.UIApplication
{
	public class UicSetupLanguage : UIComponent
	{
		public const string ModuleID = "SetupLanguage";

		private MainFrame _mf;

		private SetupListFrame _slf;

		private TerminalSettings _ts;

		private TerminalUserData _tud;

		private TerminalSystemData _tsd;

		private SetupElementDef _selectedElement;

		private int _selectedIndex;

		/// <summary>
		/// Placeholders only; LoadLanguageNames replaces every entry on each Setup. An entry's
		/// index in this array is its language code.
		/// </summary>
		private string[] langNames = new string[]
		{
			"English",
			"German",
			"Spanish",
			"French",
			"Chinese",
			"Japanese"
		};

		public UicSetupLanguage() : base("SetupLanguage")
		{
			this._mf = MainFrame.Instance;
			this._slf = SetupListFrame.Instance;
			this._ts = TerminalSettings.Instance;
			this._tud = TerminalUserData.Instance;
			this._tsd = TerminalSystemData.Instance;
		}

		private void SKExit()
		{
			this._uie.Exit();
		}

		private void LoadLanguageNames()
		{
			// Each name is read just after the app language is switched to its code. The user's
			// own code is set again last, so the rest of the screen stays in that language.
			checked
			{
				uint languageCode = this._tud.LanguageCode;
				this._ts.SetAppLanguage(0u);
				this.langNames[0] = Properties.Resources.PID_OP_English;
				this._ts.SetAppLanguage(1u);
				this.langNames[1] = Properties.Resources.PID_OP_German;
				this._ts.SetAppLanguage(2u);
				this.langNames[2] = Properties.Resources.PID_OP_Spanish;
				this._ts.SetAppLanguage(3u);
				this.langNames[3] = Properties.Resources.PID_OP_French;
				this._ts.SetAppLanguage(4u);
				this.langNames[4] = Properties.Resources.PID_OP_Chinese;
				this._ts.SetAppLanguage(5u);
				this.langNames[5] = Properties.Resources.PID_OP_Japanese;
				this._ts.SetAppLanguage(languageCode);
			}
		}

		public bool SetupFrameCallback(SetupFrameEvent sfEvent)
		{
			bool result = false;
			if (sfEvent != SetupFrameEvent.SELECT)
			{
				if (sfEvent == SetupFrameEvent.NAV_DONE)
				{
				}
			}

			else
			{
				// Writing the plain name back removes the check from the previously selected row
				// before the new row is read.
				this._selectedElement.DataObjectValue = this.langNames[this._selectedIndex];
				this._slf.DisplayData(this._selectedElement);
				this._selectedIndex = this._slf.CurrentIndex;
				this._selectedElement = this._slf.GetCurrentElement();
				this._selectedElement.DataObjectValue = "✓ " + this.langNames[this._selectedIndex];
				this._slf.DisplayData(this._selectedElement);
				// Reset to -1 after the check is drawn, as Setup also does.
				this._slf.CurrentIndex = -1;
				// The row index is the language code; for example, row index 3 stores 3, which is
				// French in langNames order.
				this._tud.LanguageCode = (byte)this._selectedIndex;
				this._tud.UpdateAll();
				this._ts.SetAppLanguage(this._tud.LanguageCode);
				if (UserManager.Instance.AdminActive())
				{
					TerminalSystemData.Instance.DefaultLanguageCode = this._tud.LanguageCode;
					TerminalSystemData.Instance.UpdateAll();
				}
				// Redraws the title and soft key, which now read their text under the new app
				// language.
				this.SetupLabeling();
			}

			return result;
		}

		private void SetupLabeling()
		{
			this._slf.SetTitle(Properties.Resources.PID_MT_LANGUAGE_SETUP);
			this._mf.SetSoftKey(SoftKey.LEFT, Properties.Resources.PID_SK_DONE, new SoftKeyHandler(this.SKExit), true);
		}

		protected override void Setup()
		{
			base.Setup();
			this.SetupLabeling();
			this._mf.ClearSoftKey(SoftKey.RIGHT);
			this.LoadLanguageNames();
			this._slf.Reset();
			this._slf.AddElement(new SetupElementDef("", "", this.langNames[0], FormatCode.TEXT, null));
			this._slf.AddElement(new SetupElementDef("", "", this.langNames[1], FormatCode.TEXT, null));
			this._slf.AddElement(new SetupElementDef("", "", this.langNames[2], FormatCode.TEXT, null));
			this._slf.AddElement(new SetupElementDef("", "", this.langNames[3], FormatCode.TEXT, null));
			this._slf.AddElement(new SetupElementDef("", "", this.langNames[4], FormatCode.TEXT, null));
			this._slf.AddElement(new SetupElementDef("", "", this.langNames[5], FormatCode.TEXT, null));
			checked
			{
				// In this checked block, a language code too large for int throws
				// OverflowException instead of wrapping.
				this._slf.CurrentIndex = (int)this._tud.LanguageCode;
				this._selectedIndex = (int)this._tud.LanguageCode;
				this._selectedElement = this._slf.GetCurrentElement();
				this._selectedElement.DataObjectValue = "✓ " + this.langNames[this._selectedIndex];
				this._slf.DisplayData(this._selectedElement);
				this._slf.CurrentIndex = -1;
				this._slf.SetEventListener(new SetupFrameEventListener(this.SetupFrameCallback));
				this._slf.ShowFrame();
			}
		}

		private void Entry()
		{
			// The popup window entered here is left again on COMP_EXIT.
			this._mf.EnterPopupWindow();
			this._slf.ShowFrame();
			this.Setup();
		}

		private void Reentry()
		{
			this.Setup();
		}

		public override bool EventHandler(UIEvent uiEvent)
		{
			bool result = false;
			UIEventCode eventCode = uiEvent.EventCode;
			switch (eventCode)
			{
			case UIEventCode.COMP_ENTER:
				this.Entry();
				break;
			case UIEventCode.COMP_REENTER:
				this.Reentry();
				break;
			case UIEventCode.COMP_EXIT:
				this._mf.HideSplash();
				this._mf.ExitPopupWindow();
				break;
			default:
				// BT_CLOSE leaves the same way as the Done soft key.
				if (eventCode == UIEventCode.BT_CLOSE)
				{
					this.SKExit();
				}

				else
				{
					result = this._slf.EventHandler(uiEvent);
				}

				break;
			}

			return result;
		}
	}
}
