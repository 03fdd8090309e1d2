/*
 * Runs the settings page on the shared pipette frame and sends each selected row to an editor
 * component. Entry saves the main frame's up/down, setup and tip-action button states and disables
 * them; Exit writes the saved states back, so the two must stay paired. A selected row opens the
 * array editor or the single-value editor, depending on its edit type. When the editor returns,
 * Reentry calls the done callback and then either exits or, if the editor ended by selecting
 * another row, moves to that row and reopens its editor. Invoke, Restart and SelectElement decide
 * which row is current on the next entry.
 */
using Jalbevio.Development.UIEngine;
using System;

namespace Jalbevio.Development.UIApplication
{
	public class UicSettings : UIComponent
	{
		public const string ModuleID = "Settings";

		private PipetteFrame _pf;

		private MainFrame _mf;

		private EditComp _editComp;

		private ArrayEditComp _arrayEditComp;

		private SettingsEditDoneCallback _edc;

		private int _lastSelected;

		private int _lastActive;

		private EditDefBase _lastEditDef;

		private string _saveTitle;

		/// <summary>
		/// True so that the first Invoke starts from the frame's first row; Restart sets it again.
		/// </summary>
		private bool _restartSeq = true;

		/// <summary>
		/// When set, Entry queues a priority ELEMENT_SELECT for the current row so its editor opens
		/// without a key press; the flag is cleared as soon as it is used.
		/// </summary>
		private bool _autoActivate;

		private bool _upSave;

		private bool _downSave;

		private bool _setupSave;

		private bool _tipActionSave;

		private RemoteDisplayProxy _rdp;

		public UicSettings() : base("Settings")
		{
			this._pf = PipetteFrame.Instance;
			this._mf = MainFrame.Instance;
			this._rdp = RemoteDisplayProxy.Instance;
		}

		private void Exit()
		{
			this._pf.DefaultDispMode = SetupDispMode.VIEW;
			// Remembered so that a later Entry with no explicit selection returns to this row.
			this._lastActive = this._pf.CurrentIndex;
			this._pf.CurrentIndex = -1;
			this._pf.SetEventListener(null);
			this._pf.DefaultDispMode = SetupDispMode.VIEW;
			this._mf.SetUpDownButtonEnable(this._upSave, this._downSave);
			this._mf.SetupButtonEnabled = this._setupSave;
			this._mf.TipActionEnabled = this._tipActionSave;
			this._uie.Exit();
		}

		private void SKHelp()
		{
		}

		protected override void Setup()
		{
			base.Setup();
			this._mf.Subtitle = Properties.Resources.PID_ST_SETTINGS;
			this._mf.SetSoftKey(SoftKey.LEFT, Properties.Resources.PID_SK_DONE, new SoftKeyHandler(this.Exit), true);
			this._mf.SetSoftKey(SoftKey.RIGHT, Properties.Resources.PID_SK_HELP, new SoftKeyHandler(this.SKHelp), true);
			this._mf.ModeFlash = false;
			this._pf.ShowFrame();
		}

		public bool SetupFrameCallback(SetupFrameEvent sfEvent)
		{
			bool result = false;
			if (sfEvent == SetupFrameEvent.SELECT)
			{
				SetupElementDef currentElement = this._pf.GetCurrentElement();
				this._lastSelected = this._pf.CurrentIndex;
				if (currentElement != null)
				{
					this._lastEditDef = currentElement._editDef;
					// The row is marked ACTIVE before an editor opens; a row without an edit
					// definition is still marked, but the callback returns false.
					this._pf.SetElementMode(this._lastSelected, SetupDispMode.ACTIVE);
					if (this._lastEditDef != null)
					{
						if (this._lastEditDef._editType == EditType.ARRAY)
						{
							this._arrayEditComp.Invoke((EditDefArray)this._lastEditDef);
						}

						else
						{
							this._editComp.Invoke(currentElement, this._lastSelected);
						}

						result = true;
					}
				}
			}

			return result;
		}

