/*
 * Runs the reverse pipetting screen. It builds the parameter lines on the pipette frame and copies
 * each one to the remote display: a single volume, a fixed-volume list or a volume sequence, then
 * the aspirate/dispense speeds, the cycle count and the preset selector. UI events drive the rest.
 * The aspirate button builds a reverse program through the mode manager, runs it on the engine and
 * hands control to the monitor component; coming back from the monitor moves the volume sequence
 * on. When auto-blowout is off, a blowout or reset run must come before the next normal cycle.
 * Edits from the settings and options components come back through callbacks that write into the
 * shared ReverseModeData object and may clear the active preset. _newParmDef picks between
 * rebuilding the lines and refreshing them.
 */
using System;
using Jalbevio.Development.UIEngine;
using Jalbevio.Development.E4Remote;
using Jalbevio.Development.RAP;
using Prop_Res = Jalbevio.Development.UIApplication.Properties.Resources;

namespace Jalbevio.Development.UIApplication
{
    /// <summary>
    /// UI component for the reverse pipetting mode.
    /// </summary>
    public class UicReverse : UIComponent
    {
        /// <summary>
        /// Identifier passed to the base constructor when the component is created.
        /// </summary>
        public const String ModuleID = "Reverse";

        /// <summary>
        /// Peer components looked up by id in Entry on every COMP_ENTER; they stay null until the
        /// component has been entered once, so handlers and callbacks that use them depend on Entry
        /// having run.
        /// </summary>
        private UicMonCtrl _monCtrl;
        private UicSettings _settingsComp;
        private UicOptions _optionsComp;
        private ArrayEditComp _arrayEditComp;
        private EditComp _editComp;
        private UicActiveSelector _selector;

        /// <summary>
        /// Shared singletons and mode data objects, cached once in the constructor.
        /// </summary>
        private MainFrame _mf;
        private PipetteFrame _pf;
        private PipetteDataProxy _pdp;
        private ModelConfiguration _mc;
        private PipetteStatus _ps;
        private ReverseModeData _rmd;
        private ModeManagerProxy _mmp;
        private PipetteEngineProxy _pep;
        private PresetManager _pmp;
        private RemoteDisplayProxy _rdp;

        private OptionsDef _optionsDef;
        /// <summary>
        /// Set when a blowout or reset program starts and cleared by ProgramAndRun; on return from
        /// the monitor it stops the volume sequence from advancing after a blowout or reset run.
        /// </summary>
        private Boolean _runningBlowout;
        /// <summary>
        /// True after a normal run when auto-blowout is off. While set, the left soft key becomes
        /// RESET, the volume displays and function buttons are disabled, and tool-change events do
        /// not cause an exit. Blowout, reset, a monitor reset or failure, and Entry clear it.
        /// </summary>
        private Boolean _needsBlowout;
        private String[] _helpText;
        private HelpPage _helpPage;

        /// <summary>
        /// When true, Setup reloads the preset selector and rebuilds every parameter line; when
        /// false, Setup only refreshes the existing lines. Entry and a return from Options set it,
        /// and BuildParameterBlocks clears it.
        /// </summary>
        private Boolean _newParmDef = false;
        private Boolean _reverseEntry = false;

        private String _speedLabel;
        private String _combSpeedStr;
        private String _fixedVolLabel;
        private String _volSeqLabel;

        /// <summary>
        /// Element definitions rebuilt by BuildParameterBlocks; _sePresets is reused while non-null
        /// and set to null wherever the preset selector object is replaced.
        /// </summary>
        private SetupElementDef _seVolume;
        private SetupElementDef _seVolFixed;
        private SetupElementDef _seVolSeq;
        private SetupElementDef _seSpeed;
        private SetupElementDef _seCycleCnt;
        private SetupElementDef _sePresets;

        private SetupElementDef _seAspSpeed;
        private SetupElementDef _seDspSpeed;

        private SetupElementDef[] _speedArrayDef;
        private SetupElementDef[] _fixedVolDefs;
        private SetupElementDef[] _volSeqDefs;

        /// <summary>
        /// Array editors for the fixed-volume and sequence lists; each is created only when its
        /// list mode is on during BuildParameterBlocks, and GetSetupElementData checks them for
        /// null before reading.
        /// </summary>
        private EditDefArray _edVolSeqArray = null;
        private EditDefArray _edFixedVolArray = null;

        private TextSelector _presetSelector;
        /// <summary>
        /// Snapshot taken at ELEMENT_SELECT before the settings editor opens. If the preset chosen
        /// afterwards equals _activePreset, the saved sequence and fixed-volume indices are
        /// restored; otherwise both restart at 0.
        /// </summary>
        private UInt32 _activePreset;
        private Byte _activeSeqNum;
        private Byte _activeVolNum;

