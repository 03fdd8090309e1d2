/*
 * Two UI components share this file. UicNotAvailable shows a warning prompt as soon as it is
 * entered and leaves again once the prompt hands control back. UicOptions builds a setup page from
 * an OptionsDef: only the options whose data references are non-null get a row and help text.
 * Invoke stores the definition and lock flag before the engine call, and COMP_ENTER then runs
 * Entry, which builds the rows and loads the device values into them. Selecting a row opens
 * EditComp or the preset component, or toggles Auto Pace directly. When EditComp returns, the row
 * values are written back to the device, the change callback fires, and the main frame icons are
 * redrawn.
 */
using System;
using Jalbevio.Development.E4Remote;
using Jalbevio.Development.UIEngine;
using Jalbevio.Development.RAP;


namespace Jalbevio.Development.UIApplication
{
    public class UicNotAvailable : UIComponent
    {
        MainFrame _mf;

        public UicNotAvailable()
            : base("NotAvailable")
        {
            _mf = MainFrame.Instance;
        }

        /// <summary>
        /// Entry only raises the prompt. Closing the prompt brings this component back with
        /// COMP_REENTER, and it then exits at once, so it never draws a screen of its own. Every
        /// other event is passed to MainFrame, and MainFrame's result is what gets returned.
        /// </summary>
        public override bool EventHandler(UIEvent uiEvent)
        {
            bool consumed = true;
            switch (uiEvent.EventCode)
            {
                case UIEventCode.COMP_ENTER:
                    // The prompt component is looked up by id on each entry. The cast assumes
                    // "PromptComp" is registered as a PromptComp.
                    PromptComp pc = (PromptComp) _uie.GetComponentById("PromptComp");
                    pc.InvokeContinue(MessageIconType.WARNING,
                                      "Function Not Available",
                                      "This function has not been implemented yet or is not available at this time",
                                      0, 0, null);
                    break;

                case UIEventCode.COMP_REENTER:
                    _uie.Exit();
                    break;

                default:
                    consumed = _mf.EventHandler(uiEvent);
                    break;
            }

            return consumed;
        }
    }

    /// <summary>
    /// Selects which options the Options page offers. A null reference hides that option's row, its
    /// help text and its icon check. The constructor leaves every reference null, so a caller sets
    /// only the ones the device supports.
    /// </summary>
    public class OptionsDef
    {
        public RemoteDataReference<bool> fixedVolOnRef;
        public RemoteDataReference<bool> volSeqOnRef;
        public RemoteDataReference<ushort> autoTenthSecsRef;
        public RemoteDataReference<bool> autoDspOnRef;
        public RemoteDataReference<bool> mixOnRef;
        public RemoteDataReference<bool> ccOnRef;
        public RemoteDataReference<bool> autoBoOnRef;
        public RemoteDataReference<bool> jsBlowoutOnRef;
        /// <summary>
        /// Holds the last non-zero Auto Pace time, so pace can be switched off (0) and later
        /// restored. UpdateOptionsData writes to it without a null check whenever autoTenthSecsRef
        /// is set and the value is above 0.
        /// </summary>
        public LocalDataReference<int> autoTenthSecsSaveRef;
        /// <summary>
        /// When non-null, adds the preset row, which shows this text and opens the presets
        /// component instead of an editor.
        /// </summary>
        public string saveSettingsLabel;
        public UI_Mode mode;
        /// <summary>
        /// When set, it is called with the OptionCode of the current row after a change has been
        /// written to the device.
        /// </summary>
        public OptionChangeCallback ocCallback;

        public OptionsDef()
        {
            fixedVolOnRef = null;
            volSeqOnRef = null;
            autoTenthSecsRef = null;
            mixOnRef = null;
            ccOnRef = null;
            autoBoOnRef = null;
            jsBlowoutOnRef = null;
            saveSettingsLabel = null;
            ocCallback = null;
            autoTenthSecsSaveRef = null;

            // Passed to the presets component when the preset row is selected.
            mode = UI_Mode.CM_BASIC;
        }
    }

    public class UicOptions : UIComponent
    {
        public const string ModuleID = "Options";

