/*
 * Runs the dilute mode screen of a pipette UI. Entry and Setup build setup elements from the
 * dilute mode data and mirror them on the remote display. Edits come back through the settings,
 * array edit and options callbacks. The aspirate button compiles and starts a dilution program,
 * and ExecNewInstCallback updates the labels as the monitor reports each new instruction. The
 * flags _needsBlowout, _newParmDef, _firstDispense and _lastMixCycle carry state between runs,
 * re-entries and rebuilds, and they decide which buttons and soft keys are offered.
 */
using System;
using Jalbevio.Development.RAP;
using Jalbevio.Development.UIEngine;
using Jalbevio.Development.E4Remote;
using Jalbevio.Development.UIApplication.Properties;

namespace Jalbevio.Development.UIApplication
{
    class UicDilute : UIComponent
    {
        #region Member Data
        /// <summary>
        /// Component id passed to the base class; other components look this one up by the same id.
        /// </summary>
        public const string          ModuleID = "Dilute";
        private UicMonCtrl           _monCtrl;
        private UicSettings          _settingsComp;
        private UicOptions           _optionsComp;
        private ArrayEditComp        _arrayEditComp;
        private EditComp             _editComp;

        /// <summary>
        /// Singletons cached by the constructor; the sibling UI components above are resolved
        /// later, in Entry.
        /// </summary>
        private MainFrame            _mf;
        private PipetteFrame         _pf;
        private PipetteDataProxy     _pdp;
        private ModelConfiguration   _mc;
        private PipetteStatus        _ps;
        private DiluteModeData       _dmd;
        private ModeManagerProxy     _mmp;
        private PipetteEngineProxy   _pep;
        private PresetManager        _pmp;
        private RemoteDisplayProxy   _rdp;
        private TerminalUserData     _tud;

        private OptionsDef _optionsDef;
        private TextSelector _presetSelector;

        private UicActiveSelector _selector;

        private ushort[] _vsAspVols;

        private SetupElementDef      _sePresets;
        private SetupElementDef      _seVolume;
        private SetupElementDef      _seVolume1;
        private SetupElementDef      _seVolume2;
        /// <summary>
        /// Sixteen per-entry definitions that exist only while volume sequencing is on; they are
        /// wrapped in _edVolSeqArray.
        /// </summary>
        private SetupElementDef[]    _volSeqDefs;
        private SetupElementDef      _seVolSeq;
        private EditDefArray         _edVolSeqArray;

        private SetupElementDef      _seAspSpeed;
        private SetupElementDef      _seDspSpeed;
        private SetupElementDef      _seMixSpeed;
        private SetupElementDef[]    _speedArrayDef;
        private SetupElementDef[]    _volumeArrayDef;
        private SetupElementDef[]    _mixArrayDef;
        private SetupElementDef      _seSpeed;

        private SetupElementDef      _seCycleCnt;

        private SetupElementDef      _seMix;
        private SetupElementDef      _seMixVolume;
        private SetupElementDef      _seMixCycles;

        private string               _speedLabel;
        private string               _combSpeedStr;
        
        /// <summary>
        /// Set to -1 by ProgramAndRun so that the first MIX or BLOWOUT instruction switches the
        /// speed display to mix speed. After that it holds the last mix count shown, so the label
        /// changes only when the counter moves.
        /// </summary>
        private int                  _lastMixCycle = 0;
        /// <summary>
        /// True while a dilution without auto blowout awaits a manual blowout. While it is set,
        /// selector events are not passed to the caller and the left soft key offers a reset.
        /// </summary>
        private bool                 _needsBlowout = false;

        private string[]             _helpText;
        private HelpPage             _helpPage;
        /// <summary>
        /// When true, the next Setup reloads the preset selector and rebuilds every setup element
        /// instead of only refreshing values.
        /// </summary>
        private bool _newParmDef = false;

        /// <summary>
        /// Set by ProgramAndRun so that, in sequenced mode, the first aspirate report of a run does
        /// not advance the sequence.
        /// </summary>
        private bool _firstDispense;
        #endregion

        public UicDilute()
            : base(ModuleID)
        {
            _mf  = MainFrame.Instance;
            _pf  = PipetteFrame.Instance;
            _pdp = PipetteDataProxy.Instance;
            _mc  = _pdp.ModelConfiguration;
            _ps  = _pdp.PipetteStatus;
            _dmd = _pdp.DiluteModeData;
            _mmp = ModeManagerProxy.Instance;
            _pep = PipetteEngineProxy.Instance;
            _pmp = PresetManager.Instance;
            _rdp = RemoteDisplayProxy.Instance;
            _tud = TerminalUserData.Instance;

            // Sixteen entries, the same as the maximum length of the volume sequence used
            // elsewhere in this class.
            _vsAspVols = new ushort[16];

            // The active selector is resolved at construction, unlike the other components,
            // because EventHandler checks it before any COMP_ENTER.
            _selector = (UicActiveSelector)_uie.GetComponentById(UicActiveSelector.ModuleID);
        }

        /// <summary>
        /// Builds a new help page from four resource paragraphs on every call.
        /// </summary>
        protected override object GetHelpPage()
        {
           _helpText = new string[4];
           _helpText[0] = Resources.PID_HE_Allows_in_tip_diluti;
           _helpText[1] = Resources.PID_HE_Operations_include_a;
           _helpText[2] = Resources.PID_HE_Provides_mix__blowou;
           _helpText[3] = Resources.PID_HE_Volume__speed__mix_a;
           _helpPage = new HelpPage(Resources.PID_HE_Dilute_Mode, _helpText, true);
           return _helpPage;
        }