        /// <summary>
        /// _nextAspVolumeFX is the next aspirate volume in fixed-point units, recomputed by
        /// UpdateParameterBoxes. _volumeOffsetFX is the negated extra reverse volume set on
        /// COMP_ENTER.
        /// </summary>
        private UInt16 _nextAspVolumeFX;
        private Int16 _volumeOffsetFX;

        /// <summary>
        /// Two-step exit: a selector event is stored in _exitEvent, and the next call to
        /// EventHandler passes it to ExitToCaller.
        /// </summary>
        private Boolean _runningRestore = false;
        private Boolean _exitPending = false;
        private UIEvent _exitEvent;


        public UicReverse() : base(ModuleID)
        {
            // Each proxy is a singleton; the mode data and status objects are taken from the
            // pipette data proxy so that every component shares the same instances.
            _mf = MainFrame.Instance;
            _pf = PipetteFrame.Instance;
            _pdp = PipetteDataProxy.Instance;
            _mc = _pdp.ModelConfiguration;
            _ps = _pdp.PipetteStatus;
            _rmd = _pdp.ReverseModeData;
            _mmp = ModeManagerProxy.Instance;
            _pep = PipetteEngineProxy.Instance;
            _pmp = PresetManager.Instance;
            _rdp = RemoteDisplayProxy.Instance;

            // The active selector is looked up once here, unlike the other peer components, which
            // Entry looks up on every entry.
            _selector = (UicActiveSelector)_uie.GetComponentById("ActiveSelector");
        }

        /* ------------------------------------------------------------------------- */
        protected override Object GetHelpPage()
        {
            // A new help text array and page are built on each call from four resource strings
            // plus a title, and both are kept in fields.
            _helpText = new String[4];
            _helpText[0] = Properties.Resources.PID_HE_Aspirates_selected_v;
            _helpText[1] = Properties.Resources.PID_HE_Operations_include_s;
            _helpText[2] = Properties.Resources.PID_HE_Provides_blowout_con;
            _helpText[3] = Properties.Resources.PID_HE_Volume__speed_and_cy;
            _helpPage = new HelpPage(Properties.Resources.PID_HE_Reverse_Mode, _helpText, true);
            return _helpPage;
        }

        /* ------------------------------------------------------------------------- */
        public void SK_Options()
        {
            // Opens the options component with the current option definitions and the lock state;
            // the option changes come back through OptionChangeCallback.
            _optionsComp.Invoke(_optionsDef, this.IsLocked);
        }

        /* ------------------------------------------------------------------------- */
        public void SK_NextVolume()
        {
            // Advances whichever list mode is on, with the sequence checked first; when neither is
            // on this does nothing. Setup only shows the key when one of them is on.
            if (_rmd.volSeqOn)
            {
                NextSequence();
            }
            else if (_rmd.fixedVolOn)
            {
                NextFixed();
            }
        }