        /// <summary>
        /// Rows per page, handed to SetupPageMgr.
        /// </summary>
        const int MAX_ELEMENTS_PER_PAGE = 6;

        /// <summary>
        /// Limits for the Auto Pace editor. Zero is outside this range, so pace is turned off only
        /// through the toggle path in SetupFrameCallback, never through the editor.
        /// </summary>
        const int MIN_PACE_TENTHSECS = 1;
        const int MAX_PACE_TENTHSECS = 300;

        MainFrame _mf;
        SetupFrame _sf;
        EditComp _editComp;
        RemoteDisplayProxy _rdp;
        OptionsDef _optionsDef;
        OptionsDef _lastOD;
        UicPresets _presetsComp;

        int _currentElement;
        OptionCode _currOptionCode;
        /// <summary>
        /// Set only when the presets component returns reporting a load. The caller reads it
        /// through PresetLoaded after this component exits.
        /// </summary>
        bool _presetLoaded;

        SetupPageMgr _spm;
        /// <summary>
        /// Button states captured in Entry before they are disabled, and restored in Exit.
        /// </summary>
        bool _upSave;
        bool _downSave;
        bool _funcSave;

        HelpPage _helpPage;


        //******************************************************************************************
        //  Main Setup frame definition elements used to create the display
        //******************************************************************************************
        SetupElementDef fixedVolOnSE;
        /// <summary>
        /// Row definitions are recreated by ConfigureOptionsPages only for options that are
        /// present. Every method that touches one is guarded by the same null check on its
        /// reference. ssSE and autoDspOnSE are also compared by reference in SetupFrameCallback to
        /// recognise the selected row.
        /// </summary>
        SetupElementDef volSeqOnSE;
        SetupElementDef autoDspOnSE;
        SetupElementDef mixOnSE;
        SetupElementDef ccOnSE;
        SetupElementDef autoBoOnSE;
        SetupElementDef jsBlowoutOnSE;
        SetupElementDef ssSE;

        //******************************************************************************************
        //******************************************************************************************
        
        EditDefBase _lastEditDef;


        //******************************************************************************************
        //  Constructor
        //******************************************************************************************
        public UicOptions() : base(ModuleID)
        {
            _mf = MainFrame.Instance;
            _sf = SetupFrame.Instance;
            _spm = new SetupPageMgr(MAX_ELEMENTS_PER_PAGE, "PID_ST_OPTIONS");

            // Done in the constructor, so it happens once when the component is created, not on
            // each entry.
            _mf.EnableRightSKGraphic();

            _rdp = RemoteDisplayProxy.Instance;
        }

        protected override object GetHelpPage()
        {
            // Returns the help page built by the latest Entry; it is null before the first entry.
            return _helpPage;
        }

        //******************************************************************************************
        //  Setup the top row icons associated with each Option that is active.
        //******************************************************************************************
        public void UpdateMainFrameIcons(OptionsDef optionsDef)
        {
            // Rebuilds the icon row from scratch, reading the device values directly rather than
            // the row values. Blowout shows an icon when its setting is off, the reverse of the
            // other options. When autoBoOn and jsBlowoutOn are both off, BLOWOUT_OFF is added
            // twice.
            _mf.ClearOptionIcons();

            if (optionsDef.volSeqOnRef != null && optionsDef.volSeqOnRef.ReadValue())
            {
                _mf.AddOptionIcon(OptionIcon.VOL_SEQ);
            }

            // Auto Pace counts as on for any non-zero time, e.g. 15 adds the icon and 0 does not.
            if (optionsDef.autoTenthSecsRef != null && optionsDef.autoTenthSecsRef.ReadValue() > 0)
            {
                _mf.AddOptionIcon(OptionIcon.AUTO_PACE);
            }

            if (optionsDef.mixOnRef != null && optionsDef.mixOnRef.ReadValue())
            {
                _mf.AddOptionIcon(OptionIcon.MIX);
            }

            if (optionsDef.autoBoOnRef != null && ! optionsDef.autoBoOnRef.ReadValue())
            {
                _mf.AddOptionIcon(OptionIcon.BLOWOUT_OFF);
            }

            if (optionsDef.jsBlowoutOnRef != null && !optionsDef.jsBlowoutOnRef.ReadValue())
            {
                _mf.AddOptionIcon(OptionIcon.BLOWOUT_OFF);
            }
        }