        /// <summary>
        /// Opens the options component with the definition built by LoadOptions and the current
        /// lock state.
        /// </summary>
        public void SK_Options()
        {
            _optionsComp.Invoke(_optionsDef, this.IsLocked);
        }

        #region Setup Element Constructors
        //===============================================================
        // BuildParameterBlocks: Clears the current set of setup elements
        // and loads a new set based on the curent settings (_dmd).
        //===============================================================
        private void BuildParameterBlocks()
        {
            // The frame and the remote display are cleared together, so both end up holding the
            // same element list in the same order.
            int i;

            // The volume element is the first one added after the clear. EventHandler relies on
            // this when it treats element reference 0 as the volume element.
            _pf.Clear();
            _rdp.RemoveAllSettingsElements();

            if(this.IsLocked)
                _pf.DefaultDispMode = SetupDispMode.VIEW;
            else
                _pf.DefaultDispMode = SetupDispMode.SELECTABLE;

            //============================
            // Create Volume setup element
            //============================
            if(_dmd.volSeqOn) 
            {
                // Sequenced mode shows one element backed by a 16-entry array editor, and its
                // value is the volume of the active sequence entry.
                _volSeqDefs = new SetupElementDef[16];

                for(i = 1; i <= 16; i++)
                {
                    EditDefFixedPtText edVol = EditHelper.GetModelVolumeEditDef();

                    _volSeqDefs[i - 1] = new SetupElementDef(i.ToString() + ".", "", _dmd.volSeqFXRefs[i - 1], FormatCode.VOLUME, edVol);
                }

                ushort val = _dmd.getVolSeqFX((int)_dmd.actSeqNum);

                // The array editor is told how many entries are currently valid (volSeqCount) and
                // which entry is active (actSeqNum).
                _edVolSeqArray = new EditDefArray(_volSeqDefs,
                     Resources.PID_LC_Sequenced_Volumes_ + " " + _mc.unitStr,
                     _dmd.volSeqCount,
                     _dmd.actSeqNum);

                _seVolSeq = new SetupElementDef("", "", val, FormatCode.VOLUME_UNITS, _edVolSeqArray);

                _pf.AddElement(_seVolSeq);          // add setup element to pipette frame
                _rdp.AddSettingsElement(_seVolSeq); // add create setup element
            } 
            else 
            {
                // Unsequenced mode edits the two aspiration volumes as a pair. The summary element
                // is text that UpdateParameterBoxes later rewrites depending on aspNum.
                EditDefFixedPtText edVol1    = EditHelper.GetModelVolumeEditDef();
                _seVolume1 = new SetupElementDef(Resources.PID_LB_Asp_1, "", _dmd.asp1FxVolumeRef, FormatCode.VOLUME_UNITS, edVol1);

                EditDefFixedPtText edVol2 = EditHelper.GetModelVolumeEditDef();
                _seVolume2 = new SetupElementDef(Resources.PID_LB_Asp_2, "", _dmd.asp2FxVolumeRef, FormatCode.VOLUME_UNITS, edVol2);

                _volumeArrayDef = new SetupElementDef[2];
                _volumeArrayDef[0] = _seVolume1;
                _volumeArrayDef[1] = _seVolume2;

                EditDefArray edVolArr = new EditDefArray(_volumeArrayDef, Resources.PID_LB_Dilute_Volumes, -1, 0);

                ushort val1   = _dmd.asp1FxVolume;
                String dataString = Formatter.FormatData(val1, FormatCode.VOLUME_UNITS);                

                _seVolume = new SetupElementDef(Resources.PID_LB_Volume_One, "", dataString, FormatCode.TEXT, edVolArr);

                _pf.AddElement(_seVolume);          // add setup element to pipette frame
                _rdp.AddSettingsElement(_seVolume); // add create setup element

                _volumeArrayDef = new SetupElementDef[2];
            }

            //=========================================
            // Create Aspirate & Dispense setup element
            //=========================================
            EditDefIntText edAspSpeed = new EditDefIntText(1, _mc.numSpeeds);
            // Speed limits run from 1 to the model's number of speeds for aspirate, dispense and
            // mix alike.
            _seAspSpeed = new SetupElementDef(Resources.PID_LB_Aspirate, "", _dmd.aspSpdNumRef, FormatCode.UINT8, edAspSpeed);

            EditDefIntText edDspSpeed = new EditDefIntText(1, _mc.numSpeeds);
            _seDspSpeed = new SetupElementDef(Resources.PID_LB_Dispense, "", _dmd.dspSpdNumRef, FormatCode.UINT8, edDspSpeed);

            //======================================
            // Create Mix speed setup elements
            //======================================

            if(_dmd.mixOn)
            {
                // With mixing on, the speed array gets a third slot, and mix speed is placed at
                // index 2 after the aspirate and dispense speeds.
                _speedArrayDef = new SetupElementDef[3];

                EditDefIntText edMixSpeed = new EditDefIntText(1, _mc.numSpeeds);
                _seMixSpeed = new SetupElementDef(Resources.PID_LB_Mix, "", _dmd.mixSpdNumRef, FormatCode.UINT8, edMixSpeed);

                _speedArrayDef[2] = _seMixSpeed;
            }
            else
                _speedArrayDef = new SetupElementDef[2];

            _speedArrayDef[0] = _seAspSpeed;
            _speedArrayDef[1] = _seDspSpeed;

            _speedLabel = Resources.PID_LB_Asp_Dsp_Spd;

            // Summary text joins the two speed numbers with two spaces, e.g. speeds 3 and 5 give
            // "3  5".
            _combSpeedStr = _dmd.aspSpdNum.ToString() + "  " + _dmd.dspSpdNum.ToString();

            EditDefArray edSpeedArr = new EditDefArray(_speedArrayDef, Resources.PID_LB_Cycle_Speeds, -1, 0);

            _seSpeed = new SetupElementDef(_speedLabel, "", _combSpeedStr, FormatCode.TEXT, edSpeedArr);   // create setup element

            _pf.AddElement(_seSpeed);           // add setup element to pipette frame
            _rdp.AddSettingsElement(_seSpeed);  // add create setup element

            //============================
            // Create Mix setup element
            //============================
            if(_dmd.mixOn)
            {
                _mixArrayDef = new SetupElementDef[2];

                EditDefFixedPtText edMixVol = EditHelper.GetModelVolumeEditDef();
                _seMixVolume = new SetupElementDef(Resources.PID_LB_Volume, "", _dmd.mixFxVolRef, FormatCode.VOLUME_UNITS, edMixVol);

                // Mix cycles can be edited from 1 to 99, although a stored count of 0 is still
                // handled elsewhere as continuous mixing.
                EditDefIntText edMixCycles = new EditDefIntText(1, 99);
                _seMixCycles = new SetupElementDef(Resources.PID_LB_Cycles, "", _dmd.mixCountRef, FormatCode.MIX_CYCLES, edMixCycles);

                _mixArrayDef[0] = _seMixVolume;
                _mixArrayDef[1] = _seMixCycles;

                String setupMixCycles = Resources.PID_LB_Mix_Cyc + " " + Formatter.FormatData(_dmd.mixCount, FormatCode.MIX_CYCLES);
                String setupMixVol    = Formatter.FormatData(_dmd.mixFxVol, FormatCode.VOLUME_UNITS);

                EditDefArray edMixArr = new EditDefArray(_mixArrayDef, Resources.PID_LB_Mix_Settings, -1, 0);

                _seMix = new SetupElementDef(setupMixCycles, "", setupMixVol, FormatCode.TEXT, edMixArr);

                _pf.AddElement(_seMix);          // add setup element to pipette frame
                _rdp.AddSettingsElement(_seMix); // add create setup element
            }

            //============================
            // Create Cycle count element
            //============================
            if(_dmd.cycleCountOn)
            {
                // The cycle counter element is bound to the pipette status counter, not to the
                // mode data, so it shows the running count.
                EditDefIntText edCycleCnt = new EditDefIntText(0, 99999);
                _seCycleCnt = new SetupElementDef(Resources.PID_LB_Cycle_Count, "", _ps.cycleCtrRef, FormatCode.UINT32, edCycleCnt);

                _pf.AddElement(_seCycleCnt);
                _rdp.AddSettingsElement(_seCycleCnt);
            }
            
            //============================
            // Create Preset setup element
            //============================
            if(_presetSelector.Count > 1) 
            {
                // The preset element is created once per selector and reused on rebuilds. Setup
                // and EventHandler null it whenever a new selector may be loaded, so it cannot
                // keep pointing at an old selector.
                if(_sePresets == null) 
                {
                    EditDefTextSelector presetsEditDef = new EditDefTextSelector();
                    _sePresets = new SetupElementDef("", "", _presetSelector, FormatCode.TEXTSELECTOR, 
                                                                        presetsEditDef, SetupDispOption.PRESET);
                }

                // The preset element is inserted at position 4 in both the frame and the remote
                // display, and only when there is more than one selector entry to choose from.
                _pf.AddElement(_sePresets, 4);   
                _rdp.AddSettingsElement(_sePresets, 4);
            }

            // Labels and values are filled in only after all elements exist, because
            // UpdateParameterBoxes writes into _seSpeed, _seMix and the volume element.
            UpdateParameterBoxes();

            _pf.SetChangeListener(ElementChangeListener); // Called when someone makes a change in the parameter list

            // Clearing the flag lets later Setup calls only refresh values until a mode entry or
            // an options change asks for a rebuild again.
            _newParmDef = false;
        }