        /* ------------------------------------------------------------------------- */
        private void BuildParameterBlocks()
        {
            // Both the local frame and the remote display are emptied first, so each element is
            // added exactly once to each, in the order it is added below.
            _pf.Clear();
            _rdp.RemoveAllSettingsElements();

            if (!this.IsLocked)
            {
                _pf.DefaultDispMode = SetupDispMode.SELECTABLE;
            }
            else
            {
                _pf.DefaultDispMode = SetupDispMode.VIEW;
            }
            // Only one volume line is shown. The fixed-volume list takes priority if both flags
            // are set, and OptionChangeCallback keeps the two flags exclusive.
            if (_rmd.fixedVolOn)
            {
                // All 14 slots are always built. fixVolCount and fixedVolNum are passed to the
                // array editor so that it knows how many entries are valid and which one is
                // active.
                _fixedVolDefs = new SetupElementDef[14];
                UInt16 activeFixedVolFx = _rmd.getFixedVolFX(_rmd.fixedVolNum);

                for (int i = 1; i <= 14; ++i)
                {
                    EditDefFixedPtText edEntry = EditHelper.GetModelVolumeEditDef();

                    _rmd.getFixedVolFX(i - 1);
                    // Entries are labelled "1." to "14." and each is bound to the matching
                    // reference object, so array edits write straight into the mode data.
                    _fixedVolDefs[i - 1] = new SetupElementDef(i.ToString() + ".", "", _rmd.fixVolFXRefs[i - 1], FormatCode.VOLUME, edEntry);
                }

                _edFixedVolArray = new EditDefArray(_fixedVolDefs, Prop_Res.PID_LC_Fixed_Volumes_ + " " + _mc.unitStr, _rmd.fixVolCount, _rmd.fixedVolNum);
                // The visible line shows the active fixed volume with units and opens the 14-entry
                // array editor when edited.
                _seVolFixed = new SetupElementDef("", "", activeFixedVolFx, FormatCode.VOLUME_UNITS, _edFixedVolArray);

                _pf.AddElement(_seVolFixed);
                _rdp.AddSettingsElement(_seVolFixed);
            }
            else if (_rmd.volSeqOn)
            {
                // The sequence list is built the same way with 16 slots; volSeqCount and actSeqNum
                // give the valid count and the active entry.
                _volSeqDefs = new SetupElementDef[16];
                UInt16 activeSeqVolFx = _rmd.getVolSeqFX(_rmd.actSeqNum);

                for (int i = 1; i <= 16; ++i)
                {
                    EditDefFixedPtText edEntry = EditHelper.GetModelVolumeEditDef();

                    _volSeqDefs[i - 1] = new SetupElementDef(i.ToString() + ".", "", _rmd.volSeqFXRefs[i - 1], FormatCode.VOLUME, edEntry);
                }
                _edVolSeqArray = new EditDefArray(_volSeqDefs, Prop_Res.PID_LC_Sequenced_Volumes_ + " " + _mc.unitStr, _rmd.volSeqCount, _rmd.actSeqNum);
                _seVolSeq = new SetupElementDef("", "", activeSeqVolFx, FormatCode.VOLUME_UNITS, _edVolSeqArray);

                _pf.AddElement(_seVolSeq);
                _rdp.AddSettingsElement(_seVolSeq);
            }
            else
            {
                EditDefFixedPtText edEntry = EditHelper.GetModelVolumeEditDef();

                // With neither list mode on, a single volume line is bound to the aspirate volume
                // reference.
                _seVolume = new SetupElementDef(Prop_Res.PID_LB_Volume, "", _rmd.aspFxVolRef, FormatCode.VOLUME_UNITS, edEntry);

                _pf.AddElement(_seVolume);
                _rdp.AddSettingsElement(_seVolume);
            }

            // Aspirate and dispense speed editors accept 1 up to the model's speed count.
            EditDefIntText edSpeedAsp = new EditDefIntText(1, _mc.numSpeeds);
            _seAspSpeed = new SetupElementDef(Prop_Res.PID_LB_Aspirate, "", _rmd.aspSpdNumRef, FormatCode.UINT8, edSpeedAsp);

            EditDefIntText edSpeedDsp = new EditDefIntText(1, _mc.numSpeeds);
            _seDspSpeed = new SetupElementDef(Prop_Res.PID_LB_Dispense, "", _rmd.dspSpdNumRef, FormatCode.UINT8, edSpeedDsp);

            _speedArrayDef = new SetupElementDef[2];
            _speedArrayDef[0] = _seAspSpeed;
            _speedArrayDef[1] = _seDspSpeed;
            _speedLabel = Prop_Res.PID_LB_Asp_Dsp_Spd;
            // The shared speed line shows both speeds separated by two spaces; for example,
            // aspirate 3 and dispense 5 give "3  5".
            _combSpeedStr = _rmd.aspSpdNum.ToString() + "  " + _rmd.dspSpdNum.ToString();

            EditDefArray speedArrayEd = new EditDefArray(_speedArrayDef, Prop_Res.PID_LB_Cycle_Speeds, -1, 0);
            _seSpeed = new SetupElementDef(_speedLabel, "", _combSpeedStr, FormatCode.TEXT, speedArrayEd);

            _pf.AddElement(_seSpeed);
            _rdp.AddSettingsElement(_seSpeed);
            // The cycle count line exists only while the option is on; its editor accepts 0 to
            // 99999 and is bound to the pipette status counter.
            if (_rmd.cycleCountOn)
            {
                EditDefIntText edCCount = new EditDefIntText(0, 99999);

                _seCycleCnt = new SetupElementDef(Prop_Res.PID_LB_Cycle_Count, "", _ps.cycleCtrRef, FormatCode.UINT32, edCCount);

                _pf.AddElement(_seCycleCnt);
                _rdp.AddSettingsElement(_seCycleCnt);
            }
            // The preset line is added only when the selector holds more than one entry; a cached
            // _sePresets is reused, and the callers set it to null when the selector object
            // changes.
            if (_presetSelector.Count > 1)
            {
                if (_sePresets == null)
                {
                    EditDefTextSelector edPresets = new EditDefTextSelector();
                    _sePresets = new SetupElementDef("", "", _presetSelector, FormatCode.TEXTSELECTOR, edPresets, SetupDispOption.PRESET);
                }
                _pf.AddElement(_sePresets, 4);		// display preset selector as an "extra" line
                _rdp.AddSettingsElement(_sePresets, 4);
            }

            // Fills the labels and values, then registers the change listener for preset
            // selections. Clearing _newParmDef makes later Setup calls refresh the lines instead
            // of rebuilding them.
            UpdateParameterBoxes();
            _pf.SetChangeListener(new SetupElementChangeListener(this.ElementChangeListener));
            _newParmDef = false;
        }

