/*
 * Runs an advanced pipetting mode. It shows the settings on the pipette frame and copies each one
 * to the remote display proxy, then drives aspirate, blowout and reset programs through the mode
 * manager, the pipette engine and the monitor component. The settings are volume (single, fixed
 * list or sequence), speeds, mix, cycle count and preset. EventHandler is the entry point:
 * COMP_ENTER runs Entry, which fetches sibling components before Setup, and COMP_REENTER runs
 * Reentry after flags are adjusted. The shared flags _newParmDef and _needsBlowout decide whether
 * Setup rebuilds every block or only refreshes them, and which left soft key is shown.
 */
using System;

using Jalbevio.Development.E4Remote;

using RemoteMethods = Jalbevio.Development.E4Remote.RemoteMethods;

using UIE = Jalbevio.Development.UIEngine;
using Jalbevio.Development.UIApplication.Properties;

namespace Jalbevio.Development.UIApplication
{
    public class UicAdvanced : UIE.UIComponent
    {
        public const string ModuleID = "Advanced";

        UicMonCtrl _monCtrl;
        UicSettings _settingsComp;
        UicOptions _optionsComp;
        ArrayEditComp _arrayEditComp;
        EditComp _editComp;
        UicActiveSelector _selector;

        MainFrame _mf;
        PipetteFrame _pf;
        PipetteDataProxy _pdp;
        ModelConfiguration _mc;
        PipetteStatus _ps;
        AdvancedModeData _amd;
        ModeManagerProxy _mmp;
        PipetteEngineProxy _pep;
        PresetManager _pmp;
        RemoteDisplayProxy _rdp;
        TerminalUserData _tud;

        OptionsDef _optionsDef;

        /// <summary>
        /// Set true by the blowout and reset runs and false by a normal run, so that returning from
        /// the monitor after a blowout or reset does not advance the volume sequence.
        /// </summary>
        bool _runningBlowout;
        /// <summary>
        /// True after a normal run when auto blowout is off. While set, the left soft key becomes
        /// Reset, selector events no longer exit the mode, and on reentry only the lamp button
        /// stays enabled.
        /// </summary>
        bool _needsBlowout;
        /// <summary>
        /// Set to -1 at the start of each run so the first mix or blowout instruction switches the
        /// speed box to mix speed. After that it holds the last mix counter shown, so the label is
        /// only redrawn when the counter changes.
        /// </summary>
        int _lastMixCycle;

        string[] _helpText;
        HelpPage _helpPage;

        /// <summary>
        /// Set by Entry and by returning from options so the next Setup rebuilds every block;
        /// BuildParameterBlocks clears it.
        /// </summary>
        bool _newParmDef;

        string _speedLabel;
        string _combSpeedStr;
        string _fixedVolLabel;
        string _volSeqLabel;
        string _mixLabel;
        string _mixVolStr;

        SetupElementDef _seVolume;
        SetupElementDef _seVolFixed;
        SetupElementDef _seVolSeq;
        SetupElementDef _seSpeed;
        SetupElementDef _seCycleCnt;
        SetupElementDef _sePresets;
        SetupElementDef _seAspSpeed;
        SetupElementDef _seDspSpeed;
        SetupElementDef _seMixSpeed;
        SetupElementDef _seMixVolume;
        SetupElementDef _seMixCycles;
        SetupElementDef _seMix;
        SetupElementDef[] _speedArrayDef;
        SetupElementDef[] _mixArrayDef;
        SetupElementDef[] _fixedVolDefs;
        SetupElementDef[] _volSeqDefs;

        EditDefArray _edVolSeqArray;
        EditDefArray _edFixedVolArray;

        TextSelector _presetSelector;
        /// <summary>
        /// These three hold the preset selection and the sequence and fixed indices as they were
        /// when an element was selected for editing. If the preset selection is unchanged
        /// afterwards, the indices are restored; otherwise they go back to 0.
        /// </summary>
        uint _activePreset;
        byte _activeSeqNum;
        byte _activeVolNum;

        /// <summary>
        /// Caches the singleton proxies and the data blocks of the pipette data proxy. The other
        /// sibling components are looked up in Entry, but the active selector is fetched here
        /// because EventHandler uses it before any COMP_ENTER handling.
        /// </summary>
        public UicAdvanced()
            : base("Advanced")
        {
            _mf = MainFrame.Instance;
            _pf = PipetteFrame.Instance;
            _pdp = PipetteDataProxy.Instance;
            _mc = _pdp.ModelConfiguration;
            _ps = _pdp.PipetteStatus;
            _amd = _pdp.AdvancedModeData;
            _mmp = ModeManagerProxy.Instance;
            _pep = PipetteEngineProxy.Instance;
            _pmp = PresetManager.Instance;
            _rdp = RemoteDisplayProxy.Instance;
            _tud = TerminalUserData.Instance;
            _selector = (UicActiveSelector)_uie.GetComponentById("ActiveSelector");
        }