        /// <summary>
        /// UpdateParameterBoxes: Refreshes the displayed setup elements
        /// from the curent settings (_dmd).
        /// </summary>
        private void UpdateParameterBoxes()
        {
            // Restores the combined idle label and value that ExecNewInstCallback replaces during
            // a run with the speed of the current step.
            _speedLabel = Resources.PID_LB_Asp_Dsp_Spd;
            _seSpeed._label1 = _speedLabel;
            _combSpeedStr = _dmd.aspSpdNum.ToString() + "  " + _dmd.dspSpdNum.ToString();
            _seSpeed.DataObjectValue = _combSpeedStr;

            _pf.DisplayData(_seSpeed);

            if(_dmd.mixOn)
            {
                String stringVal  = Resources.PID_LB_Mix_Cyc + " " + Formatter.FormatData(_dmd.mixCount, FormatCode.MIX_CYCLES);
                _seMix._label1 = stringVal;
                String stringVal2 = Formatter.FormatData(_dmd.mixFxVol, FormatCode.VOLUME_UNITS);
                _seMix.DataObjectValue = stringVal2;

                _pf.DisplayData(_seMix);
            }

            if(_dmd.volSeqOn) 
            {
                // The label shows a one-based position, e.g. actSeqNum 0 with volSeqCount 3 gives
                // "Vol 1 of 3".
                String stringVal = Resources.PID_LC_Vol_ + " " + (_dmd.actSeqNum + 1) + " " + Resources.PID_LC__of_ + " " + _dmd.volSeqCount;
                _seVolSeq._label1 = stringVal;

                ushort val = _dmd.getVolSeqFX(_dmd.actSeqNum);
                _seVolSeq._dataRef = val;

                _pf.DisplayData(_seVolSeq);
            } 
            else 
            {
                // aspNum 1 shows air, aspNum 2 shows the second volume, and any other value,
                // including 0 before a run, shows the first volume.
                if(_dmd.aspNum == 1) 
                {
                    _seVolume._dataRef  = "AIR";
                    _seVolume._label1 = "";
                } 
                else if(_dmd.aspNum == 2) 
                {
                    ushort val = _dmd.asp2FxVolume;
                    String stringVal = Formatter.FormatData(val, FormatCode.VOLUME_UNITS);
                    _seVolume._dataRef = stringVal;
                    _seVolume._label1 = Resources.PID_LB_Volume_Two;
                } 
                else 
                {
                    ushort val = _dmd.asp1FxVolume;
                    String stringVal = Formatter.FormatData(val, FormatCode.VOLUME_UNITS);
                    _seVolume._dataRef = stringVal;
                    _seVolume._label1 = Resources.PID_LB_Volume_One;
                }

                _pf.DisplayData(_seVolume);
            }

            if(_dmd.cycleCountOn)
                _pf.DisplayData(_seCycleCnt);

            // Display mode is set again here because the lock state can change between rebuilds.
            if(this.IsLocked)
                _pf.DefaultDispMode = SetupDispMode.VIEW;
            else
                _pf.DefaultDispMode = SetupDispMode.SELECTABLE;

            _rdp.UpdateSettingsElements();
        }
        #endregion

