/*
 * Lets the user pick a preset for the current mode or create a new one. Invoke stores the mode and
 * calls this component. On COMP_ENTER it looks up the prompt, options and text-edit components and
 * builds the list of preset names from PresetManager. Picking a name passes it to the preset
 * options component; if that component returns with a preset loaded, the flag is set and this
 * component exits so its caller can read PresetLoaded. The New soft key opens a name editor, and
 * its result is either saved and selected or, for a duplicate name, answered with a warning that
 * reopens the editor.
 */
using Jalbevio.Development.E4Remote;
using Jalbevio.Development.UIEngine;
using System;

namespace Jalbevio.Development.UIApplication
{
	internal class UicPresets : UIComponent
	{
		public const string ModuleID = "Presets";

		/// <summary>
		/// Same value as the row limit that LoadFileList loops to.
		/// </summary>
		private const int FILE_LIST_SIZE = 30;

		private MainFrame _mf;

		private SetupListFrame _flf;

		private PresetManager _pmp;

		private UicTextEdit _textEdit;

		private PromptComp _pc;

		private UI_Mode _modeId;

		private UicPresetOptions _presetOptions;

		/// <summary>
		/// Set only when the options component reports a loaded preset; Entry clears it again on
		/// each fresh call.
		/// </summary>
		private bool _presetLoaded;

		private int _firstItem;

		private int _presetCount;

		private string[] _names;

		public UicPresets() : base("Presets")
		{
			this._mf = MainFrame.Instance;
			this._flf = SetupListFrame.Instance;
			this._pmp = PresetManager.Instance;
		}

		private void Exit()
		{
			this._uie.Exit();
		}

		private void SKSelect()
		{
			// Only a non-empty value string is passed on, so a row without a name does nothing.
			string valueStr = this._flf.GetCurrentElement()._valueStr;
			if (valueStr.Length > 0)
			{
				this._presetOptions.Invoke(this._modeId, valueStr);
			}
		}

		private void SK_NewPreset()
		{
			// Opens an empty name editor; its result comes back later as a COMP_REENTER from the
			// text-edit component.
			this._textEdit.InvokePopup(Properties.Resources.PID_LB_NEW_PRESET, Properties.Resources.PID_LB_Preset_name, "", 8, false);
		}

		public bool FileListFrameCallback(SetupFrameEvent sfEvent)
		{
			bool result = false;
			if (sfEvent == SetupFrameEvent.SELECT)
			{
				this.SKSelect();
			}

			return result;
		}

		protected override void Setup()
		{
			base.Setup();
			this._mf.Subtitle = Properties.Resources.PID_ST_Preset_Select.ToUpper();
			this._mf.SetSoftKey(SoftKey.LEFT, Properties.Resources.PID_SK_BACK, new SoftKeyHandler(this.Exit), true);
			// The New key is offered only while PresetManager allows another preset for this mode;
			// otherwise the right soft key is cleared.
			if (this._pmp.CanAddPreset((int)this._modeId))
			{
				this._mf.SetSoftKey(SoftKey.RIGHT, Properties.Resources.PID_SK_NEW_PRESET, new SoftKeyHandler(this.SK_NewPreset), true);
			}

			else
			{
				this._mf.ClearSoftKey(SoftKey.RIGHT);
			}

			this._flf.Reset();
			this._flf.SetEventListener(new SetupFrameEventListener(this.FileListFrameCallback));
			// Fills _names starting at index 0 and returns the count used to build the rows.
			this._presetCount = this._pmp.GetModePresets((int)this._modeId, out this._names, 0);
			this._firstItem = 0;
			int i = 0;
			while (i < this._presetCount)
			{
				this._flf.AddElement(new SetupElementDef("", "", this._names[i], FormatCode.TEXT, null));
				i++;
			}

			// LoadFileList clears the rows added above and adds up to 30 names from _firstItem, so
			// with 45 presets only names 0 to 29 are listed.
			this.LoadFileList(this._firstItem);
			this._flf.CurrentIndex = -1;
			this._flf.ShowFrame();
		}

		private void LoadFileList(int firstItem)
		{
			this._flf.Clear();
			int i = 0;
			while (i < 30)
			{
				if (i + firstItem < this._names.Length)
				{
					this._flf.AddElement(new SetupElementDef("", "", this._names[i + firstItem], FormatCode.TEXT, null));
				}

				i++;
			}
		}

		private void Entry()
		{
			this._presetLoaded = false;
			this._pc = (PromptComp)this._uie.GetComponentById("PromptComp");
			this._presetOptions = (UicPresetOptions)this._uie.GetComponentById("PresetOptions");
			this._textEdit = (UicTextEdit)this._uie.GetComponentById("TextEdit");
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
			if (eventCode != UIEventCode.COMP_ENTER)
			{
				if (eventCode != UIEventCode.COMP_REENTER)
				{
					result = this._flf.EventHandler(uiEvent);
				}

				else
				{
					// A load is reported only by the options component this one called, so the
					// flag is set and the chooser closes at once.
					if (uiEvent.EventReference == this._presetOptions && this._presetOptions.PresetLoaded())
					{
						this._presetLoaded = true;
						this.Exit();
					}

					else
					{
						if (uiEvent.EventReference == this._textEdit && !this._textEdit.EditCanceled())
						{
							string presetName = this._textEdit.GetResult();
							// An empty name skips the save but still rebuilds the list below.
							if (!string.IsNullOrEmpty(presetName))
							{
								if (this._pmp.PresetExists((int)this._modeId, presetName))
								{
									// The return from this warning arrives as a reentry from _pc,
									// which reopens the name editor, so the user keeps retrying
									// until they give a new name or cancel.
									this._pc.InvokeContinue(MessageIconType.WARNING, Properties.Resources.PID_LB_NEW_PRESET, Properties.Resources.PID_MS_The_preset_name__ + " " + presetName + " " + Properties.Resources.PID_MS_already_exists_Please_enter, 0, 0, null);
								}

								else
								{
									this._pmp.SavePreset((int)this._modeId, presetName);
									this._pmp.SelectPreset((int)this._modeId, presetName);
								}
							}

							this.Reentry();
						}

						else
						{
							if (uiEvent.EventReference == this._pc)
							{
								this._textEdit.InvokePopup(Properties.Resources.PID_LB_NEW_PRESET, Properties.Resources.PID_LB_Preset_name, "", 8, false);
							}

							else
							{
								// Any other return, including a canceled edit, just rebuilds the
								// list.
								this.Reentry();
							}
						}
					}
				}
			}

			else
			{
				this.Entry();
			}

			return result;
		}

		public bool PresetLoaded()
		{
			return this._presetLoaded;
		}

		public void Invoke(UI_Mode modeId)
		{
			this._modeId = modeId;
			this._uie.Call(this._id);
		}
	}
}