        //******************************************************************************************
        void SKHelp()
        {
        }
        
        //******************************************************************************************
        //  Update device data from data from elements in the setup page.
        //******************************************************************************************
        void UpdateOptionsData()
        {
            // Copies row values back to the device. The unboxing casts need the exact type the row
            // holds: RefreshOptionsData stores bool for toggles and ushort for pace, so any other
            // boxed type throws InvalidCastException.
            if (_optionsDef.fixedVolOnRef != null)
            {
                _optionsDef.fixedVolOnRef.WriteValue((bool)fixedVolOnSE.DataObjectValue);
            }

            if (_optionsDef.volSeqOnRef != null) 
            {
                _optionsDef.volSeqOnRef.WriteValue((bool)volSeqOnSE.DataObjectValue);
            }

            if (_optionsDef.autoTenthSecsRef != null)
            {
                _optionsDef.autoTenthSecsRef.WriteValue((ushort) autoDspOnSE.DataObjectValue);
                // Only a non-zero pace is remembered. For example, writing 25 updates both
                // references, while writing 0 updates just autoTenthSecsRef, so the saved value
                // stays 25.
                if ((ushort) autoDspOnSE.DataObjectValue > 0)
                {
                    _optionsDef.autoTenthSecsSaveRef.WriteValue((ushort)autoDspOnSE.DataObjectValue);
                }
            }

            if (_optionsDef.mixOnRef != null)
            {
                _optionsDef.mixOnRef.WriteValue((bool)mixOnSE.DataObjectValue);
            }

            if (_optionsDef.ccOnRef != null)
            {
                _optionsDef.ccOnRef.WriteValue((bool)ccOnSE.DataObjectValue);
            }

            if (_optionsDef.autoBoOnRef != null)
            {
                _optionsDef.autoBoOnRef.WriteValue((bool)autoBoOnSE.DataObjectValue);
            }

            if (_optionsDef.jsBlowoutOnRef != null)
            {
                _optionsDef.jsBlowoutOnRef.WriteValue((bool)jsBlowoutOnSE.DataObjectValue);
            }
        }

        //******************************************************************************************
        //  Read device data and setup each call element with the proper value.
        //******************************************************************************************
        void RefreshOptionsData()
        {
            // Reverse direction: loads current device values into the rows. The preset row is
            // skipped because it shows fixed text.
            if (_optionsDef.fixedVolOnRef != null)
            {
                fixedVolOnSE.DataObjectValue = _optionsDef.fixedVolOnRef.ReadValue();
            }

            if (_optionsDef.volSeqOnRef != null)
            {
                volSeqOnSE.DataObjectValue = _optionsDef.volSeqOnRef.ReadValue();
            }

            if (_optionsDef.autoTenthSecsRef != null)
            {
                autoDspOnSE.DataObjectValue = _optionsDef.autoTenthSecsRef.ReadValue();
            }

            if (_optionsDef.mixOnRef != null)
            {
                mixOnSE.DataObjectValue = _optionsDef.mixOnRef.ReadValue();
            }

            if (_optionsDef.ccOnRef != null)
            {
                ccOnSE.DataObjectValue = _optionsDef.ccOnRef.ReadValue();
            }

            if (_optionsDef.autoBoOnRef != null)
            {
                autoBoOnSE.DataObjectValue = _optionsDef.autoBoOnRef.ReadValue();
            }

            if (_optionsDef.jsBlowoutOnRef != null)
            {
                jsBlowoutOnSE.DataObjectValue = _optionsDef.jsBlowoutOnRef.ReadValue();
            }
        }

