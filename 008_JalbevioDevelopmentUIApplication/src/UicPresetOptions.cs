/*
 * Lets the user load, save or delete one named preset of a mode through a four-row setup page: the
 * name, then Load, Save and Delete. Invoke records the mode and name before the engine call, and
 * Entry builds the rows with the cursor on Load. Load selects the preset and exits right away.
 * Save opens the text editor, and its result arrives on COMP_REENTER, where an unchanged name asks
 * before overwriting. Delete and overwrite are confirmed through PromptComp callbacks, which only
 * set _exitPending. The exit itself happens on the next COMP_UPDATE.
 */
using System;
using Jalbevio.Development.E4Remote;
using Jalbevio.Development.UIEngine;

namespace Jalbevio.Development.UIApplication
{
    public class UicPresetOptions : UIComponent
    {
        public const string ModuleID = "PresetOptions";

        MainFrame _mf;
        ISetupFrame _sf;
        PresetManager _pmp;
        UicTextEdit _textEdit;
        PromptComp _pc;
        UI_Mode _modeId;
        string _presetName;
        bool _presetLoaded;
        /// <summary>
        /// Set by the confirmation callbacks; the COMP_UPDATE handler performs the exit it asks
        /// for.
        /// </summary>
        bool _exitPending;
        /// <summary>
        /// The name as it was when Save was pressed, compared against the editor's result to detect
        /// an overwrite.
        /// </summary>
        string _saveName;

        //******************************************************************************************
        //  Constructor
        //******************************************************************************************
        public UicPresetOptions() : base(ModuleID)
        {
            _mf  = MainFrame.Instance; 
            _sf = SetupFrame.Instance;
            _pmp = PresetManager.Instance;
        }

        //******************************************************************************************
        // Setup frame callback 
        //******************************************************************************************
        public bool SetupFrameCallback(SetupFrameEvent sfEvent)
        {
            bool exiting = false;
            // Row 0 is the name, and rows 1 to 3 map to Load, Save and Delete. Selecting any other
            // index does nothing.
            int elementNum = _sf.CurrentIndex;

            switch (sfEvent)
            {
                case SetupFrameEvent.SELECT:
                    switch (elementNum)
                    {
                        case 1:
                            SKLoad();
                            break;

                        case 2:
                            SKSave();
                            break;

                        case 3:
                            SKDelete();
                            break;
                    }
                    break;

                case SetupFrameEvent.NAV_DONE:
                    break;
            }
            return exiting;
        }

        //******************************************************************************************
        //******************************************************************************************
        void Exit()
        {
            _uie.Exit();
        }
        //******************************************************************************************
        //******************************************************************************************
        void SKLoad()
        {
            _pmp.SelectPreset((int)_modeId, _presetName);
            // Only this path sets _presetLoaded; the save paths select a preset but leave it
            // false.
            _presetLoaded = true;
            Exit();
        }

        //******************************************************************************************
        //******************************************************************************************
        void SKSave()
        {
            _saveName = _presetName;
            // The editor starts with the current name. Its result is handled in EventHandler when
            // the editor returns with COMP_REENTER.
            _textEdit.InvokePopup(Properties.Resources.PID_MT_PRESET_SAVE, Properties.Resources.PID_LB_Preset_name, _presetName, 8, false);
        }
        //******************************************************************************************
        public bool DeleteConfirmCallback(SoftKey skCode)
        {
            // The left soft key confirms; any other key closes the prompt and keeps the preset.
            if (skCode == SoftKey.LEFT)
            {
                _pmp.DeletePreset((int)_modeId, _presetName);
                _exitPending = true;
            }
            return true;
        }

        //******************************************************************************************
        //******************************************************************************************
        void SKDelete()
        {
            _pc.Invoke(MessageIconType.INFO,
                    Properties.Resources.PID_MT_Delete_Confirm,
                    Properties.Resources.PID_LB_Preset + ":" + _presetName + "\n" + Properties.Resources.PID_MS_Press_DELETE_to_remove_preset_ + " " + Properties.Resources.PID_MS_or_CANCEL_to_keep,
                    0, 0,
                    DeleteConfirmCallback,
                    Properties.Resources.PID_SK_DELETE, Properties.Resources.PID_SK_CANCEL);
        }

        //******************************************************************************************
        public bool OverwriteConfirmCallack(SoftKey skCode)
        {
            if (skCode == SoftKey.LEFT)
            {
                // Overwrites the existing preset under the same name, then makes it the selected
                // one.
                _pmp.SavePreset((int)_modeId, _presetName);
                _pmp.SelectPreset((int)_modeId, _presetName);
                _mf.PlaySound(TermSound.SUCCESS);
                _exitPending = true;
            }

            return true;

        }