        /* ------------------------------------------------------------------------- */
        private void UpdateParameterBoxes()
        {
            // Restores the combined speed label and value because ExecNewInstCallback replaces
            // them with a single speed during a run. This method needs _seSpeed, and the active
            // list element, to exist, so BuildParameterBlocks must have run with the current mode
            // flags.
            _speedLabel = Prop_Res.PID_LB_Asp_Dsp_Spd;
            _seSpeed._label1 = _speedLabel;
            _combSpeedStr = _rmd.aspSpdNum.ToString() + "  " + _rmd.dspSpdNum.ToString();
            _seSpeed.DataObjectValue = _combSpeedStr;
            _pf.DisplayData(_seSpeed);
            if (_rmd.fixedVolOn)
            {
                // The label index is one-based; for example, fixedVolNum 2 shows 3.
                _fixedVolLabel = Prop_Res.PID_LC_Fixed_Vol_ + " " + (_rmd.fixedVolNum + 1);
                _seVolFixed._label1 = _fixedVolLabel;
                _nextAspVolumeFX = _rmd.getFixedVolFX(_rmd.fixedVolNum);
                _seVolFixed._dataRef = _nextAspVolumeFX;
                _pf.DisplayData(_seVolFixed);
            }
            else if (_rmd.volSeqOn)
            {
                // For example, actSeqNum 0 with volSeqCount 4 puts 1 and 4 into the label around
                // the "of" resource text.
                _volSeqLabel = Prop_Res.PID_LC_Vol_ + " " + (_rmd.actSeqNum + 1) + " " + Prop_Res.PID_LC__of_ + " " + _rmd.volSeqCount;
                _seVolSeq._label1 = _volSeqLabel;
                _nextAspVolumeFX = _rmd.getVolSeqFX(_rmd.actSeqNum);
                _seVolSeq._dataRef = _nextAspVolumeFX;
                _pf.DisplayData(_seVolSeq);
            }
            else
            {
                // In single-volume mode the next aspirate volume is the plain aspirate volume, and
                // no label changes.
                _nextAspVolumeFX = _rmd.aspFxVolume;
            }
            if (_rmd.cycleCountOn)
            {
                _pf.DisplayData(_seCycleCnt);
            }
            // The display mode is applied again because the lock state may have changed since the
            // lines were built.
            if (!this.IsLocked)
            {
                _pf.DefaultDispMode = SetupDispMode.SELECTABLE;
            }
            else
            {
                _pf.DefaultDispMode = SetupDispMode.VIEW;
            }
            _rdp.UpdateSettingsElements();
        }

        /* ------------------------------------------------------------------------- */
        private Boolean ClearActivePreset()
        {
            Boolean bFound = false;

            // Turns off the current reverse-mode preset and moves the selector to entry 0, then
            // redraws the preset line when one is shown.
            _pmp.DisableCurrentPreset(PresetModeCode.REVERSE_MODE);		// MODE REVERSE
            _presetSelector.Selection = 0;
            bFound = true;
            if (_sePresets != null)
            {
                _pf.DisplayData(_sePresets);
            }
            return bFound;
        }

        /* ------------------------------------------------------------------------- */
        public void SettingsEditDoneCallback(SetupElementDef se)
        {
            // Called by the settings component when an edit ends.
            Boolean _fixedVolArrayChanged = false;

            if (se == _seVolFixed || se == _seVolSeq)
            {
                // For the list elements, the array editor reports whether an end volume changed,
                // and the edited counts and active index are then copied back into the mode data.
                _fixedVolArrayChanged = _arrayEditComp.EndVolChanged();
                GetSetupElementData();
            }
            if (se == _sePresets)			// preset was changed
            {
                // Choosing a different preset than the one saved at ELEMENT_SELECT restarts both
                // indices at 0. Choosing the same one puts back the saved indices, because
                // selecting a preset reloads the mode data.
                if (_presetSelector.Selection != _activePreset)
                {
                    _rmd.actSeqNum = 0;
                    _rmd.fixedVolNum = 0;
                }
                else
                {
                    _rmd.actSeqNum = _activeSeqNum;		// restore (potentially) changed values
                    _rmd.fixedVolNum = _activeVolNum;
                }
            }
            else
            {
                // Any other value edit or array change makes the settings differ from the preset,
                // so the preset is cleared.
                if (EditDefBase.GetEditMade() || _fixedVolArrayChanged)
                {
                    ClearActivePreset();
                }
            }

            UpdateParameterBoxes();
            _pf.DisplayData(se);
        }

        /* ------------------------------------------------------------------------- */
        public void OptionChangeCallback(OptionCode oc)
        {
            // Keeps fixed volumes and volume sequences exclusive: turning one on turns the other
            // off.
            if (oc == OptionCode.OPTION_FV)
            {
                if (_rmd.fixedVolOn)
                {
                    _rmd.volSeqOn = false;		// turn off volume sequence if Fixed volume is selected and volume sequence was on
                }
            }
            else if (oc == OptionCode.OPTION_VS)
            {
                if (_rmd.volSeqOn)
                {
                    _rmd.fixedVolOn = false;
                }
            }
            // Every option change except OPTION_PL clears the active preset.
            if (oc != OptionCode.OPTION_PL)
            {
                ClearActivePreset();
            }
        }