        //******************************************************************************************
        //******************************************************************************************
        void ConfigureOptionsPages()
        {
            // Rebuilds the rows and the help text together, so the order of the blocks below is
            // the order of rows and help entries. _helpPage must already exist; Entry creates a
            // new one first, otherwise the help would be appended to the previous entry's text.
            _spm.ClearPageDefs();
            // Placeholder initial value for every row; the closing RefreshOptionsData replaces it
            // with the device values.
            bool defval = false;

            // A locked page is view only. EventHandler also forwards only scroll keys to the frame
            // while locked.
            if (!IsLocked)
            {
                _spm.SetDefaultDispMode(SetupDispMode.SELECTABLE);
            }
            else
            {
                _spm.SetDefaultDispMode(SetupDispMode.VIEW);
            }

            // Fixed Volume
            if (_optionsDef.fixedVolOnRef != null)
            {
                EditDefBoolean fixedVolOnED = new EditDefBoolean();
                fixedVolOnSE = new SetupElementDef(Properties.Resources.PID_LB_Fixed_Volume_1,
                                                    Properties.Resources.PID_LB_Fixed_Volume_2,
                                                    defval, FormatCode.BOOLEAN, fixedVolOnED);
                _spm.AddElement(fixedVolOnSE, OptionCode.OPTION_FV, false);

                _helpPage.AddBoldContent(Properties.Resources.PID_HE_Fixed_Volume);
                _helpPage.AddBulletContent(Properties.Resources.PID_HE_On_allows_one_of_);
                _helpPage.AddBulletContent(Properties.Resources.PID_HE_Volumes_are_set_in_o);
                _helpPage.AddBulletContent(Properties.Resources.PID_HE_Off_defaults_to_s);
            }

            // Volume Seq
            if (_optionsDef.volSeqOnRef != null)
            {
                EditDefBoolean volSeqOnED = new EditDefBoolean();
                volSeqOnSE = new SetupElementDef(Properties.Resources.PID_LB_Volume_Sequencing_1,
                                                    Properties.Resources.PID_LB_Volume_Sequencing_2,
                                                    defval, FormatCode.BOOLEAN, volSeqOnED);
                _spm.AddElement(volSeqOnSE, OptionCode.OPTION_VS, false);

                _helpPage.AddBoldContent(Properties.Resources.PID_HE_Volume_Sequencing);
                _helpPage.AddBulletContent(Properties.Resources.PID_HE_On_allows_up_to_1);
                _helpPage.AddBulletContent(Properties.Resources.PID_HE_Volumes_are_set_in_o);
                _helpPage.AddBulletContent(Properties.Resources.PID_HE_Off_defaults_to_s);
                _helpPage.AddBulletContent(Properties.Resources.PID_HE_If__b_On___b_Vol__b_);
            }

            // Auto Dispense (Auto Pace)
            if (_optionsDef.autoTenthSecsRef != null && _optionsDef.autoTenthSecsSaveRef != null)
            {
                ushort autoTenthsTime = _optionsDef.autoTenthSecsRef.ReadValue();
                // If pace is on, it is reset to the saved time before the row is built. For
                // example, current 15 and saved 25 gives 25 on the device; a current value of 0
                // stays off.
                if (autoTenthsTime != 0)
                {
                    ushort lastSavedTime = (ushort) _optionsDef.autoTenthSecsSaveRef.ReadValue();
                    _optionsDef.autoTenthSecsRef.WriteValue(lastSavedTime);
                }

                EditDefFixedPtText autoDspOnED = new EditDefFixedPtText(MIN_PACE_TENTHSECS, 
                                                                        MAX_PACE_TENTHSECS, 
                                                                        1,
                                                                        1, 
                                                                        10, 
                                                                        FormatCode.AUTO_TSECS_NU);
                autoDspOnSE = new SetupElementDef(Properties.Resources.PID_LB_Auto_Pace_1,
                                                    Properties.Resources.PID_LB_Auto_Pace_2,
                                                    defval, FormatCode.AUTO_TSECS, autoDspOnED);
                _spm.AddElement(autoDspOnSE, OptionCode.OPTION_AD, false);

                _helpPage.AddBoldContent(Properties.Resources.PID_HE_Auto_Pace);
                _helpPage.AddBulletContent(Properties.Resources.PID_HE_Provides_timed_auto_);
                _helpPage.AddBulletContent(Properties.Resources.PID_HE_If_time_set___b_Auto);
            }

            // Mix 
            if (_optionsDef.mixOnRef != null)
            {
                EditDefBoolean mixOnED = new EditDefBoolean();
                // Mix uses a single label line, so its second line is empty.
                mixOnSE = new SetupElementDef(Properties.Resources.PID_LB_Mix,
                                                "",
                                                defval, FormatCode.BOOLEAN, mixOnED);
                _spm.AddElement(mixOnSE, OptionCode.OPTION_MX, false);

                _helpPage.AddBoldContent(Properties.Resources.PID_HE_Mix);
                _helpPage.AddBulletContent(Properties.Resources.PID_HE_On_auto_performs_);
                _helpPage.AddBulletContent(Properties.Resources.PID_HE_Cycles__manual_mix_a);
                _helpPage.AddBulletContent(Properties.Resources.PID_HE_If__b_On___b_Mix_ico);
            }


            // Cycle Counter
            if (_optionsDef.ccOnRef != null)
            {
                EditDefBoolean ccOnED = new EditDefBoolean();
                ccOnSE = new SetupElementDef(Properties.Resources.PID_LB_Cycle_Counter_1,
                                                Properties.Resources.PID_LB_Cycle_Counter_2,
                                                defval, FormatCode.BOOLEAN, ccOnED);
                _spm.AddElement(ccOnSE, OptionCode.OPTION_CC, false);

                _helpPage.AddBoldContent(Properties.Resources.PID_HE_Cycle_Counter);
                _helpPage.AddBulletContent(Properties.Resources.PID_HE_On_counts_aspirat);
                _helpPage.AddBulletContent(Properties.Resources.PID_HE_Cycle_count_is_set_i);
                _helpPage.AddBulletContent(Properties.Resources.PID_HE_If__b_On__cycle_coun);
            }
            
            // BlowOut 
            if (_optionsDef.autoBoOnRef != null)
            {
                EditDefBoolean autoBoOnED = new EditDefBoolean();
                autoBoOnSE = new SetupElementDef(Properties.Resources.PID_LB_Blowout_1,
                                                    Properties.Resources.PID_LB_Blowout_2,
                                                    defval, FormatCode.BOOLEAN, autoBoOnED);
                _spm.AddElement(autoBoOnSE, OptionCode.OPTION_BO, false);

                _helpPage.AddBoldContent(Properties.Resources.PID_HE_Blowout);
                _helpPage.AddBulletContent(Properties.Resources.PID_HE_Off_disables_auto);
                _helpPage.AddBulletContent(Properties.Resources.PID_HE_On_defaults_to_au);
                _helpPage.AddBulletContent(Properties.Resources.PID_HE_If__b_Off___b_Blowou);
            }

            // Dispense Blowout
            if (_optionsDef.jsBlowoutOnRef != null)
            {
                EditDefBoolean jsBlowoutOnED = new EditDefBoolean();
                jsBlowoutOnSE = new SetupElementDef(Properties.Resources.PID_LB_Joystick_Blowout_1,
                                                    Properties.Resources.PID_LB_Joystick_Blowout_2,
                                                    defval, FormatCode.BOOLEAN, jsBlowoutOnED);
                _spm.AddElement(jsBlowoutOnSE, OptionCode.OPTION_CU, false);

                _helpPage.AddBoldContent(Properties.Resources.PID_HE_Dispense_Blowout);
                _helpPage.AddBulletContent(Properties.Resources.PID_HE_OFF_disables_joystick_after);
                _helpPage.AddBulletContent(Properties.Resources.PID_HE_Use_RESET_or_BLOWOUT_softkeys);
                _helpPage.AddBulletContent(Properties.Resources.PID_HE_ON_enables_blowout_by_joystick);
            }

            // Save Settings
            if (_optionsDef.saveSettingsLabel != null)
            {
                // The preset row gets a user-type edit definition. Selection is intercepted by the
                // ssSE identity check before that definition would be used.
                EditDefUserType userType = new EditDefUserType();
                ssSE = new SetupElementDef(Properties.Resources.PID_LB_Mode_Presets_1,
                                            Properties.Resources.PID_LB_Mode_Presets_2,
                                            _optionsDef.saveSettingsLabel,
                                            FormatCode.TEXT, userType);
                ssSE._option = SetupDispOption.NORMAL;
                _spm.AddElement(ssSE, OptionCode.OPTION_SE, false);

                _helpPage.AddBoldContent(Properties.Resources.PID_HE_Preset_Selector);
                _helpPage.AddBulletContent(Properties.Resources.PID_HE_Allows_saving_or_restoring_mode_settings);
            }

            //  Finally Refresh all of the Data in the setup page with the appropriate values
            RefreshOptionsData();
        }
        //******************************************************************************************
        //  Parent defines the screen title and SK functions.  
        //******************************************************************************************
        protected override void Setup()
        {
            // Runs on every entry and reentry. SetupFrame is a shared instance, so Reset plus
            // SetEventListener reclaim it for this component after other components have used it.
            base.Setup();

            _editComp = (EditComp) _uie.GetComponentById("EditComp");
            _presetsComp = (UicPresets) _uie.GetComponentById("Presets");

            // Set Menu Title
            _mf.Subtitle = Properties.Resources.PID_ST_OPTIONS;

            // Set SoftKey functions
            _mf.SetSoftKey(SoftKey.LEFT, Properties.Resources.PID_SK_DONE, Exit, true);
            _mf.ClearSoftKey(SoftKey.RIGHT);

            // Prepare SetupFrame for displays
            _sf.Reset();
            _sf.SetEventListener(SetupFrameCallback);
            _sf.ShowFrame();
        }