        //******************************************************************************************
        void ConfirmOverwrite()
        {
            _pc.Invoke(MessageIconType.WARNING,
                   Properties.Resources.PID_MT_SAVE_CONFIRM,
                   Properties.Resources.PID_MS_Press_SAVE_to_write_to_existing_preset_ + " " + _presetName + ".",
                   0, 0,
                   OverwriteConfirmCallack,
                   Properties.Resources.PID_SK_SAVE, Properties.Resources.PID_SK_CANCEL);
        }

        //******************************************************************************************
        void ConfirmNoSpace()
        {
            // Passes no callback and an empty left key label, so closing this prompt just returns
            // to the page.
            _pc.Invoke(MessageIconType.WARNING,
                   Properties.Resources.PID_MT_PRESET_SAVE,
                   "The preset database is full.\nDelete an unused preset before saving a new one.",
                   0, 0,
                   null,
                   "",
                   Properties.Resources.PID_SK_CONTINUE);
        }


        //******************************************************************************************
        //  Parent defines the screen title and SK functions.
        //******************************************************************************************
        protected override void Setup()
        {
            base.Setup();

            // Set Menu Title
            _mf.Subtitle = Properties. Resources.PID_LB_Preset_Options;

            _mf.SetSoftKey(SoftKey.LEFT, Properties.Resources.PID_SK_BACK, Exit, true);
            _mf.ClearSoftKey(SoftKey.RIGHT);
            _sf.ShowFrame();

        }

        //******************************************************************************************
        //******************************************************************************************
        void Entry()
        {
            // Components are looked up on each entry, and both flags are cleared so nothing from
            // an earlier visit carries over.
            _pc = (PromptComp)_uie.GetComponentById("PromptComp");

            _presetLoaded = false;
            _exitPending = false;

            _textEdit = (UicTextEdit) _uie.GetComponentById("TextEdit");

            Setup();

            _sf.Reset();
            _sf.SetEventListener(SetupFrameCallback);
            _sf.DefaultDispMode = SetupDispMode.SELECTABLE;
            _sf.AddElement(new SetupElementDef(Properties.Resources.PID_LB_Preset, Properties.Resources.PID_LB_Name, _presetName, FormatCode.TEXT, null));
            _sf.AddElement(new SetupElementDef("", "", Properties.Resources.PID_SK_LOAD, FormatCode.TEXT, null));
            _sf.AddElement(new SetupElementDef("", "", Properties.Resources.PID_SK_SAVE,FormatCode.TEXT, null));
            _sf.AddElement(new SetupElementDef("", "", Properties.Resources.PID_SK_DELETE,FormatCode.TEXT, null));
            // The cursor starts on Load; row 0 only shows the name, in active mode.
            _sf.FirstIndex = 1;
            _sf.CurrentIndex = 1;
            _sf.SetElementMode(0, SetupDispMode.ACTIVE);
        }

        //******************************************************************************************
        //  
        //******************************************************************************************
        void Reentry()
        {
            // Rows are not rebuilt here; only the title and soft keys are restored.
            Setup();
        }


        //******************************************************************************************
        public override bool EventHandler(UIEvent uiEvent)
        {
            bool consumed = false;

            switch (uiEvent.EventCode)
            {
                case UIEventCode.COMP_ENTER:
                     Entry();
                     break;

                case UIEventCode.COMP_REENTER:
                    if (uiEvent.EventReference == _textEdit)
                    {
                        // Nothing happens for a cancelled edit or an empty name. An unchanged name
                        // asks to overwrite. A new name is saved and selected, or triggers the
                        // full-database warning when SavePreset returns false. Reentry then runs
                        // in every case.
                        if (!_textEdit.EditCanceled())
                        {
                            string skey = _textEdit.GetResult();
                            if (!string.IsNullOrEmpty(skey))
                            {
                                // An ordinal, case-sensitive comparison, so "Run1" against "run1"
                                // counts as a new name and skips the overwrite prompt.
                                if (skey.Equals(_saveName))
                                {
                                    ConfirmOverwrite();
                                }
                                else if (_pmp.SavePreset((int)_modeId, skey))
                                {
                                    _mf.PlaySound(TermSound.SUCCESS);
                                    _pmp.SelectPreset((int)_modeId, skey);
                                    Exit();
                                }
                                else
                                {
                                    ConfirmNoSpace();
                                }
                            }
                        }
                    }
                   
                    Reentry();
                    break;

                case UIEventCode.COMP_UPDATE:
                    // Performs the exit requested by a confirmation callback.
                    if (_exitPending)
                    {
                        Exit();
                    }
                    break;

                default:
                    consumed = _sf.EventHandler(uiEvent);
                    break;
            }

            return consumed;
        }

        //******************************************************************************************
        //  PUBLIC FUNCTIONS
        //******************************************************************************************
        public void Invoke(UI_Mode modeId, string presetName)
        {
            // Stored before Call, because Entry and the action handlers read them.
            _modeId = modeId;
            _presetName = presetName;

            _uie.Call(_id);
        }

        //******************************************************************************************
        public bool PresetLoaded()
        {
            return _presetLoaded;
        }
    }
}