        //===========================================================
        // SettingsEditDoneCallback: Invoked from the edit component
        //===========================================================
        public void SettingsEditDoneCallback(SetupElementDef se)
        {
            // For the sequence element, the array edit component reports separately whether the
            // end of the valid range changed. That change counts as an edit even if no value was
            // altered.
            bool editMade = false;
            if(se == _seVolSeq)
                editMade = _arrayEditComp.EndVolChanged();

            GetSetupElementData();
            UpdateParameterBoxes();
            _pf.DisplayData(se);

            // Any edit, except a choice made on the preset element itself, detaches the settings
            // from the active preset. ClearActivePreset returns true in every case, so the
            // redisplay depends only on the preset element existing.
            if(EditDefBase.GetEditMade() || editMade)
            {
                if(se != _sePresets)
                    if(ClearActivePreset() == true)
                        if(_sePresets != null)
                            _pf.DisplayData(_sePresets);
            }
        }
        /// <summary>
        /// Every option change except OPTION_PL drops the active preset, because the settings no
        /// longer match it.
        /// </summary>
        public void OptionChangeCallback(OptionCode oc)
        {
            if (oc != OptionCode.OPTION_PL)
            {
                ClearActivePreset();
            }
        }

        /// <summary>
        /// Reacts only to the preset element. Selection 0 stands for no preset, and any other
        /// choice loads that preset's values into the mode data before the options and elements are
        /// rebuilt.
        /// </summary>
        public void ElementChangeListener(SetupElementDef se)
        {         
            // Check if the element is the Presets selector   
            if(se == _sePresets)
            {
                String selectionStr = _presetSelector.ToString();
                if(_presetSelector.Selection != 0) 
                {
                    _pmp.SelectPreset(5, selectionStr);
                    _dmd.RefreshAll();
                }
                else
                    _pmp.SelectNonPreset(5);

                LoadOptions();
                BuildParameterBlocks();

                // After the rebuild, the frame's current index and the edit component's item
                // number are both set to the last index, so the two agree on which element is
                // active.
                _pf.CurrentIndex = _pf.LastIndex; // Enables proper setting of pipette frame index
                _pf.SetElementMode(_pf.LastIndex, SetupDispMode.ACTIVE);

                _editComp.SetItemNumber(_pf.CurrentIndex);
            }
        }