        //******************************************************************************************
        //  
        //******************************************************************************************
        void Entry()
        {
            // A fresh help page per entry, created before ConfigureOptionsPages appends to it.
            _helpPage = new HelpPage(Properties.Resources.PID_HE_Options);

            // Get icons enable state
            _upSave = _mf.GetUpButtonEnabled();
            _downSave = _mf.GetDownButtonEnabled();
            _mf.SetUpDownButtonEnable(false, false);
            _funcSave = _mf.EnableFunctionButtons(false);
            _rdp.DisplayPopupIcon("options");

            // Setup has to come before the page is built, because it resets the SetupFrame that
            // the rows are drawn into.
            Setup();
            _presetLoaded = false;

            _sf.Clear();
            ConfigureOptionsPages();

            _lastOD = _optionsDef;

            _spm.DisplayPage();
        }
        //******************************************************************************************
        //******************************************************************************************
        void Reentry()
        {
            // Rows are not rebuilt; the existing row values are redrawn after Setup reclaims the
            // frame.
            Setup();
            _spm.DisplayPage();
        }

        //******************************************************************************************
        //  
        //******************************************************************************************
        void Exit()
        {
            // Remembers the cursor row, restores the buttons saved in Entry, then leaves. It is
            // reached from the Done soft key and after a preset load.
            _currentElement = _sf.CurrentIndex;
            _mf.SetUpDownButtonEnable(_upSave, _downSave);
            _mf.EnableFunctionButtons(_funcSave);
            _uie.Exit();
        }