        /* ------------------------------------------------------------------------- */
        public void ElementChangeListener(SetupElementDef se)
        {
            // Registered on the frame by BuildParameterBlocks; only preset line changes are
            // handled.
            if (se == _sePresets)
            {
                String strPreset = _presetSelector.ToString();

                // A selection above 0 loads the named preset and reloads the mode data from it;
                // selection 0 switches to no preset.
                if (_presetSelector.Selection > 0)
                {
                    _pmp.SelectPreset(PresetModeCode.REVERSE_MODE, strPreset);
                    _rmd.RefreshAll();
                }
                else
                {
                    _pmp.SelectNonPreset(PresetModeCode.REVERSE_MODE);
                }
                if (_presetSelector.Selection == _activePreset)
                {
                    _rmd.actSeqNum = _activeSeqNum;		// restore (potentially) changed values
                    _rmd.fixedVolNum = _activeVolNum;
                }
                else
                {
                    _rmd.actSeqNum = 0;
                    _rmd.fixedVolNum = 0;
                }

                // A preset may change the option flags, so the options are reloaded and the lines
                // rebuilt. Focus then moves to the frame's last index, which is marked active, and
                // the edit component is pointed at the same index.
                LoadOptions();
                BuildParameterBlocks();
                _pf.CurrentIndex = _pf.LastIndex;
                _pf.SetElementMode(_pf.LastIndex, SetupDispMode.ACTIVE);
                _editComp.SetItemNumber(_pf.CurrentIndex);
            }
        }

        /* ------------------------------------------------------------------------- */
        private Boolean ExecNewInstCallback(PeOpcode peOpcode, Boolean isWaiting)
        {
            Boolean bQuit = false;

            // Passed to the monitor by ProgramAndRun and called for each new engine instruction.
            // It changes nothing once the monitor reports a reset, and it returns false on every
            // path.
            if (_monCtrl.WasReset())
            {
                return bQuit;
            }
            if (peOpcode == PeOpcode.ASPIRATE)
            {
                // During an aspirate instruction the speed line shows only the aspirate speed.
                _speedLabel = Prop_Res.PID_LB_Asp_Speed;
                _combSpeedStr = _rmd.aspSpdNum.ToString();
                _seSpeed._label1 = _speedLabel;
                _seSpeed._dataRef = _combSpeedStr;
                _pf.DisplayData(_seSpeed);
                _rdp.UpdateSettingsElements();
            }
            else if (peOpcode == PeOpcode.DISPENSE)
            {
                // During a dispense instruction the speed line shows only the dispense speed;
                // UpdateParameterBoxes later restores the combined form.
                _speedLabel = Prop_Res.PID_LB_Dsp_Speed;
                _combSpeedStr = _rmd.dspSpdNum.ToString();
                _seSpeed._label1 = _speedLabel;
                _seSpeed._dataRef = _combSpeedStr;
                _pf.DisplayData(_seSpeed);
                _rdp.UpdateSettingsElements();
            }
            return bQuit;
        }

        /* ------------------------------------------------------------------------- */
        private void GetSetupElementData()
        {	// use data from Setup elements to update class variables and reference objects
            // The valid counts are narrowed into the mode data's field types: Byte for the
            // sequence count and UInt16 for the fixed count.
            if (_rmd.volSeqOn && _edVolSeqArray != null)
            {
                _rmd.volSeqCount = (Byte)_edVolSeqArray._validCount;
            }
            else if (_rmd.fixedVolOn && _edFixedVolArray != null)
            {
                _rmd.fixVolCount = (UInt16)_edFixedVolArray._validCount;
                _rmd.fixedVolNum = (Byte)_edFixedVolArray._activeElement;
            }
        }

        /* ------------------------------------------------------------------------- */
        private void LoadOptions()
        {
            // A new definition is built on each call and bound to the mode data's reference
            // objects, so the options component changes the reverse mode flags directly.
            _optionsDef = new OptionsDef();
            _optionsDef.fixedVolOnRef = _rmd.fixedVolOnRef;
            _optionsDef.volSeqOnRef = _rmd.volSeqOnRef;
            _optionsDef.autoBoOnRef = _rmd.autoBlowoutOnRef;
            _optionsDef.ccOnRef = _rmd.cycleCountOnRef;
            _optionsDef.mode = UI_Mode.CM_REVERSE;
            // The save-settings label is set only when presets are enabled.
            if (_pmp.GetPresetEnabled())
            {
                _optionsDef.saveSettingsLabel = Prop_Res.PID_SK_SELECT;
            }
            _optionsDef.ocCallback = new OptionChangeCallback(this.OptionChangeCallback);
            _optionsComp.UpdateMainFrameIcons(_optionsDef);
        }