        /// <summary>
        /// Called by the monitor component for each instruction it reports during a run. isWaiting
        /// says whether the engine is waiting at that instruction. The return value is true only in
        /// the mix or blowout branch, when mixing is on and neither a reset nor a mix bypass has
        /// been reported.
        /// </summary>
        private bool ExecNewInstCallback(PeOpcode peOpcode, bool isWaiting)
        {
            bool updated       = false;
            bool continueExe   = false;

            // This occurs if "blowout" is waiting for the monitor thread to detect an axis congestion
            if(_monCtrl.WasReset()) 
            {
                // After a reset, the volume display that FreezeDisplayVolume may have stopped is
                // re-enabled, and nothing else is updated.
                _pf.EnableDisplayVolume = true;
                return continueExe;
            }

            if(peOpcode == PeOpcode.ASPIRATE) 
            {
                _speedLabel = Resources.PID_LB_Asp_Speed;
                _combSpeedStr = _dmd.aspSpdNum.ToString();
                _seSpeed._label1 = _speedLabel;
                _seSpeed._dataRef = _combSpeedStr;

                _pf.DisplayData(_seSpeed);           // Speed

                if(!_dmd.volSeqOn) 
                {
                    if(isWaiting) 
                    {
                        // Each waiting aspirate advances aspNum by one, starting from the 0 set by
                        // ProgramAndRun: the first shows the air gap and freezes the volume
                        // display, the second shows the second volume.
                        _dmd.aspNum = (byte)(_dmd.aspNum + 1);

                        if(_dmd.aspNum == 1) 
                        {
                            _pf.TipContentEnableAir();

                            _seVolume._dataRef  = Resources.PID_OP_AIR;
                            _seVolume._label1 = "";
                            _pf.FreezeDisplayVolume();
                        } 
                        else if(_dmd.aspNum == 2) 
                        {
                            _pf.TipContentEnableSecond();

                            // The displayed volume is shifted down by the air gap converted to
                            // fixed-point volume, so the second aspiration is shown net of the air
                            // already in the tip.
                            short vol = (short)(PipetteMethods.ConvertEUToFXVolume(_mc.modelCd, _mc.dltAirEU)*(-1));
                            _pf.SetDisplayVolumeOffset(vol);
                            _pf.EnableDisplayVolume = true; // Offset will be ignored without this call

                            ushort val = _dmd.asp2FxVolume;
                            String stringVal = Formatter.FormatData(val, FormatCode.VOLUME_UNITS);
                            _seVolume._dataRef = stringVal;
                            _seVolume._label1 = Resources.PID_LB_Volume_Two;
                        }

                        _pf.DisplayData(_seVolume);
                        
                        updated = true;
                    }
                } 
                else 
                {
                    // Ignore the first dispense on aspirate start after an axis congestion
                    if (_firstDispense)
                    {
                        // The first aspirate report of a sequenced run is consumed without
                        // advancing. If the engine is waiting, a BT_ASP_UP event is queued to
                        // drive the run on.
                        _firstDispense = false;
                        if (isWaiting)
                            _uie.QueueEvent(UIEventCode.BT_ASP_UP, null);
                    }
                    else
                    {
                        // Later reports advance to the next entry, e.g. actSeqNum 0 becomes 1, and
                        // the label then reads "Vol 2 of N" with that entry's volume.
                        _dmd.actSeqNum = (byte)(_dmd.actSeqNum + 1);
                        ushort val = _dmd.getVolSeqFX(_dmd.actSeqNum);
                        _seVolSeq._dataRef = val;
                        String stringVal = Resources.PID_LC_Vol_ + " " + (_dmd.actSeqNum + 1) + " " + Resources.PID_LC__of_ + " " + _dmd.volSeqCount;
                        _seVolSeq._label1 = stringVal;

                        _pf.DisplayData(_seVolSeq);
                        updated = true;
                    }
                }
            } 
            else if(peOpcode == PeOpcode.DISPENSE) 
            {
                _speedLabel = Resources.PID_LB_Dsp_Speed;
                _combSpeedStr = _dmd.dspSpdNum.ToString();
                _seSpeed._label1 = _speedLabel;
                _seSpeed._dataRef = _combSpeedStr;

                _pf.DisplayData(_seSpeed);           // Speed
                updated = true;
            }
            else if (peOpcode == PeOpcode.MIX || peOpcode == PeOpcode.BLOWOUT) 
            {
                // The switch to mix speed, with tip content and volume offset reset, happens only
                // while _lastMixCycle is still negative, i.e. before any mix count has been
                // recorded in this run.
                if(_dmd.mixOn && _lastMixCycle < 0)
                {
                    _pf.TipContentReset();
                    _speedLabel = Resources.PID_LB_Mix_Speed;
                    _combSpeedStr = _dmd.mixSpdNum.ToString();
                    _seSpeed._label1 = _speedLabel;
                    _seSpeed._dataRef = _combSpeedStr;

                    _pf.DisplayData(_seSpeed);           // Speed

                    _pf.SetDisplayVolumeOffset(0);
                }

                if (_dmd.mixOn && !_monCtrl.WasReset() && !_monCtrl.MixBypassed())       // Mix cycles
                {
                    _ps.mixCtrRef.Refresh();  // refresh mix cycle count

                    // A stored mix count of 0 keeps the label updating without limit. This matches
                    // forceContinueMix in ProgramAndRun.
                    if(_dmd.mixCount == 0 || _ps.mixCtr < _dmd.mixCount) 
                    {
                        // Update only after a mix cycle has been completed
                        if(_lastMixCycle != _ps.mixCtr) 
                        {
                            String stringVal  = Resources.PID_LB_Mix_Cyc + " " + _ps.mixCtr;
                            _seMix._label1 = stringVal;
                            _pf.UpdateLabel(_seMix);

                            _lastMixCycle = _ps.mixCtr;
                            updated = true;
                        }
                    }

                    continueExe = true;
                }
                if(_dmd.cycleCountOn)    // Cycle counts
                {
                    _ps.cycleCtrRef.Refresh();
                    _pf.DisplayData(_seCycleCnt);
                    updated = true;
                }
            }

            // The remote display is pushed only when some element actually changed.
            if (updated)
                _rdp.UpdateSettingsElements();

            return continueExe;
        }