        /*************************************************************************
        ** Method:  SetupFrameCallback
        **
        ** Description: Process setup frame events.
        **
        ** Parameters:  sfEvent - setup frame event code
        ** Returns:     boolean - frame closing flag
        **************************************************************************/
        public bool SetupFrameCallback(SetupFrameEvent sfEvent)
        {
            bool exiting = false;

            switch (sfEvent)
            {
                case SetupFrameEvent.SELECT:
                   {
                       SetupElementDef currentSE = _sf.GetCurrentElement();
                       // Keeps SetupPageMgr in step with the frame, so CurrentReference returns
                       // the OptionCode of the selected row for the callback.
                       _currentElement = _sf.CurrentIndex;
                       _spm.CurrentElementNum = _currentElement;
                       if (currentSE == ssSE)
                       {
                           _presetsComp.Invoke(_optionsDef.mode);
                       }
                       else if (currentSE != null)
                       {
                           _lastEditDef = currentSE._editDef;
                           _sf.SetElementMode(_currentElement, SetupDispMode.ACTIVE);
                           // Auto Pace acts as a toggle. When it is off (0), the saved time is
                           // restored and the editor opens so it can be adjusted. When it is on,
                           // it is set to 0 and applied immediately without an editor, e.g. 25
                           // becomes 0 while the saved reference keeps 25.
                           if (currentSE == autoDspOnSE)
                           {
                               // Auto Pace is special in that it doesn't have a true on/off setting, since we need this value to be
                               // saved when the unit is powered off we do not want to set 
                               ushort currAutoTenthSecs = _optionsDef.autoTenthSecsRef.ReadValue();
                               if (currAutoTenthSecs == 0)
                               {
                                   ushort saveAutoTenthSecs = (ushort) _optionsDef.autoTenthSecsSaveRef.ReadValue();
                                   _optionsDef.autoTenthSecsRef.WriteValue(saveAutoTenthSecs);
                                   autoDspOnSE.DataObjectValue = _optionsDef.autoTenthSecsRef.ReadValue();
                                   _editComp.Invoke(currentSE, _currentElement);
                               }
                               else
                               {
                                   _optionsDef.autoTenthSecsRef.WriteValue((ushort) 0);
                                   autoDspOnSE.DataObjectValue = _optionsDef.autoTenthSecsRef.ReadValue();
                                   // Writes the 0 back from the row, so UpdateOptionsData leaves
                                   // the saved time untouched.
                                   UpdateOptionsData();

                                   // Send callback if necessary
                                   if (_optionsDef.ocCallback != null)
                                   {
                                       _currOptionCode = (OptionCode) _spm.CurrentReference();
                                       _optionsDef.ocCallback(_currOptionCode);
                                   }

                                   // The off path never leaves this component, so it refreshes
                                   // rows, page and icons here instead of in the COMP_REENTER
                                   // branch.
                                   RefreshOptionsData();
                                   _spm.DisplayPage();
                                   UpdateMainFrameIcons(_optionsDef);
                               }

                               exiting = true;
                           }
                           else if (_lastEditDef != null)
                           {
                               _editComp.Invoke(currentSE, _currentElement);
                               exiting = true;
                           }
                       }
                       break;
                   }
                
                case SetupFrameEvent.NAV_DONE:
                   break;
            }

            return exiting;
        }