        /// <summary>
        /// Builds a new three-paragraph help page on each call.
        /// </summary>
        protected override Object GetHelpPage()
        {
            _helpText = new string[3];
            _helpText[0] = Resources.PID_HE_Operations_include_s;
            _helpText[1] = Resources.PID_HE_Provides_mix__blowou;
            _helpText[2] = Resources.PID_HE_Volume__speed__mix_a;
            _helpPage = new HelpPage(Resources.PID_HE_Advanced_Mode, _helpText, true);
            return _helpPage;
        }

        public void SK_Options()
        {
            _optionsComp.Invoke(_optionsDef, IsLocked);
        }

        /// <summary>
        /// If both modes are flagged, sequence takes precedence; OptionChangeCallback normally
        /// keeps the two mutually exclusive.
        /// </summary>
        public void SK_NextVolume()
        {
            if (_amd.volSeqOn)
                NextSequence();
            else if (_amd.fixedVolOn)
                NextFixed();
        }

        /// <summary>
        /// Rebuilds every display element from scratch, on the frame and on the remote display
        /// alike. It must run before UpdateParameterBoxes, which dereferences _seSpeed and the
        /// volume and mix elements it creates.
        /// </summary>
        void BuildParameterBlocks()
        {
             _pf.Clear();
             _rdp.RemoveAllSettingsElements();

             if (!IsLocked)
                 _pf.DefaultDispMode = SetupDispMode.SELECTABLE;
             else
                _pf.DefaultDispMode = SetupDispMode.VIEW;
            
            // Exactly one volume element is made: a 14-slot fixed-volume array, a 16-slot sequence
            // array, or one plain volume field when neither mode is on.
            if (_amd.fixedVolOn)
            {
                _fixedVolDefs = new SetupElementDef[14];
                // The summary element shows the currently active fixed volume, not the whole list.
                ushort activeVolFX = _amd.getFixedVolFX(_amd.fixedVolNum);
                for (int i = 1; i <= 14; i++)
                {
                    EditDefFixedPtText edit_v2 = EditHelper.GetModelVolumeEditDef(null);
                    ushort v = _amd.getFixedVolFX(i - 1);
                    _fixedVolDefs[i - 1] = new SetupElementDef(i.ToString() + ".", "", _amd.fixVolFXRefs[i - 1],
                        FormatCode.VOLUME, edit_v2);
                }
                // The editor receives the number of valid entries and the active index;
                // GetSetupElementData reads both back after an edit.
                _edFixedVolArray = new EditDefArray(_fixedVolDefs, Resources.PID_LC_Fixed_Volumes_ + " " + _mc.unitStr, _amd.fixVolCount, _amd.fixedVolNum);
                _seVolFixed = new SetupElementDef("", "", activeVolFX, FormatCode.VOLUME_UNITS, _edFixedVolArray);
                _pf.AddElement(_seVolFixed);

                _rdp.AddSettingsElement(_seVolFixed);
            }

            else if (_amd.volSeqOn)
            {
                _volSeqDefs = new SetupElementDef[16];

                ushort fX = _amd.getVolSeqFX(_amd.actSeqNum);
                for (int i = 1; i <= 16; i++)
                {
                    EditDefFixedPtText edit_Vs2 = EditHelper.GetModelVolumeEditDef(null);
                    _volSeqDefs[i - 1] = new SetupElementDef(i.ToString() + ".", "", _amd.volSeqFXRefs[i - 1],
                        FormatCode.VOLUME, edit_Vs2);
                }
                _edVolSeqArray = new EditDefArray(_volSeqDefs, Resources.PID_LC_Sequenced_Volumes_ + " " + _mc.unitStr, _amd.volSeqCount, _amd.actSeqNum);
                _seVolSeq = new SetupElementDef("", "", fX, FormatCode.VOLUME_UNITS,_edVolSeqArray);
                _pf.AddElement(_seVolSeq);

                _rdp.AddSettingsElement(_seVolSeq);
            }
            else
            {
                EditDefFixedPtText edit_v1 = EditHelper.GetModelVolumeEditDef(null);
                _seVolume = new SetupElementDef(Resources.PID_LB_Volume, "", _amd.aspFxVolRef, FormatCode.VOLUME_UNITS, edit_v1);
                _pf.AddElement(_seVolume);

                _rdp.AddSettingsElement(_seVolume);
            }

            // Each speed editor accepts 1 up to the model's speed count.
            EditDefIntText editSpeed = new EditDefIntText(1, _mc.numSpeeds);
            _seAspSpeed = new SetupElementDef(Resources.PID_LB_Aspirate, "",  _amd.aspSpdNumRef, FormatCode.UINT8, editSpeed);
            EditDefIntText editSpeed1 = new EditDefIntText(1, _mc.numSpeeds);
            _seDspSpeed = new SetupElementDef(Resources.PID_LB_Dispense, "",  _amd.dspSpdNumRef, FormatCode.UINT8, editSpeed1);

            // The speed array holds aspirate at index 0 and dispense at index 1, plus mix at index
            // 2 only when mix is on.
            if (_amd.mixOn)
            {
                _speedArrayDef = new SetupElementDef[3];
                EditDefIntText editSpeed2 = new EditDefIntText(1, _mc.numSpeeds);
                _seMixSpeed = new SetupElementDef(Resources.PID_LB_Mix, "", _amd.mixSpdNumRef, FormatCode.UINT8, editSpeed2);
                _speedArrayDef[2] = _seMixSpeed;
            }
            else _speedArrayDef = new SetupElementDef[2];

            _speedArrayDef[0] = _seAspSpeed;
            _speedArrayDef[1] = _seDspSpeed;

            _speedLabel = Resources.PID_LB_Asp_Dsp_Spd;
            // The summary joins the two speeds with two spaces, e.g. aspirate 3 and dispense 5
            // give "3  5".
            _combSpeedStr = _amd.aspSpdNum.ToString() + "  " + _amd.dspSpdNum.ToString();

            EditDefArray edSpeedArrary = new EditDefArray(_speedArrayDef, Resources.PID_LB_Cycle_Speeds, -1, 0);
            _seSpeed = new SetupElementDef(_speedLabel, "", _combSpeedStr, FormatCode.TEXT, edSpeedArrary);

            _pf.AddElement(_seSpeed);

            _rdp.AddSettingsElement(_seSpeed);

            if (_amd.mixOn)
            {
                _mixArrayDef = new SetupElementDef[2];
                EditDefFixedPtText editMixVol = EditHelper.GetModelVolumeEditDef(null);
                _seMixVolume = new SetupElementDef(Resources.PID_LB_Volume, "", _amd.mixFxVolRef, FormatCode.VOLUME_UNITS, editMixVol);
                // Mix cycles are editable from 1 to 99, while the cycle counter accepts 0 to
                // 99999.
                EditDefIntText editMixCycles = new EditDefIntText(1, 99);
                _seMixCycles = new SetupElementDef(Resources.PID_LB_Cycles, "", _amd.mixCountRef, FormatCode.MIX_CYCLES, editMixCycles);

                _mixArrayDef[0] = _seMixVolume;
                _mixArrayDef[1] = _seMixCycles;

                // The mix summary puts the cycle count in the label and the mix volume in the
                // value.
                _mixLabel = Resources.PID_LB_Mix_Cyc + " " + Formatter.FormatData(_amd.mixCount, FormatCode.MIX_CYCLES);
                _mixVolStr = Formatter.FormatData(_amd.mixFxVol, FormatCode.VOLUME_UNITS);

                EditDefArray edMixArrary = new EditDefArray(_mixArrayDef, Resources.PID_LB_Mix_Settings, -1, 0);
                _seMix = new SetupElementDef(_mixLabel, "", _mixVolStr, FormatCode.TEXT, edMixArrary);

                _pf.AddElement(_seMix);

                _rdp.AddSettingsElement(_seMix);
            }

            if (_amd.cycleCountOn)
            {
                EditDefIntText editCycleCount = new EditDefIntText(0, 99999);
                _seCycleCnt = new SetupElementDef(Resources.PID_LB_Cycle_Count, "", _ps.cycleCtrRef, FormatCode.UINT32, editCycleCount);

                _pf.AddElement(_seCycleCnt);

                _rdp.AddSettingsElement(_seCycleCnt);
            }

            // The preset selector appears only when it offers more than one entry. An existing
            // preset element is reused unless Setup or an options reentry has set _sePresets to
            // null.
            if (_presetSelector.Count > 1)
            {
                if (_sePresets == null)
                {
                    EditDefTextSelector editPreset = new EditDefTextSelector();
                    _sePresets = new SetupElementDef("", "", _presetSelector, FormatCode.TEXTSELECTOR, editPreset, SetupDispOption.PRESET);
                }
                _pf.AddElement(_sePresets, 4);
                _rdp.AddSettingsElement(_sePresets, 4);
            }

            // Brings the labels up to date and sets the display mode before the change listener is
            // attached.
            UpdateParameterBoxes();

            _pf.SetChangeListener(new SetupElementChangeListener(ElementChangeListener));
            _newParmDef = false;
        }