        #region EDIT ARRAY METHODS
        /// <summary>
        /// Counts how many leading sequence entries fit in the tip capacity. For example, with
        /// capacity 1000 and entries 400, 400, 400, the running total passes 1000 at the third
        /// entry and 2 is returned. If all 16 fit, 16 is returned. The result is never below 1,
        /// even when the first entry alone exceeds capacity.
        /// </summary>
        private int MaxValidFixedVolume()
        {
            int count = 0;
            short totalOnArray = 0;
            short capacity = (short)(PipetteDataProxy.Instance.ModelConfiguration.totalVolumeFX);

            for(count = 0; count < 16; count++)
            {
                totalOnArray += (short)_dmd.getVolSeqFX(count);

                if(totalOnArray > capacity)
                    break;
            }

            if(count == 0)
                count = 1;

            return (count);
        }

        /// <summary>
        /// Called when the array editor's valid range ends. The requested count is clamped to what
        /// fits, e.g. a request for 5 with only 2 fitting stores and returns 2.
        /// </summary>
        private int ArrayExitEndVolCallback(int lastValid)
        {
            int maxValidCount = MaxValidFixedVolume();

            if(lastValid >= maxValidCount)
                lastValid = maxValidCount;

            _dmd.volSeqCount = (byte)lastValid;
            return lastValid;
        }

        /// <summary>
        /// Sets the upper limit of the volume being edited so that totals stay within tip capacity.
        /// For entries after the first and inside the valid range, the limit is capacity minus the
        /// sum of the earlier entries: capacity 1000 with entries 300 and 200 gives entry 2 a
        /// maximum of 500.
        /// </summary>
        private void ArrayEditSetupCallback(SetupElementDef sed, int elementNum)
        {
            int volCapacity = PipetteDataProxy.Instance.ModelConfiguration.totalVolumeFX;
            EditDefFixedPtText ve = (EditDefFixedPtText)sed._editDef;
 
            if(_dmd.volSeqOn) 
            {
                if(elementNum == 0 || elementNum >= _dmd.volSeqCount) 
                {
                    ve._max = EditHelper.GetModelMaxVolume();
                } 
                else 
                {
                    int totalOnArray = 0;

                    // If the earlier entries already exceed capacity, the sum is capped there, so
                    // the maximum drops to 0 rather than going negative.
                    for(int i = 0; i < elementNum; i++)
                    {
                        totalOnArray += (short)_dmd.getVolSeqFX(i);
                        if(totalOnArray > volCapacity)
                        {
                            totalOnArray = volCapacity;
                            break;
                        }
                    }

                    ve._max = volCapacity - totalOnArray;
                }
            }
            else 
            {
                // In two-aspiration mode, each volume's maximum leaves room for the other one,
                // e.g. capacity 1000 and a second volume of 300 cap the first at 700.
                if(elementNum == 0) 
                {
                    ve._max = volCapacity - _dmd.asp2FxVolume;
                }
                else 
                {
                    ve._max = volCapacity - _dmd.asp1FxVolume;
                }
            }
        }
        #endregion
        /// <summary>
        /// ProgramAndRun: compile a program to execute a dilution using parameters set in PBLs.
        /// </summary>
        private void ProgramAndRun()
        {
            // Run state is reset before the program is compiled: the mix display switch is
            // re-armed, the first sequenced aspirate will be skipped, and the sequence and
            // aspiration counters restart.
            _lastMixCycle = -1;
            _firstDispense = true;

            bool forceContinueMix = _dmd.mixOn && _dmd.mixCount == 0;

            _mf.SetUpDownButtonEnable(false, false);
            _pf.SetDisplayVolumeOffset(0);
            _dmd.actSeqNum = 0;
            _dmd.aspNum = 0;
            // Pushes the counters and settings to the mode data before DilutePipetProgram, and
            // RefreshAll afterwards reads back what the program step produced.
            _dmd.UpdateAll();
            if(!_dmd.volSeqOn)
            {
                // Without sequencing the tip also holds an air gap, so the displayed tip capacity
                // is the model's total volume plus that gap.
                short airVol = (short)PipetteMethods.ConvertEUToFXVolume(_mc.modelCd, _mc.dltAirEU);
                _pf.TipCapacityFX = _mc.totalVolumeFX + airVol;
            }
            _mmp.DilutePipetProgram();
            _dmd.RefreshAll();

            // The blowout flag must be set before the monitor starts, because EventHandler reads
            // it when the monitor component hands control back.
            if(!_dmd.autoBlowoutOn) 
            {
                // Without auto blowout the blowout must be triggered manually
                _needsBlowout = true;
            }

            _pep.ExecuteProgram();
            // The monitor is started after ExecuteProgram and is given ExecNewInstCallback to
            // drive the display while the program runs. forceContinueMix is passed when mixing has
            // no cycle limit.
            _monCtrl.InvokeMix(new MonCtrlNewInstListener(ExecNewInstCallback), true, false, _dmd.dspSpdNum, forceContinueMix);
        }

        private void BlowoutProgramAndRun()
        {
            // Only the down button stays enabled during a blowout.
            _mf.SetUpDownButtonEnable(false, true);
            _mf.Subtitle = Resources.PID_ST_BLOWOUT;
            _pf.SetDisplayVolumeOffset(0);
            _mmp.BlowoutProgram(_dmd.dspSpdNum);
            _pep.ExecuteProgram();
            _monCtrl.Invoke(null, false, true, _dmd.dspSpdNum);
            // The pending blowout is cleared once the blowout program has been started, which
            // re-enables selector exits and normal buttons on re-entry.
            _needsBlowout = false;
        }