        public override bool EventHandler(UIEvent uiEvent)
        {
            // Lifecycle and help events return false; only the default branch reports what the
            // setup frame consumed.
            bool consumed = false;

            switch (uiEvent.EventCode)
            {
                case UIEventCode.COMP_ENTER:
                    Entry();
                    break;

                case UIEventCode.COMP_REENTER:
                    // Back from EditComp: apply the row values, notify the caller, then reload the
                    // rows so they show the device values after the callback. Only then are the
                    // icons and the screen redrawn.
                    if (uiEvent.EventReference == _editComp)
                    {
                        UpdateOptionsData();

                        // Send callback if necessary
                        if (_optionsDef.ocCallback != null)
                        {
                            _currOptionCode = (OptionCode) _spm.CurrentReference();
                            _optionsDef.ocCallback(_currOptionCode);
                        }

                        RefreshOptionsData();

                        UpdateMainFrameIcons(_optionsDef);
                        Reentry();
                    }
                    else if ((uiEvent.EventReference == _presetsComp) && _presetsComp.PresetLoaded())
                    {
                        _presetLoaded = true;
                        Exit();
                    }
                    else
                    {
                        Reentry();
                    }
                    break;

                case UIEventCode.COMP_EXIT:
                    // Removes the popup icon shown in Entry.
                    _rdp.ClearPopupIcon();
                    break;

                case UIEventCode.BT_HELP:
                    ExecHelp();
                    break;

                default:
                    // While locked, only scroll keys reach the frame, so rows can be browsed but
                    // not selected.
                    if (!IsLocked ||
                        uiEvent.EventCode == UIEventCode.BT_SCROLLUP ||
                        uiEvent.EventCode == UIEventCode.BT_SCROLLDN)
                    {
                        consumed = _sf.EventHandler(uiEvent);
                    }
                    break;
            }

            return consumed;
        }

        //******************************************************************************************
        //  PUBLIC FUNCTIONS
        //******************************************************************************************
        public void Invoke(OptionsDef od, bool isLocked)
        {
            // Both values are stored before Call, because Entry and ConfigureOptionsPages read
            // them.
            _optionsDef = od;
            IsLocked = isLocked;
            _uie.Call(_id);
        }

        //******************************************************************************************
        public bool PresetLoaded()
        {
            // Reflects the most recent entry only, since Entry resets it to false.
            return _presetLoaded;
        }


    }
}