        /// <summary>
        /// Refreshes labels and values of the existing elements from the current data without
        /// rebuilding them, then pushes everything to the remote display.
        /// </summary>
        void UpdateParameterBoxes()
        {
            _speedLabel = Resources.PID_LB_Asp_Dsp_Spd;
            _seSpeed._label1 = _speedLabel;
            // Restores the combined aspirate and dispense text, which ExecNewInstCallback replaces
            // with a single speed while a program runs.
            _combSpeedStr = _amd.aspSpdNum.ToString() + "  " + _amd.dspSpdNum.ToString();
            _seSpeed.DataObjectValue = _combSpeedStr;
            _pf.DisplayData(_seSpeed);

            if (_amd.mixOn)
            {
                _mixLabel = Resources.PID_LB_Mix_Cyc + " " + Formatter.FormatData(_amd.mixCount, FormatCode.MIX_CYCLES);
                _mixVolStr = Formatter.FormatData(_amd.mixFxVol, FormatCode.VOLUME_UNITS);

                _seMix._label1 = _mixLabel;
                _seMix.DataObjectValue = _mixVolStr;
                _pf.DisplayData(_seMix);
            }

            if (_amd.fixedVolOn)
            {
                // Labels are 1-based: fixedVolNum 0 shows as 1.
                _fixedVolLabel = Resources.PID_LC_Fixed_Vol_ + " " + (_amd.fixedVolNum + 1).ToString();
                _seVolFixed._label1 = _fixedVolLabel;

                ushort activeVolFX = _amd.getFixedVolFX(_amd.fixedVolNum);
                
                _seVolFixed._dataRef = activeVolFX;
                _pf.DisplayData(_seVolFixed);
            }

            if (_amd.volSeqOn)
            {
                // For example, actSeqNum 2 with volSeqCount 5 puts 3 and 5 into the label around
                // the resource texts.
                _volSeqLabel = Resources.PID_LC_Vol_ + " " + (_amd.actSeqNum + 1).ToString() + " " + Resources.PID_LC__of_ + " " + _amd.volSeqCount.ToString();

                _seVolSeq._label1 = _volSeqLabel;

                ushort fX = _amd.getVolSeqFX(_amd.actSeqNum);

                _seVolSeq._dataRef = fX;
                _pf.DisplayData(_seVolSeq);
            }

            if (_amd.cycleCountOn)
                _pf.DisplayData(_seCycleCnt);

            if (!IsLocked)
                _pf.DefaultDispMode = SetupDispMode.SELECTABLE;
            else
                _pf.DefaultDispMode = SetupDispMode.VIEW;

            _rdp.UpdateSettingsElements();
        }