        /* ------------------------------------------------------------------------- */
        protected override void Setup()
        {
            base.Setup();
            // The soft keys, titles and frame are set up again on every entry and reentry; titles
            // go to both the main frame and the remote display.
            _mf.SetButtonsForAspDsp();

            _mf.Title = Prop_Res.PID_MT_REVERSE;				// "REVERSE"
            _rdp.SetTitle(_mf.Title);
            _mf.Subtitle = Prop_Res.PID_ST_ASPIRATE;			// "ASPIRATE"
            _rdp.SetSubTitle(_mf.Subtitle);

            // The left soft key shows RESET while a blowout is pending, NEXT VOL while a list mode
            // is on, and nothing otherwise.
            if (_needsBlowout)
            {
                _mf.SetSoftKey(SoftKey.LEFT, Prop_Res.PID_SK_RESET, this.ResetProgramAndRun, true);
            }
            else
            {
                if (_rmd.fixedVolOn || _rmd.volSeqOn)
                {
                    _mf.SetSoftKey(SoftKey.LEFT, Prop_Res.PID_SK_NEXT_VOL, this.SK_NextVolume, true);
                }
                else
                {
                    _mf.ClearSoftKey(SoftKey.LEFT);
                }
            }

            _mf.SetSoftKey(SoftKey.RIGHT, Prop_Res.PID_SK_OPTIONS, this.SK_Options, true);	// "OPTIONS"
            _mf.EnableRightSKGraphic();

            _pf.ShowFrame();
            _pf.SelectTip(true);
            if (_newParmDef)
            {
                // The preset selector is reloaded. When a preset is active, it is applied again,
                // and the saved sequence index is kept only if it is still inside the new count;
                // for example, a saved index of 5 with a count of 4 becomes 0.
                Byte _savedSeqNum = _rmd.actSeqNum;
                _presetSelector = _pmp.LoadModePresetSelector(PresetModeCode.REVERSE_MODE);
                if (_presetSelector.Selection != 0)
                {
                    _pmp.SelectPreset(PresetModeCode.REVERSE_MODE, _presetSelector.ToString());
                    _rmd.RefreshAll();
                    if (_savedSeqNum >= _rmd.volSeqCount)
                    {
                        _rmd.actSeqNum = 0;
                    }
                    else
                    {
                        _rmd.actSeqNum = _savedSeqNum;
                    }
                    _rmd.actSeqNumRef.Update();
                }
                // A fresh preset element is needed because the selector object was just replaced.
                _sePresets = null;
                BuildParameterBlocks();
            }
            else
            {
                UpdateParameterBoxes();
            }
        }

        /* ------------------------------------------------------------------------- */
        private void Entry()
        {
            // _newParmDef must be true before Setup runs, so that Setup loads _presetSelector
            // before BuildParameterBlocks reads it.
            _pf.Reset();
            _newParmDef = true;
            _needsBlowout = false;
            _sePresets = null;
            _monCtrl = (UicMonCtrl)_uie.GetComponentById("MonCtrl");
            _settingsComp = (UicSettings)_uie.GetComponentById("Settings");
            _optionsComp = (UicOptions)_uie.GetComponentById("Options");
            _editComp = (EditComp)_uie.GetComponentById("EditComp");
            _arrayEditComp = (ArrayEditComp)_uie.GetComponentById("ArrayEditComp");
            // Reconnects and reloads the mode data before options and parameter lines are built
            // from it.
            _rmd.Relink();
            _rmd.RefreshAll();

            LoadOptions();
            // The tip graphic starts empty, with capacity set to the model's total volume.
            _pf.EnableDisplayVolume = true;		// assume operation can be done
            _pf.DisplayVolumeFX = 0;			// start from 0 volume
            _pf.TipCapacityFX = _mc.totalVolumeFX;
            _pf.TipContentFX = 0;
            Setup();

            if (this.IsLocked)
            {
                _mf.AddOptionIcon(OptionIcon.LOCKED);
            }
            _mf.SetUpDownButtonEnable(true, true);		// already running (UP is pause, DN is stop);
            _mf.EnableFunctionButtons(true);
        }

        /* ------------------------------------------------------------------------- */
        private void Reentry()
        {
            // Writes the mode data and status objects, then reloads status, before rebuilding the
            // screen.
            _rmd.UpdateAll();
            _ps.UpdateAll();
            _ps.RefreshAll();
            Setup();
            _rdp.UpdateSettingsElements();
        }