        private void ResetProgramAndRun()
        {
            _mf.SetUpDownButtonEnable(false,false);
            _mf.Subtitle = Resources.PID_ST_RESET;
            _pf.SetDisplayVolumeOffset(0);
            _mmp.ResetPipetProgram(_dmd.dspSpdNum);   // Dispense speed used to prevent needing to jump speeds
            _pep.ExecuteProgram();
            _monCtrl.InvokeReset();

            _needsBlowout = false;
        }

        /// <summary>
        /// Disables the mode's current preset and moves the selector back to entry 0, the no-preset
        /// choice. Returns true in every case.
        /// </summary>
        private bool ClearActivePreset()
        {
            bool rc=false;
            _pmp.DisableCurrentPreset(5);
            _presetSelector.Selection = 0;
            rc=true;
            return(rc);
        }


        /// <summary>
        /// Copies the valid entry count from the sequence array editor back into the mode data and
        /// restarts the sequence at entry 0, so a shortened sequence cannot leave actSeqNum past
        /// its end.
        /// </summary>
        private void GetSetupElementData()
        {
            if(_dmd.volSeqOn)
            {
                if(_edVolSeqArray != null)
                {
                    _dmd.volSeqCount = (byte)_edVolSeqArray._validCount;
                    _dmd.actSeqNum = 0;
                }                
            }
            UpdateParameterBoxes();
        }

        /// <summary>
        /// Rebuilds the options definition from references into the mode data, so changes made in
        /// the options component reach the dilute settings directly. The select label is used only
        /// when presets are enabled.
        /// </summary>
        private void LoadOptions()
        {
            _optionsDef = new OptionsDef();

            _optionsDef.volSeqOnRef = _dmd.volSeqOnRef;

            _optionsDef.mixOnRef = _dmd.mixOnRef;
            _optionsDef.autoBoOnRef = _dmd.autoBlowoutOnRef;
            _optionsDef.ccOnRef = _dmd.cycleCountOnRef;
            _optionsDef.mode = UI_Mode.CM_DILUTE;

            if (_pmp.GetPresetEnabled())
            {
                _optionsDef.saveSettingsLabel = Resources.PID_SK_SELECT;
            }
            _optionsDef.ocCallback = OptionChangeCallback;

            _optionsComp.UpdateMainFrameIcons(_optionsDef);
        }

        #region Mode Entry / Exit / Reentry
        /// <summary>
        /// Shared by Entry and Reentry to redraw titles, soft keys and the frame. It rebuilds the
        /// setup elements only when _newParmDef is set and otherwise only refreshes their values.
        /// </summary>
        protected override void Setup()
        {
            base.Setup();

            _mf.SetButtonsForAspDsp();

            _mf.Title = Resources.PID_MT_DILUTE;
            _rdp.SetTitle(_mf.Title);

            _mf.Subtitle = Resources.PID_ST_ASPIRATE;
            _rdp.SetSubTitle(_mf.Subtitle);

            // The left soft key offers a reset only while a manual blowout is pending.
            if(_needsBlowout)
                _mf.SetSoftKey(SoftKey.LEFT, Resources.PID_SK_RESET, ResetProgramAndRun, true);
            else
                _mf.ClearSoftKey(SoftKey.LEFT);
                
            _mf.SetSoftKey(SoftKey.RIGHT, Resources.PID_SK_OPTIONS, SK_Options, true);
            _mf.EnableRightSKGraphic();

            _pf.ShowFrame();
            _pf.SelectTip(true);

            if(_newParmDef)     // Build setup elements after entering a new mode
            {
                // A fresh selector is loaded and any selected preset is applied before the
                // rebuild. The old preset element is dropped so that BuildParameterBlocks wraps
                // the new selector.
                _presetSelector = _pmp.LoadModePresetSelector(5);
                if(_presetSelector.Selection != 0) 
                {
                    _pmp.SelectPreset(5, _presetSelector.ToString());
                    _dmd.RefreshAll();
                }
                _dmd.actSeqNum = 0;
                _sePresets = null;

                BuildParameterBlocks();
            }
            else
                UpdateParameterBoxes();
        }

        /// <summary>
        /// Full initialisation used on COMP_ENTER and COMP_RERENDER. The sibling components must be
        /// resolved here before Setup and LoadOptions use them, and _newParmDef is set so that
        /// Setup builds every element.
        /// </summary>
        private void Entry()
        {
            _pf.Reset();
            _newParmDef = true;
            _needsBlowout = false;
            _sePresets = null;

            _monCtrl = (UicMonCtrl)_uie.GetComponentById(UicMonCtrl.ModuleID);
            _settingsComp = (UicSettings)_uie.GetComponentById(UicSettings.ModuleID);
            _optionsComp = (UicOptions)_uie.GetComponentById(UicOptions.ModuleID);
            _editComp = (EditComp)_uie.GetComponentById(EditComp.ModuleID);
            _arrayEditComp = (ArrayEditComp)_uie.GetComponentById(ArrayEditComp.ModuleID);

            _dmd.Relink();
            _dmd.RefreshAll();

            LoadOptions();

            _pf.EnableDisplayVolume = true;
            _pf.DisplayVolumeFX = 0;
            // Tip capacity starts at the model total. ProgramAndRun may later enlarge it by the
            // air gap.
            _pf.TipCapacityFX = (ushort)_mc.totalVolumeFX;

            _pf.TipContentFX = 0;

            Setup();
            if (this.IsLocked == true)
                _mf.AddOptionIcon(OptionIcon.LOCKED);

            _mf.SetUpDownButtonEnable(true,true);
            _mf.EnableFunctionButtons(true);

        }
    