        /// <summary>
        /// Drops back to the non-preset state: selection 0 is the entry that ElementChangeListener
        /// treats as "no preset". The method always returns true.
        /// </summary>
        bool ClearActivePreset()
        {
            bool presetCleared = false;

            _pmp.DisableCurrentPreset(RemoteMethods.UIC_ADVANCED);

            _presetSelector.Selection = 0;
            presetCleared = true;

            if (_sePresets != null)
                _pf.DisplayData(_sePresets);

            return presetCleared;
        }

        /// <summary>
        /// Called by the settings component when an edit ends. It copies array edits into the mode
        /// data and decides whether the active preset still applies.
        /// </summary>
        public void SettingsEditDoneCallback(SetupElementDef se)
        {
            bool presetCleared = false;
            if (se == _seVolFixed || se == _seVolSeq)
            {
                // A volume-array edit can itself clear the preset; the returned flag feeds the
                // check below.
                presetCleared = _arrayEditComp.EndVolChanged();
                GetSetupElementData();
            }

            if (se == _sePresets)
            {
                // A different preset restarts both volume indices at 0. The same preset restores
                // the indices saved at ELEMENT_SELECT.
                if ((uint)_presetSelector.Selection != _activePreset)
                {
                    _amd.actSeqNum = 0;
                    _amd.fixedVolNum = 0;
                }
                else
                {
                    _amd.actSeqNum = _activeSeqNum;
                    _amd.fixedVolNum = _activeVolNum;
                }
            }
            else if (EditDefBase.GetEditMade() || presetCleared)
            {
                // Any real edit to another element makes the values differ from the preset, so the
                // preset is dropped.
                ClearActivePreset();
            }
            
            UpdateParameterBoxes();
            _pf.DisplayData(se);
        }