        /* ------------------------------------------------------------------------- */
        private void ProgramAndRun()
        {
            _mf.SetUpDownButtonEnable(false, false);	// UP, DN disabled until new program is running
            // The extra reverse volume is added only on the first aspirate; while a blowout is
            // pending, later aspirates add none.
            if (_needsBlowout)
            {
                _rmd.xtraFxVolume = 0;		// no extra volume needed on remaining reverse aspirates
            }
            else
            {
                _rmd.xtraFxVolume = PipetteMethods.ConvertEUToFXVolume(_mc.modelCd, _mc.revPUExtraEU);
            }
            // Mode data is written before the program is built, so the program uses the new extra
            // volume.
            _rmd.UpdateAll();
            _mmp.ReversePipetProgram();
            _runningBlowout = false;
            // With auto-blowout off, the next return from the monitor leaves a blowout pending.
            _needsBlowout = !_rmd.autoBlowoutOn;	// see if need blowout later
            _pep.ExecuteProgram();
            _monCtrl.Invoke(new MonCtrlNewInstListener(ExecNewInstCallback), true, false, _rmd.dspSpdNum);
            _monCtrl.UseReverseReset();
            // The volume offset is negative, so the display limit is the next volume plus the
            // extra; for example, next 1000 with offset -50 gives 1050.
            Int32 displayVolumeFX = _nextAspVolumeFX - _volumeOffsetFX;
            _monCtrl.LimitVolumeDisplay((UInt16)displayVolumeFX);
        }

        /* ------------------------------------------------------------------------- */
        private void BlowoutProgramAndRun()
        {
            _mf.SetUpDownButtonEnable(false, true);		// DN disabled until new program is running

            _mf.Subtitle = Prop_Res.PID_ST_BLOWOUT;
            // Marks the run as a blowout so that the return from the monitor does not advance the
            // sequence, and starts the blowout program at the dispense speed; the monitor gets no
            // instruction callback.
            _runningBlowout = true;
            _mmp.ReverseBlowoutProgram(_rmd.dspSpdNum);
            _pep.ExecuteProgram();
            _monCtrl.Invoke(null, false, true, _rmd.dspSpdNum);
            _monCtrl.UseReverseReset();
            _needsBlowout = false;
        }

        /* ------------------------------------------------------------------------- */
        private void ResetProgramAndRun()
        {
            _mf.SetUpDownButtonEnable(false, false);	// UP, DN disabled until new program is running

            _mf.Subtitle = Prop_Res.PID_ST_RESET;
            // Treated like a blowout on return; the reset program runs at the dispense speed and
            // the monitor uses its reset display.
            _runningBlowout = true;
            _mmp.ReverseModeResetPipetProgram(_rmd.dspSpdNum);
            _pep.ExecuteProgram();
            _monCtrl.InvokeReset();
            _needsBlowout = false;

            // restart at the begining of an aspirate sequence
            _rmd.actSeqNum = 0;
            _rmd.UpdateAll();
        }

        /* ------------------------------------------------------------------------- */
        private void NextSequence()
        {
            // Wraps to the first entry; for example, index 3 with count 4 becomes 4 and then 0.
            // The array editor's active element follows, so the editor opens on the current entry.
            ++_rmd.actSeqNum;
            if (_rmd.actSeqNum >= _rmd.volSeqCount)
            {
                _rmd.actSeqNum = 0;
            }
            _edVolSeqArray._activeElement = _rmd.actSeqNum;
            _rmd.UpdateAll();
            UpdateParameterBoxes();
            _rdp.UpdateSettingsElements();
        }

        /* ------------------------------------------------------------------------- */
        private void NextFixed()
        {
            // Same wrap for the fixed-volume list, bounded by fixVolCount.
            ++_rmd.fixedVolNum;
            if (_rmd.fixedVolNum >= _rmd.fixVolCount)
            {
                _rmd.fixedVolNum = 0;
            }
            _edFixedVolArray._activeElement = _rmd.fixedVolNum;
            _rmd.UpdateAll();
            UpdateParameterBoxes();
            _rdp.UpdateSettingsElements();
        }