		private void Entry()
		{
			this._upSave = this._mf.GetUpButtonEnabled();
			this._downSave = this._mf.GetDownButtonEnabled();
			this._setupSave = this._mf.SetupButtonEnabled;
			this._tipActionSave = this._mf.TipActionEnabled;
			this._mf.SetUpDownButtonEnable(false, false);
			this._mf.EnableFunctionButtons(false);
			this._rdp.DisplayPopupIcon("settings");
			this._editComp = (EditComp)this._uie.GetComponentById("EditComp");
			this._arrayEditComp = (ArrayEditComp)this._uie.GetComponentById("ArrayEditComp");
			this.Setup();
			this._pf.DefaultDispMode = SetupDispMode.SELECTABLE;
			this._pf.SetEventListener(new SetupFrameEventListener(this.SetupFrameCallback));
			// A negative _lastSelected falls back to the last active row; for example, after
			// Restart and Invoke, _lastSelected is -1 and _lastActive holds the frame's first
			// index.
			this._pf.CurrentIndex = ((this._lastSelected < 0) ? this._lastActive : this._lastSelected);
			if (this._autoActivate)
			{
				this._autoActivate = false;
				this._uie.QueuePriorityEvent(new UIEvent(UIEventCode.ELEMENT_SELECT, this._pf.CurrentIndex));
			}
		}

		private void Reentry(bool editDone, bool arrayEditDone)
		{
			this.Setup();
			// Puts back the title that Invoke saved from the main frame.
			this._mf.Title = this._saveTitle;
			if (editDone)
			{
				if (this._edc != null)
				{
					this._edc(this._pf.GetCurrentElement());
				}
				if (!arrayEditDone)
				{
					UIEvent uiEvent = this._editComp.LastEditEvent();
					// The editor's last event shows whether it ended by selecting another row; for
					// ELEMENT_SELECT, EventReference holds that row's index.
					if (uiEvent.EventCode == UIEventCode.ELEMENT_SELECT && (int)uiEvent.EventReference != this._pf.CurrentIndex)
					{
						this._pf.CurrentIndex = (int)uiEvent.EventReference;
						this._lastSelected = this._pf.CurrentIndex;
						this._autoActivate = true;
						// The saved button states are written back before Entry so that Entry
						// saves the original states again, not the disabled ones.
						this._mf.SetUpDownButtonEnable(this._upSave, this._downSave);
						this._mf.SetupButtonEnabled = this._setupSave;
						this._mf.TipActionEnabled = this._tipActionSave;
						this.Entry();
						return;
					}
					// An edit that ends on the same row, or with any other event, leaves the page.
					this.Exit();
				}
				else
				{
					this.Exit();
				}
			}
		}

		public override bool EventHandler(UIEvent uiEvent)
		{
			// Every event is reported as handled, including those passed on to the frame.
			bool result = true;
			UIEventCode eventCode = uiEvent.EventCode;
			if (eventCode != UIEventCode.COMP_ENTER)
			{
				if (eventCode != UIEventCode.COMP_REENTER)
				{
					if (eventCode != UIEventCode.COMP_EXIT)
					{
						this._pf.EventHandler(uiEvent);
					}

					else
					{
						// Clears the popup icon that Entry showed.
						this._rdp.ClearPopupIcon();
					}
				}

				else
				{
					if (uiEvent.EventReference == this._editComp)
					{
						this.Reentry(true, false);
					}

					else
					{
						if (uiEvent.EventReference == this._arrayEditComp)
						{
							this.Reentry(true, true);
						}

						else
						{
							// Returns from other components only redraw the page and do not exit.
							this.Reentry(false, false);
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

		public void Restart()
		{
			this._restartSeq = true;
		}

		public void SelectElement(int index, bool autoActivate)
		{
			// An index outside the frame's range is ignored, and the previous selection and
			// auto-activate setting stay as they were.
			if (index >= this._pf.FirstIndex && index <= this._pf.LastIndex)
			{
				this._lastSelected = index;
				this._autoActivate = autoActivate;
			}
		}

		public void Invoke(SettingsEditDoneCallback edc)
		{
			this._edc = edc;
			if (this._restartSeq)
			{
				this._lastSelected = -1;
				this._lastActive = this._pf.FirstIndex;
				this._restartSeq = false;
			}
			this._saveTitle = this._mf.Title;
			this._uie.Call(this._id);
		}

		public void SetMixSaveReference(LocalDataReference<ushort> mixSaveRef)
		{
			// Looked up on each call rather than read from the field, so this works before Entry
			// has stored _arrayEditComp.
			ArrayEditComp arrayEditComp = (ArrayEditComp)this._uie.GetComponentById("ArrayEditComp");
			arrayEditComp.SetMixSaveReference(mixSaveRef);
		}
	}
}