        /// <summary>
        /// Keeps fixed volume and volume sequence mutually exclusive: turning either one on turns
        /// the other off. Every option change except OPTION_PL also clears the active preset.
        /// </summary>
        public void OptionChangeCallback(OptionCode oc)
        {
            if (oc == OptionCode.OPTION_FV)
            {
                if (_amd.fixedVolOn)
                    _amd.volSeqOn = false;
            }
            else if (oc == OptionCode.OPTION_VS)
            {
                if (_amd.volSeqOn)
                    _amd.fixedVolOn = false;
            }

            if (oc != OptionCode.OPTION_PL)
                ClearActivePreset();
        }

        /// <summary>
        /// Reacts only to changes of the preset element. Selection above 0 loads the preset of that
        /// name and refreshes the data; selection 0 switches to non-preset settings.
        /// </summary>
        public void ElementChangeListener(SetupElementDef se)
        {
            if (se == this._sePresets)
            {
                String presetName = _presetSelector.ToString();

                if (_presetSelector.Selection > 0)
                {
                    _pmp.SelectPreset(RemoteMethods.UIC_ADVANCED, presetName);
                    _amd.RefreshAll();
                }
                else
                {
                    _pmp.SelectNonPreset(RemoteMethods.UIC_ADVANCED);
                }

                if ((uint)_presetSelector.Selection == _activePreset)
                {
                    _amd.actSeqNum = _activeSeqNum;
                    _amd.fixedVolNum = _activeVolNum;
                }
                else
                {
                    _amd.actSeqNum = 0;
                    _amd.fixedVolNum = 0;
                }
                
                // Options and blocks are rebuilt because the preset can switch modes on or off.
                // Focus then goes to the frame's last index and the edit component is synchronised
                // with it.
                LoadOptions();
                BuildParameterBlocks();
                _pf.CurrentIndex = _pf.LastIndex;
                _pf.SetElementMode(_pf.LastIndex, SetupDispMode.ACTIVE);
                _editComp.SetItemNumber(_pf.CurrentIndex);
            }
        }

        /// <summary>
        /// Called by the monitor for each new engine instruction while a normal run executes. It
        /// swaps the speed box to the speed currently in use, tracks mix progress, and returns true
        /// only while a mix is being followed.
        /// </summary>
        bool ExecNewInstCallback(PeOpcode peOpcode, bool isWaiting)
        {
            bool updateSettings = false;
            bool doTimeout = false;

            // After a reset nothing is updated and false is returned.
            if (_monCtrl.WasReset())
                return doTimeout;

            if (peOpcode == PeOpcode.ASPIRATE)
            {
                _speedLabel = Resources.PID_LB_Asp_Speed;
                _combSpeedStr = _amd.aspSpdNum.ToString();
                _seSpeed._label1 = _speedLabel;
                _seSpeed._dataRef = _combSpeedStr;
                _pf.DisplayData(_seSpeed);
                updateSettings = true;
            }

            else if (peOpcode == PeOpcode.DISPENSE)
            {
                _speedLabel = Resources.PID_LB_Dsp_Speed;
                _combSpeedStr = _amd.dspSpdNum.ToString();
                _seSpeed._label1 = _speedLabel;
                _seSpeed._dataRef = _combSpeedStr;
                _pf.DisplayData(_seSpeed);
                updateSettings = true;
            }

            else if (peOpcode == PeOpcode.MIX || peOpcode == PeOpcode.BLOWOUT)
            {
                // Only the first mix or blowout instruction of a run shows the mix speed, because
                // _lastMixCycle is -1 only until the first counter is recorded.
                if (_amd.mixOn && _lastMixCycle < 0)
                {
                    _speedLabel = Resources.PID_LB_Mix_Speed;
                    _combSpeedStr = _amd.mixSpdNum.ToString();
                    _seSpeed._label1 = _speedLabel;
                    _seSpeed._dataRef = _combSpeedStr;
                    _pf.DisplayData(_seSpeed);
                    updateSettings = true;
                }

                if (_amd.mixOn && !_monCtrl.WasReset() && !_monCtrl.MixBypassed())
                {
                    _ps.mixCtrRef.Refresh();

                    // A mix count of 0 always updates the label. Otherwise the label updates only
                    // while the counter is below the target: with mixCount 3, counters 1 and 2
                    // update it but 3 does not.
                    if ((_amd.mixCount == 0) || (_ps.mixCtr < _amd.mixCount))
                    {
                        if (_lastMixCycle != _ps.mixCtr)
                        {
                            _mixLabel = Resources.PID_LB_Mix_Cyc + " " + _ps.mixCtr.ToString();
                            _seMix._label1 = _mixLabel;
                            _pf.UpdateLabel(_seMix);
                            _lastMixCycle = _ps.mixCtr;
                            updateSettings = true;
                        }
                    }

                    doTimeout = true;
                }

                if (_amd.cycleCountOn)
                {
                    _ps.cycleCtrRef.Refresh();
                    _pf.DisplayData(_seCycleCnt);
                    updateSettings = true;
                }
            }

            // The remote display is only refreshed when something visible changed.
            if (updateSettings)
                _rdp.UpdateSettingsElements();

            return doTimeout;
        }