        /* ------------------------------------------------------------------------- */
        public override Boolean EventHandler(UIEvent uiEvent)
        {
            Boolean bQuit = false;

            // Quit time (return to caller)?
            if (_exitPending)
            {
                // The selector event held back on the previous call is passed on now, whatever the
                // current event is.
                _exitPending = false;
                _uie.ExitToCaller(_exitEvent);
                _exitEvent = null;
                return true;
            }

            // A tool change becomes a deferred exit only when no blowout is pending. Otherwise the
            // event, possibly updated by the call, goes on to the switch below.
            if (_selector.IsSelectorEvent(ref uiEvent))
            {
                if (_needsBlowout == false)
                {
                    // Don't allow tool change in middle of reverse
                    _exitEvent = uiEvent;
                    // Clears the tip contents and sets the offset to 0 so the tip graphic is
                    // redrawn empty before leaving.
                    _pf.TipContentFX = 0;			// reset content
                    _pf.SetDisplayVolumeOffset(0);	// force a redraw
                    _exitPending = true;
                    return true;
                }
            }

            switch (uiEvent.EventCode)
            {
                case UIEventCode.COMP_ENTER:
                    _exitPending = false;
                    _runningRestore = false;
                    Entry();
                    // The offset is the negated extra reverse volume; for example, an extra of 50
                    // FX units gives -50. It is computed after Entry has reloaded the model data.
                    _volumeOffsetFX = (short)(PipetteMethods.ConvertEUToFXVolume(_mc.modelCd, _mc.revPUExtraEU) * -1);
                    _pf.SetDisplayVolumeOffset(_volumeOffsetFX);
                    break;
                case UIEventCode.COMP_REENTER:
                    _mf.SetUpDownButtonEnable(true, true);		// make sure NEXT VOLUME if visible
                    if (uiEvent.EventReference == _monCtrl)		// if returning from Monitor...
                    {
                        _pf.EnableGraphicVolume = true;		// ...enable animation of the tip contents
                        // A return from a normal run moves to the next sequence entry; a return
                        // from a blowout or reset run does not.
                        if (_rmd.volSeqOn && !_runningBlowout)
                        {
                            NextSequence();
                        }
                        // After a monitor reset or failure the blowout requirement is dropped and
                        // the sequence restarts at 0, which overrides the advance above.
                        if (_monCtrl.WasReset() || _monCtrl.OperationFailed())
                        {
                            _needsBlowout = false;
                            _rmd.actSeqNum = 0;		// restart sequence
                        }
                    }
                    else if (uiEvent.EventReference == _optionsComp)
                    {
                        // On return from Options, the lines are rebuilt on the next Setup. Mode
                        // data is reloaded from the store if a preset was loaded; otherwise local
                        // changes are written out.
                        _newParmDef = true;
                        if (_optionsComp.PresetLoaded())
                        {
                            _rmd.RefreshAll();
                        }
                        else
                        {
                            _rmd.UpdateAll();
                        }
                        _sePresets = null;
                    }
                    // While a blowout is pending, the volume displays and function buttons are
                    // turned off but the lamp button stays available.
                    if (_needsBlowout)
                    {
                        _pf.EnableDisplayVolume = false;
                        _rdp.EnableDisplayVolume = false;
                        _mf.EnableFunctionButtons(false);
                        _selector.EnableLampButton(true);

                        if (_rmd.autoBlowoutOn)
                        {
                            _mf.SetUpDownButtonEnable(false, true);
                        }
                    }
                    else
                    {
                        _mf.EnableFunctionButtons(true);
                        _pf.EnableDisplayVolume = true;
                        _rdp.EnableDisplayVolume = true;
                    }

                    // Runs after the flags above are set, so that Setup picks the correct left
                    // soft key.
                    Reentry();
                    break;
                case UIEventCode.COMP_EXIT:
                    _pf.Reset();
                    _rdp.Reset();
                    break;
                case UIEventCode.COMP_UPDATE:
                    // The up-button state is left unchanged while a blowout is pending with
                    // auto-blowout on.
                    if (_needsBlowout && _rmd.autoBlowoutOn)		// should be an error if 'needsBlowout' without autoBlowoutOn
                    {
                        break;
                    }

                    // An active basket sensor blocks the aspirate button; BT_ASP_UP checks this
                    // flag.
                    if (ButtonManager.Instance.BasketSensorActive)
                    {
                        _mf.UpButtonActive = false;
                    }
                    else
                    {
                        _mf.UpButtonActive = true;
                    }

                    break;
                case UIEventCode.BT_DSP_UP:
                    // The dispense button always starts a blowout program.
                    BlowoutProgramAndRun();
                    break;
                case UIEventCode.BT_ASP_UP:
                    if (!_mf.UpButtonActive)
                    {	// don't allow if blocked by basket detect
                        break;
                    }
                    _pf.EnableDisplayVolume = true;
                    _rdp.EnableDisplayVolume = true;
                    ProgramAndRun();
                    break;
                case UIEventCode.ELEMENT_SELECT:
                    if (!this.IsLocked)
                    {
                        // Saves the preset and indices that SettingsEditDoneCallback compares
                        // against, then opens the settings editor on the element index carried by
                        // the event. Nothing happens while the component is locked.
                        _activePreset = _presetSelector.Selection;
                        _activeSeqNum = _rmd.actSeqNum;
                        _activeVolNum = _rmd.fixedVolNum;
                        _settingsComp.Invoke(this.SettingsEditDoneCallback);
                        _settingsComp.SelectElement((Int32)uiEvent.EventReference, true);
                        Boolean editMade = EditDefBase.GetEditMade();
                    }

                    break;
                case UIEventCode.BT_HELP:
                    ExecHelp();
                    break;
                case UIEventCode.BT_LAMP:
                    _selector.IncrementInstrumentLightLevel();
                    break;
                default:
                    // Unhandled events go to the main frame, and its result is returned.
                    bQuit = _mf.EventHandler(uiEvent);
                    break;
            }
            return bQuit;
        }

    }



    /// <summary>
    /// value and display string pair for a text selector
    /// </summary>
    public struct SetupTextSelector
    {
        /// <summary>
        /// Value and display string pair; the constructor assigns both fields.
        /// </summary>
        public Int32 value;
        public String dispString;
        public SetupTextSelector(Int32 value, String dispString)
        {
            this.value = value;
            this.dispString = dispString;
        }
    }
}