        /// <summary>
        /// Used after another component returns control: values are pushed and pulled again and the
        /// frame is redrawn without a full reset.
        /// </summary>
        private void Reentry()
        {
            _dmd.UpdateAll();
            _ps.UpdateAll();
            _ps.RefreshAll();

            _pf.TipCapacityFX = (ushort)_mc.totalVolumeFX;

            Setup();

            _rdp.UpdateSettingsElements();
        }
        #endregion

        public override bool EventHandler(UIEvent uiEvent)
        {
            bool rc = false;

            // While a blowout is pending, selector events are not turned into an exit, so the mode
            // cannot be left with liquid still in the tip.
            if (_selector.IsSelectorEvent(ref uiEvent) && !_needsBlowout)
            {
                _uie.ExitToCaller(uiEvent);
                return true;
            }
            switch(uiEvent.EventCode) 
            {
                case UIEventCode.COMP_ENTER:
                    _dmd.actSeqNum = 0;
                    _dmd.aspNum = 0;
                    // A sequence count of 0 is raised to 1, so there is always at least one entry
                    // to show and run.
                    if(_dmd.volSeqCount == 0)
                        _dmd.volSeqCount = 1;
                    Entry();
                    break;
                case UIEventCode.COMP_REENTER:
                    // Returning from the monitor always resets the volume offset, the sequence and
                    // aspiration counters and the tip content. The pending blowout is also cleared
                    // if the run was reset or failed.
                    if(uiEvent.EventReference == _monCtrl) 
                    {
                        if(_monCtrl.WasReset() || _monCtrl.OperationFailed()) 
                        {
                            _needsBlowout = false;
                        }

                        _pf.SetDisplayVolumeOffset(0);
                        _dmd.actSeqNum = 0;
                        _dmd.aspNum = 0;
                        _pf.TipContentReset();
                    } 
                    else if(uiEvent.EventReference == _optionsComp) 
                    {
                        // Returning from the options component forces a full rebuild. The data is
                        // refreshed from storage if a preset was loaded and pushed otherwise.
                        _newParmDef = true;
                        if(_optionsComp.PresetLoaded())
                            _dmd.RefreshAll();
                        else
                            _dmd.UpdateAll();

                        _sePresets = null;
                    } 
                    else if(uiEvent.EventReference == _settingsComp) 
                    {
                        _tud.DiluteMixCyclesSaveRef.Update();
                        // The array edit callbacks attached in ELEMENT_SELECT are detached again
                        // once the settings component is done.
                        _arrayEditComp.SetEndVolCallback(null);
                        _arrayEditComp.SetEditSetupCallback(null);
                        GetSetupElementData();
                    }
                    // With a blowout pending, only the lamp button and the down button stay
                    // usable, and the down button triggers BlowoutProgramAndRun.
                    if(_needsBlowout) 
                    {
                        _mf.EnableFunctionButtons(false);
                        _selector.EnableLampButton(true);
                        _mf.SetUpDownButtonEnable(false, true);
                    }
                    else
                    {
                        _mf.EnableFunctionButtons(true);
                        _mf.SetUpDownButtonEnable(true, true);
                    }
                    Reentry();
                    break;
                case UIEventCode.COMP_RERENDER:
                    Entry();
                    break;
                case UIEventCode.COMP_EXIT:
                    _pf.Reset();
                    _rdp.Reset();
                    break;
                case UIEventCode.COMP_UPDATE:
                    if (!_needsBlowout)     // Do nothing if blowout is needed
                    {
                        // The up button is inactive while the basket sensor is active. BT_ASP_UP
                        // checks the same flag before starting a run.
                        if (ButtonManager.Instance.BasketSensorActive)
                            _mf.UpButtonActive = false;
                        else
                            _mf.UpButtonActive = true;
                    }
                    break;
                case UIEventCode.BT_DSP_UP:
                    BlowoutProgramAndRun();
                    break;
                case UIEventCode.BT_ASP_UP:
                    if (_mf.UpButtonActive)     // Run only while the up button is active
                        ProgramAndRun();
                    break;
                case UIEventCode.ELEMENT_SELECT:             // Enter the settings menu
                    if (this.IsLocked)
                    {   // No editing while the mode is locked
                        break;
                    }
                    // Reference 0 is the volume element, the first one built. Only it gets the
                    // callbacks that limit sequence and aspiration volumes.
                    if((int)uiEvent.EventReference == 0) 
                    { 
                        // Volume element: attach the array edit callbacks
                        _arrayEditComp.SetEndVolCallback(ArrayExitEndVolCallback);
                        _arrayEditComp.SetEditSetupCallback(ArrayEditSetupCallback);
                    }              
                    _settingsComp.Invoke(SettingsEditDoneCallback);
                    _settingsComp.SelectElement((int)uiEvent.EventReference, true);
                    _settingsComp.SetMixSaveReference(_tud.DiluteMixCyclesSaveRef);
                    EditDefBase.GetEditMade();
                    break;
                case UIEventCode.BT_HELP:
                    this.ExecHelp();
                    break;
                case UIEventCode.BT_LAMP:
                    _selector.IncrementInstrumentLightLevel();
                    break;
                default:
                    // Unhandled events go to the main frame, and its result is returned. Handled
                    // cases return false except the selector exit.
                    rc = _mf.EventHandler(uiEvent);
                    break;
            }
            return rc;
        }
    }

}