        /// <summary>
        /// Copies results of the array editors back into the mode data. For a sequence only the
        /// count is copied; for fixed volumes the active index is copied as well.
        /// </summary>
        void GetSetupElementData()
        {
            if (_amd.volSeqOn && (_edVolSeqArray != null))
            {
                _amd.volSeqCount = (byte)_edVolSeqArray._validCount;
            }

            else if (_amd.fixedVolOn && (_edFixedVolArray != null))
            {
                _amd.fixVolCount = (ushort)_edFixedVolArray._validCount;
                _amd.fixedVolNum = (byte)_edFixedVolArray._activeElement;
            }
        }

        /// <summary>
        /// Creates a new options definition each call, bound to the live flag references of the
        /// mode data, and refreshes the main frame icons from it.
        /// </summary>
        void LoadOptions()
        {
            _optionsDef = new OptionsDef();

            _optionsDef.fixedVolOnRef = _amd.fixedVolOnRef;
            _optionsDef.volSeqOnRef = _amd.volSeqOnRef;
            _optionsDef.mixOnRef = _amd.mixOnRef;
            _optionsDef.autoBoOnRef = _amd.autoBlowoutOnRef;
            _optionsDef.ccOnRef = _amd.cycleCountOnRef;
            _optionsDef.mode = UI_Mode.CM_ADVANCED;
            // The save-settings label is only overridden when presets are enabled.
            if (_pmp.GetPresetEnabled())
            {
                _optionsDef.saveSettingsLabel = Resources.PID_SK_SELECT;
            }
            _optionsDef.ocCallback = new OptionChangeCallback(OptionChangeCallback);
            _optionsComp.UpdateMainFrameIcons(_optionsDef);
        }


        /// <summary>
        /// Configures the main frame and the remote titles, then rebuilds or refreshes the blocks
        /// depending on _newParmDef.
        /// </summary>
        protected override void Setup()
        {
            base.Setup();

            _mf.SetButtonsForAspDsp();
            _mf.Title = Resources.PID_MT_ADVANCED;
            _rdp.SetTitle(_mf.Title);
            _mf.Subtitle = Resources.PID_ST_ASPIRATE;
            _rdp.SetSubTitle(_mf.Subtitle);

            // Left soft key priority: Reset while a blowout is pending, otherwise Next Volume when
            // a volume list is active, otherwise no key.
            if (_needsBlowout)
                _mf.SetSoftKey(SoftKey.LEFT, Resources.PID_SK_RESET, new SoftKeyHandler(ResetProgramAndRun), true);

            else if (_amd.fixedVolOn || _amd.volSeqOn)
                _mf.SetSoftKey(SoftKey.LEFT, Resources.PID_SK_NEXT_VOL, new SoftKeyHandler(SK_NextVolume), true);

            else
                _mf.ClearSoftKey(SoftKey.LEFT);

            _mf.SetSoftKey(SoftKey.RIGHT, Resources.PID_SK_OPTIONS, new SoftKeyHandler(SK_Options), true);

            _mf.EnableRightSKGraphic();
            _pf.ShowFrame();
            _pf.SelectTip(true);
            if (_newParmDef)
            {
                // On a rebuild the preset list is reloaded. If a preset is selected it is applied
                // again, keeping the sequence index only if it still fits: index 4 with a new
                // count of 3 becomes 0.
                _presetSelector = _pmp.LoadModePresetSelector(RemoteMethods.UIC_ADVANCED);

                if (_presetSelector.Selection != 0)
                {
                    byte seqNum = _amd.actSeqNum;
                    _pmp.SelectPreset(RemoteMethods.UIC_ADVANCED, _presetSelector.ToString());
                    _amd.RefreshAll();

                    if (seqNum >= _amd.volSeqCount) _amd.actSeqNum = 0;
                    else _amd.actSeqNum = seqNum;
                    _amd.actSeqNumRef.Update();
                }
          
                // Cleared so BuildParameterBlocks creates a new preset element bound to the newly
                // loaded selector.
                _sePresets = null;
                BuildParameterBlocks();
            }
            
            else
                UpdateParameterBoxes();
        }

        /// <summary>
        /// Handles first entry into the mode. Sibling components are fetched before LoadOptions and
        /// Setup because both use _optionsComp, and Setup also uses the monitor and settings
        /// components indirectly.
        /// </summary>
        void Entry()
        {
            _newParmDef = true;

            _pf.Reset();
            _needsBlowout = false;
            _sePresets = null;

            _monCtrl = (UicMonCtrl)_uie.GetComponentById("MonCtrl");
            _settingsComp = (UicSettings)_uie.GetComponentById("Settings");
            _optionsComp = (UicOptions)_uie.GetComponentById("Options");
            _editComp = (EditComp)_uie.GetComponentById("EditComp");
            _arrayEditComp = (ArrayEditComp)_uie.GetComponentById("ArrayEditComp");

            // The data block is relinked before it is refreshed and before option references are
            // taken from it.
            _amd.Relink();
            _amd.RefreshAll();
            LoadOptions();

            _pf.EnableDisplayVolume = true;
            _pf.DisplayVolumeFX = 0;
            // The tip display starts empty, with its capacity set to the model's total volume.
            _pf.TipCapacityFX = _mc.totalVolumeFX;
            _pf.TipContentFX = 0;

            Setup();

            if (IsLocked)
                _mf.AddOptionIcon(OptionIcon.LOCKED);

            _mf.SetUpDownButtonEnable(true, true);
            _mf.EnableFunctionButtons(true);
        }

        /// <summary>
        /// Handles return from another component. Setup rebuilds or refreshes depending on the
        /// _newParmDef value set by EventHandler just before this call.
        /// </summary>
        void Reentry()
        {
            _amd.UpdateAll();
            _ps.UpdateAll();
            _ps.RefreshAll();
            Setup();
            _rdp.UpdateSettingsElements();
        }

        /// <summary>
        /// Starts a normal aspirate run from the current settings and hands monitoring to the
        /// monitor component with ExecNewInstCallback.
        /// </summary>
        void ProgramAndRun()
        {
            _lastMixCycle = -1;

            // A mix count of 0 with mix enabled runs in mix-bypass mode.
            bool mixBypass = _amd.mixOn && (_amd.mixCount == 0);

            _mf.SetUpDownButtonEnable(false, false);
            _mmp.AdvancedPipetProgram();

            _runningBlowout = false;
            // Without auto blowout, a separate blowout or reset is required before the mode can be
            // left.
            _needsBlowout = !_amd.autoBlowoutOn;

            _pep.ExecuteProgram();
            _monCtrl.InvokeMix(new MonCtrlNewInstListener(ExecNewInstCallback),
                true, false, _amd.dspSpdNum, mixBypass);

            // The volume shown during the run is limited to the active volume of whichever volume
            // mode is on.
            if (_amd.fixedVolOn) _monCtrl.LimitVolumeDisplay(_amd.getFixedVolFX(_amd.fixedVolNum));
            else if (_amd.volSeqOn) _monCtrl.LimitVolumeDisplay(_amd.getVolSeqFX(_amd.actSeqNum));
            else _monCtrl.LimitVolumeDisplay(_amd.aspFxVol);
        }

        /// <summary>
        /// Runs a blowout at dispense speed. _runningBlowout keeps the next monitor reentry from
        /// advancing the sequence.
        /// </summary>
        void BlowoutProgramAndRun()
        {
            _mf.SetUpDownButtonEnable(false, true);
            _mf.Subtitle = Resources.PID_ST_BLOWOUT;
            _runningBlowout = true;

            _mmp.BlowoutProgram(_amd.dspSpdNum);

            _pep.ExecuteProgram();
            _monCtrl.Invoke(null, false, true, _amd.dspSpdNum);

            _needsBlowout = false;
        }

        /// <summary>
        /// Runs a reset program, clears the pending blowout and returns the sequence to its first
        /// volume.
        /// </summary>
        void ResetProgramAndRun()
        {
            _mf.SetUpDownButtonEnable(false, false);
            _mf.Subtitle = Resources.PID_ST_RESET;
            _runningBlowout = true;

            _mmp.ResetPipetProgram(_amd.dspSpdNum);

            _pep.ExecuteProgram();
            _monCtrl.InvokeReset();

            _needsBlowout = false;
            _amd.actSeqNum = 0;
            _amd.UpdateAll();
        }

        /// <summary>
        /// Advances cyclically: index 3 with count 4 becomes 4, which is not below 4, so it wraps
        /// to 0. The array editor's active element follows, so the next edit opens on the new
        /// volume.
        /// </summary>
        void NextSequence()
        {
            _amd.actSeqNum = (byte)(_amd.actSeqNum + 1);
            if (_amd.actSeqNum >= _amd.volSeqCount) _amd.actSeqNum = 0;

            _edVolSeqArray._activeElement = _amd.actSeqNum;
            _amd.UpdateAll();
            UpdateParameterBoxes();
            _rdp.UpdateSettingsElements();
        }

        /// <summary>
        /// Same wrap-around as NextSequence, applied to the fixed-volume list.
        /// </summary>
        void NextFixed()
        {
            _amd.fixedVolNum = (byte)(_amd.fixedVolNum + 1);
            if (_amd.fixedVolNum >= _amd.fixVolCount) _amd.fixedVolNum = 0;

            _edFixedVolArray._activeElement = _amd.fixedVolNum;
            _amd.UpdateAll();
            UpdateParameterBoxes();
            _rdp.UpdateSettingsElements();
        }

        /// <summary>
        /// Returns false for every event handled here. Only events passed to the main frame in the
        /// default case can report use.
        /// </summary>
        public override bool EventHandler(UIE.UIEvent uiEvent)
        {
            bool uiEventUsed = false;

            // Selector events leave the mode unless a blowout is pending; in that case the event
            // falls through to the switch below.
            if (_selector.IsSelectorEvent(ref uiEvent))
            {
                if (!_needsBlowout)
                {
                    _uie.ExitToCaller(uiEvent);
                    return true;
                }
            }
            switch (uiEvent.EventCode)
            {
                case UIE.UIEventCode.COMP_ENTER:
                    Entry();
                    break;

                case UIE.UIEventCode.COMP_REENTER:
                    // After a normal run the sequence advances to the next volume. A reset or
                    // failed operation clears the pending blowout and restarts the sequence.
                    if (uiEvent.EventReference == _monCtrl)
                    {
                        if (_amd.volSeqOn && !_runningBlowout)
                            NextSequence();

                        if (_monCtrl.WasReset() || _monCtrl.OperationFailed())
                        {
                            _needsBlowout = false;
                            _amd.actSeqNum = 0;
                        }
                    }
                    else if (uiEvent.EventReference == _optionsComp)
                    {
                        // Options may have changed modes or loaded a preset, so the next Setup
                        // rebuilds everything and the preset element is recreated.
                        _newParmDef = true;
                        if (_optionsComp.PresetLoaded()) 
                            _amd.RefreshAll();
                        else 
                            _amd.UpdateAll();

                        _sePresets = null;                        
                    }
                    else if (uiEvent.EventReference == _settingsComp)
                    {
                        _tud.AdvancedMixCyclesSaveRef.Update();

                        // Settings may have shortened the sequence, so an index past the new end
                        // goes back to 0.
                        if (_amd.actSeqNum >= _amd.volSeqCount) _amd.actSeqNum = 0;
                    }

                    _mf.SetUpDownButtonEnable(true, true);
                    if (!_needsBlowout)
                        _mf.EnableFunctionButtons(true);
                    else
                    {
                        _mf.EnableFunctionButtons(false);
                        _selector.EnableLampButton(true);
                    }

                    Reentry();
                    break;

                case UIE.UIEventCode.COMP_EXIT:
                    _pf.Reset();
                    _rdp.Reset();
                    break;

                case UIE.UIEventCode.COMP_UPDATE:
                    // While the basket sensor is active the up button is marked inactive, which
                    // blocks BT_ASP_UP below.
                    if (ButtonManager.Instance.BasketSensorActive)
                        _mf.UpButtonActive = false;
                    else
                        _mf.UpButtonActive = true;
                    break;

                case UIE.UIEventCode.BT_DSP_UP:
                    BlowoutProgramAndRun();
                    break;

                case UIE.UIEventCode.BT_ASP_UP:
                    if (_mf.UpButtonActive)
                        ProgramAndRun();
                    break;

                case UIE.UIEventCode.ELEMENT_SELECT:
                    if (!IsLocked)
                    {
                        // Snapshot used by SettingsEditDoneCallback to tell whether the preset
                        // selection changed during the edit.
                        _activePreset = _presetSelector.Selection;
                        _activeSeqNum = _amd.actSeqNum;
                        _activeVolNum = _amd.fixedVolNum;

                        _settingsComp.Invoke(new SettingsEditDoneCallback(SettingsEditDoneCallback));
                        _settingsComp.SelectElement((int)uiEvent.EventReference, true);
                        _settingsComp.SetMixSaveReference(_tud.AdvancedMixCyclesSaveRef);
                        // Called with its result dropped before editing begins;
                        // SettingsEditDoneCallback reads the same call after the edit.
                        EditDefBase.GetEditMade();
                    }
                    break;

                case UIE.UIEventCode.BT_HELP:
                    ExecHelp();
                    break;

                case UIE.UIEventCode.BT_LAMP:
                    _selector.IncrementInstrumentLightLevel();
                    break;

                default:
                    uiEventUsed = _mf.EventHandler(uiEvent);
                    break;
            }

            return uiEventUsed;
        }
    }
}
