/*
 * Drives the multi-dispense mode screen of a pipette UI. It builds editable setup elements for
 * volume, aliquot count, speeds and presets, programs the pipette engine for aspirate/dispense,
 * blowout and reset cycles, and tracks progress while a monitor component runs them. Three volume
 * schemes share the same code paths: an aliquot volume times a count, a list of fixed volumes
 * stepped through by a soft key, and a volume sequence split into several aspirations.
 * EventHandler is the entry point: COMP_ENTER runs Entry, which loads mode data and options and
 * calls Setup, and COMP_REENTER runs Reentry when the monitor, options or settings component
 * returns. The shared mode data (_mmd) holds the indices and volumes that the editor callbacks,
 * the run path and the display updates all read and write, and it is synchronised through
 * UpdateAll and RefreshAll.
 */
using Jalbevio.Development.E4Remote;
using Jalbevio.Development.RAP;
using Jalbevio.Development.UIEngine;
using System;

namespace Jalbevio.Development.UIApplication
{
    /// <summary>
    /// UI component registered under the MultiDisp id. The fields below cache singleton proxies,
    /// the setup elements it builds, and run-state flags that decide the soft keys and what each
    /// monitor return means.
    /// </summary>
    public class UicMultiDisp : UIComponent
    {
        public const string ModuleID = "MultiDisp";
        /// <summary>
        /// Upper bound on aliquots per aspiration. MaxAliquots and the aliquot-volume edit path cap
        /// with the literal 64, which equals this value.
        /// </summary>
        private const int MAX_ALIQUOTS = 64;
        private UicMonCtrl _monCtrl;
        private UicSettings _settingsComp;
        private UicOptions _optionsComp;
        private ArrayEditComp _arrayEditComp;
        private EditComp _editComp;
        private UicActiveSelector _selector;
        private MainFrame _mf;
        private PipetteFrame _pf;
        private PipetteDataProxy _pdp;
        private ModelConfiguration _mc;
        private PipetteStatus _ps;
        private MultiDispModeData _mmd;
        private ModeManagerProxy _mmp;
        private PipetteEngineProxy _pep;
        private PresetManager _pmp;
        private RemoteDisplayProxy _rdp;
        private TerminalUserData _tud;
        private OptionsDef _optionsDef;
        private byte aliqCountSave;
        /// <summary>
        /// Per-aspiration volume totals for a volume sequence, filled by CalculateVolSeqParms and
        /// indexed by _mmd.vsAspNum. The 16 slots match the 16 sequence entries, and each entry
        /// opens at most one new aspiration, so the aspiration count cannot exceed 16.
        /// </summary>
        private ushort[] _vsAspVols;
        private int[] _vsAliqsPerAsp;
        /// <summary>
        /// Set once a run is programmed. Cleared by a blowout, a reset, or a monitor return after a
        /// reset or failure. While it is set, Setup offers Reset and Blowout instead of Options.
        /// </summary>
        private bool _needsBlowout;
        /// <summary>
        /// Set when this component itself starts a blowout or a reset, so the next monitor return
        /// does not advance the volume-sequence aspiration. Reentry clears it after one use, and a
        /// reset or failed monitor return sets it again.
        /// </summary>
        private bool _uiInitedBOReset;
        /// <summary>
        /// True while a volume-sequence cycle is part way through. It selects the Reset/Blowout
        /// soft keys, decides whether UpdateParameterBoxes treats the screen as idle, and tells the
        /// engine program whether a new cycle starts.
        /// </summary>
        private bool _midCycle;
        /// <summary>
        /// Aliquots dispensed in the current run. ProgramAndRun zeroes it, and each DISPENSE
        /// instruction increments it for the "n of m" count display.
        /// </summary>
        private int _currAliqNum;
        private string[] _helpText;
        private HelpPage _helpPage;
        /// <summary>
        /// When true, the next Setup reloads the preset selector and rebuilds every setup element.
        /// It is set on entry and after the options component returns, and BuildParameterBlocks
        /// clears it.
        /// </summary>
        private bool _newParmDef;
        private string _speedLabel;
        private string _combSpeedStr;
        private string _fixedVolAliqLabel;
        private string _volSeqAliqLabel;
        private string _volSeqVolLabel;
        private SetupElementDef _seVolume;
        private SetupElementDef _seAliqVolume;
        private SetupElementDef _seAliqNumber;
        private SetupElementDef _seVolFixed;
        private SetupElementDef _seVolSeq;
        private SetupElementDef _seSpeed;
        private SetupElementDef _sePresets;
        private SetupElementDef _seAspSpeed;
        private SetupElementDef _seDspSpeed;
        private SetupElementDef[] _speedArrayDef;
        private SetupElementDef[] _fixedVolDefs;
        private SetupElementDef[] _volSeqDefs;
        private EditDefFixedPtText _edAliqVol;
        private EditDefIntText _edAliqNum;
        private EditDefArray _edVolSeqArray;
        private EditDefArray _edFixedVolArray;
        private TextSelector _presetSelector;
        /// <summary>
        /// Snapshot taken on ELEMENT_SELECT, together with the three fields below, before editing
        /// starts. If the same preset is kept, the sequence index, fixed-volume index and aliquot
        /// count are restored instead of zeroed.
        /// </summary>
        private uint _activePreset;
        private byte _activeSeqNum;
        private byte _activeVolNum;
        private byte _activeAliqCount;
        private int _aspVolFx;
        /// <summary>
        /// True after a run is programmed, so the first blowout uses the waiting blowout program;
        /// later blowouts use the plain one.
        /// </summary>
        private bool _firstBlowout;
        /// <summary>
        /// Set on a DISPENSE instruction. The next instruction callback consumes it to advance the
        /// sequence index and to drop the first-aliquot correction from the display offset.
        /// </summary>
        private bool _nextAliqPending;

        /// <summary>
        /// Caches the singleton proxies and the mode data objects taken from the data proxy. The
        /// other helper components are looked up in Entry, so their fields stay null until
        /// COMP_ENTER.
        /// </summary>
        public UicMultiDisp()
          : base("MultiDisp")
        {
            this._mf = MainFrame.Instance;
            this._pf = PipetteFrame.Instance;
            this._pdp = PipetteDataProxy.Instance;
            this._mc = this._pdp.ModelConfiguration;
            this._ps = this._pdp.PipetteStatus;
            this._mmd = this._pdp.MultiDispModeData;
            this._mmp = ModeManagerProxy.Instance;
            this._pep = PipetteEngineProxy.Instance;
            this._pmp = PresetManager.Instance;
            this._rdp = RemoteDisplayProxy.Instance;
            this._tud = TerminalUserData.Instance;
            this._vsAspVols = new ushort[16];
            this._vsAliqsPerAsp = new int[16];
            this._selector = (UicActiveSelector)this._uie.GetComponentById("ActiveSelector");
            this._midCycle = false;
        }

        /// <summary>
        /// Builds a new help page from three localized paragraphs and a localized title on each
        /// call, and caches it in the fields.
        /// </summary>
        protected override object GetHelpPage()
        {
            this._helpText = new string[3];
            this._helpText[0] = Jalbevio.Development.UIApplication.Properties.Resources.PID_HE_Allows_multi_aliquot;
            this._helpText[1] = Jalbevio.Development.UIApplication.Properties.Resources.PID_HE_Operations_include_single_aliq;
            this._helpText[2] = Jalbevio.Development.UIApplication.Properties.Resources.PID_HE_Aliquot_and_speed_se;
            this._helpPage = new HelpPage(Jalbevio.Development.UIApplication.Properties.Resources.PID_HE_Multi_Dispense_Mode, this._helpText, true);
            return (object)this._helpPage;
        }

        public void SK_Options()
        {
            this._optionsComp.Invoke(this._optionsDef, this.IsLocked);
        }

        public void SK_Reset()
        {
            this.ResetProgramAndRun();
        }

        /// <summary>
        /// Starts the blowout program first, then has the monitor set its auto-blowout release.
        /// </summary>
        public void SK_Blowout()
        {
            this.BlowoutProgramAndRun();
            this._monCtrl.SetAutoBlowoutRelease();
        }

        public void SK_Pause()
        {
        }

        public void SK_Resume()
        {
        }

        /// <summary>
        /// Does nothing unless fixed-volume mode is on. Otherwise SetupFixedVolume advances and
        /// wraps the index and resets the aliquot count for the new volume.
        /// </summary>
        public void SK_NextVolume()
        {
            if (!this._mmd.fixedVolOn)
                return;
            this.SetupFixedVolume(true, true);
        }

        /// <summary>
        /// Rebuilds the setup frame and the remote display's element list from scratch for the
        /// active volume scheme, then appends the speed pair and, when there is a choice, the
        /// preset selector. Element 0 is the aspiration volume shown in VIEW mode. It ends by
        /// refreshing values, installing the change listener and clearing _newParmDef.
        /// </summary>
        private void BuildParameterBlocks()
        {
            this._pf.Clear();
            this._rdp.RemoveAllSettingsElements();
            if (!this.IsLocked)
                this._pf.DefaultDispMode = SetupDispMode.SELECTABLE;
            else
                this._pf.DefaultDispMode = SetupDispMode.VIEW;
            // Fixed-volume scheme: a total volume, a 14-entry editable list of fixed volumes whose
            // active entry sets the aliquot volume, and an aliquot count limited to
            // 1..MaxAliquots().
            if (this._mmd.fixedVolOn)
            {
                this._seVolume = new SetupElementDef(Jalbevio.Development.UIApplication.Properties.Resources.PID_LB_Volume, "", (object)this._mmd.aspFxVolumeRef, FormatCode.VOLUME_UNITS, (EditDefBase)EditHelper.GetModelVolumeEditDef((IObjectServer)null));
                this._pf.AddElement(this._seVolume);
                this._pf.SetElementMode(0, SetupDispMode.VIEW);
                this._rdp.AddSettingsElement(this._seVolume);
                this._fixedVolDefs = new SetupElementDef[14];
                this._mmd.getFixedVolFX((int)this._mmd.aliqFxVolNum);
                for (int index = 1; index <= 14; ++index)
                {
                    EditDefFixedPtText volumeEditDef = EditHelper.GetModelVolumeEditDef();
                    this._mmd.getFixedVolFX(index - 1);
                    this._fixedVolDefs[index - 1] = new SetupElementDef(index.ToString() + ".", "", (object)this._mmd.fixVolFXRefs[index - 1], FormatCode.VOLUME, (EditDefBase)volumeEditDef);
                }
                // The array editor receives the number of valid entries and the active entry
                // index. GetSetupElementData reads both back after an edit.
                this._edFixedVolArray = new EditDefArray((object[])this._fixedVolDefs, Jalbevio.Development.UIApplication.Properties.Resources.PID_LC_Fixed_Volumes_ + " " + this._mc.unitStr, (int)this._mmd.fixVolCount, (int)this._mmd.aliqFxVolNum);
                this._seVolFixed = new SetupElementDef("", "", (object)this._mmd.aliqFxVolumeRef, FormatCode.VOLUME_UNITS, (EditDefBase)this._edFixedVolArray);
                this._pf.AddElement(this._seVolFixed);
                this._rdp.AddSettingsElement(this._seVolFixed);
                // MaxAliquots divides by aliqFxVolume, so the current fixed volume must already be
                // loaded and nonzero. Entry runs SetupFixedVolume before Setup reaches this point.
                int maxAliquots = this.MaxAliquots();
                this._edAliqNum = new EditDefIntText(1, maxAliquots);
                this._seAliqNumber = new SetupElementDef(Jalbevio.Development.UIApplication.Properties.Resources.PID_LB_Aliquots, "", (object)this._mmd.aliqCountRef, FormatCode.UINT8, (EditDefBase)this._edAliqNum);
                this._pf.AddElement(this._seAliqNumber);
                this._rdp.AddSettingsElement(this._seAliqNumber);
            }
            else if (this._mmd.volSeqOn)
            {
                // Volume-sequence scheme. The label starts with placeholder position and count of
                // 1, and the value is the current aspiration volume. UpdateParameterBoxes rewrites
                // both from the values that CalculateVolSeqParms computed.
                this._seVolume = new SetupElementDef(Jalbevio.Development.UIApplication.Properties.Resources.PID_LC_Vol_ + " 1 " + Jalbevio.Development.UIApplication.Properties.Resources.PID_LC__of_ + " 1", "", (object)this._mmd.vsAspVolFx, FormatCode.VOLUME_UNITS, (EditDefBase)EditHelper.GetModelVolumeEditDef((IObjectServer)null));
                this._pf.AddElement(this._seVolume);
                this._pf.SetElementMode(0, SetupDispMode.VIEW);
                this._rdp.AddSettingsElement(this._seVolume);
                // All 16 sequence slots get an editor. Only the first volSeqCount are valid, and
                // the summary element shows the volume at actSeqNum.
                this._volSeqDefs = new SetupElementDef[16];
                ushort currSeqVolume = this._mmd.getVolSeqFX((int)this._mmd.actSeqNum);
                for (int index = 1; index <= 16; ++index)
                {
                    EditDefFixedPtText volumeEditDef = EditHelper.GetModelVolumeEditDef((IObjectServer)null);
                    this._volSeqDefs[index - 1] = new SetupElementDef(index.ToString() + ".", "", (object)this._mmd.volSeqFXRefs[index - 1], FormatCode.VOLUME, (EditDefBase)volumeEditDef);
                }
                this._edVolSeqArray = new EditDefArray((object[])this._volSeqDefs, Jalbevio.Development.UIApplication.Properties.Resources.PID_LC_Sequenced_Volumes_ + " " + this._mc.unitStr, (int)this._mmd.volSeqCount, (int)this._mmd.actSeqNum);
                this._seVolSeq = new SetupElementDef("", "", (object)currSeqVolume, FormatCode.VOLUME_UNITS, (EditDefBase)this._edVolSeqArray);
                this._pf.AddElement(this._seVolSeq);
                this._rdp.AddSettingsElement(this._seVolSeq);
            }
            else
            {
                // Plain scheme: a view-only total volume, an editable aliquot volume and an
                // aliquot count. SettingsEditDoneCallback keeps their product within tip capacity.
                EditDefFixedPtText volumeEditDef1 = EditHelper.GetModelVolumeEditDef();
                this._seVolume = new SetupElementDef(Jalbevio.Development.UIApplication.Properties.Resources.PID_LB_Volume, "", (object)this._mmd.aspFxVolumeRef, FormatCode.VOLUME_UNITS, (EditDefBase)volumeEditDef1);
                this._pf.AddElement(this._seVolume);
                this._pf.SetElementMode(0, SetupDispMode.VIEW);
                this._rdp.AddSettingsElement(this._seVolume);
                this._edAliqVol = EditHelper.GetModelVolumeEditDef();
                this._seAliqVolume = new SetupElementDef(Jalbevio.Development.UIApplication.Properties.Resources.PID_LB_Aliquot_Vol, "", (object)this._mmd.aliqFxVolumeRef, FormatCode.VOLUME_UNITS, (EditDefBase)this._edAliqVol);
                this._pf.AddElement(this._seAliqVolume);
                this._rdp.AddSettingsElement(this._seAliqVolume);
                int maxAliquots = this.MaxAliquots();
                this._edAliqNum = new EditDefIntText(1, maxAliquots);
                this._seAliqNumber = new SetupElementDef(Jalbevio.Development.UIApplication.Properties.Resources.PID_LB_Aliquots, "", (object)this._mmd.aliqCountRef, FormatCode.UINT8, (EditDefBase)this._edAliqNum);
                this._pf.AddElement(this._seAliqNumber);
                this._rdp.AddSettingsElement(this._seAliqNumber);
            }
            // Aspirate and dispense speeds are edited together as a two-element array, each
            // limited to 1..numSpeeds. The summary shows both numbers separated by two spaces, so
            // speeds 3 and 5 show as "3  5".
            EditDefIntText editDef1 = new EditDefIntText(1, (int)this._mc.numSpeeds);
            this._seAspSpeed = new SetupElementDef(Jalbevio.Development.UIApplication.Properties.Resources.PID_LB_Aspirate, "", (object)this._mmd.aspSpdNumRef, FormatCode.UINT8, (EditDefBase)editDef1);
            EditDefIntText editDef2 = new EditDefIntText(1, (int)this._mc.numSpeeds);
            this._seDspSpeed = new SetupElementDef(Jalbevio.Development.UIApplication.Properties.Resources.PID_LB_Dispense, "", (object)this._mmd.dspSpdNumRef, FormatCode.UINT8, (EditDefBase)editDef2);
            this._speedArrayDef = new SetupElementDef[2];
            this._speedArrayDef[0] = this._seAspSpeed;
            this._speedArrayDef[1] = this._seDspSpeed;
            this._speedLabel = Jalbevio.Development.UIApplication.Properties.Resources.PID_LB_Asp_Dsp_Spd;
            this._combSpeedStr = this._mmd.aspSpdNum.ToString() + "  " + this._mmd.dspSpdNum.ToString();
            EditDefArray editDef3 = new EditDefArray((object[])this._speedArrayDef, Jalbevio.Development.UIApplication.Properties.Resources.PID_LB_Cycle_Speeds, -1, 0);
            this._seSpeed = new SetupElementDef(this._speedLabel, "", (object)this._combSpeedStr, FormatCode.TEXT, (EditDefBase)editDef3);
            this._pf.AddElement(this._seSpeed);
            this._rdp.AddSettingsElement(this._seSpeed);
            // The preset selector appears only when it has more than one entry, and it is inserted
            // at position 4. An existing _sePresets is reused; Entry and Setup null it to force a
            // new one.
            if ((long)this._presetSelector.Count > 1L)
            {
                if (this._sePresets == null)
                {
                    EditDefTextSelector editDef4 = new EditDefTextSelector();
                    this._sePresets = new SetupElementDef("", "", (object)this._presetSelector, FormatCode.TEXTSELECTOR, (EditDefBase)editDef4, SetupDispOption.PRESET);
                }
                this._pf.AddElement(this._sePresets, 4);
                this._rdp.AddSettingsElement(this._sePresets, 4);
            }
            // Element 0 stays view-only, so the first selectable index is 1.
            this._pf.FirstIndex = 1;
            this.UpdateParameterBoxes(true);
            this._pf.SetChangeListener(new SetupElementChangeListener(this.ElementChangeListener));
            this._newParmDef = false;
        }

        /// <summary>
        /// Refreshes the labels and values of existing elements from mode data without rebuilding
        /// them. With isIdle true, the speed element goes back to the combined aspirate/dispense
        /// pair, replacing the single-speed label ExecNewInstCallback sets during a run. The remote
        /// display is refreshed only when a branch below set updateRemote.
        /// </summary>
        private void UpdateParameterBoxes(bool isIdle)
        {
            bool updateRemote = false;
            if (isIdle)
            {
                if (!this.IsLocked)
                {
                    this._pf.DefaultDispMode = SetupDispMode.SELECTABLE;
                    this._pf.SetElementMode(0, SetupDispMode.VIEW);
                }
                else
                    this._pf.DefaultDispMode = SetupDispMode.VIEW;
                this._speedLabel = Jalbevio.Development.UIApplication.Properties.Resources.PID_LB_Asp_Dsp_Spd;
                this._seSpeed._label1 = this._speedLabel;
                this._combSpeedStr = this._mmd.aspSpdNum.ToString() + "  " + this._mmd.dspSpdNum.ToString();
                this._seSpeed.DataObjectValue = this._combSpeedStr;
                updateRemote = true;
            }
            // The fixed-volume label shows a 1-based index, so aliqFxVolNum 0 shows as 1.
            if (this._mmd.fixedVolOn)
            {
                this._fixedVolAliqLabel = Jalbevio.Development.UIApplication.Properties.Resources.PID_LB_Fx_Aliq_Vol_ + " " + ((int)this._mmd.aliqFxVolNum + 1).ToString();
                this._seVolFixed._label1 = this._fixedVolAliqLabel;
                this._pf.DisplayData(this._seVolFixed);
                updateRemote = true;
            }
            // Shows the current aspiration's summed volume and 1-based positions. With vsAspNum 1
            // and vsAspCount 3 the label carries 2 and 3; with actSeqNum 0 and volSeqCount 5 the
            // aliquot label carries 1 and 5. vsAspNum must stay below 16 to index _vsAspVols.
            if (this._mmd.volSeqOn)
            {
                this._mmd.vsAspVolFx = this._vsAspVols[(int)this._mmd.vsAspNum];
                this._seVolume._dataRef = (object)this._mmd.vsAspVolFx;
                this._volSeqVolLabel = string.Concat(new string[7]
                {
                    Jalbevio.Development.UIApplication.Properties.Resources.PID_LC_Vol_,
                    " ",
                    ((int)this._mmd.vsAspNum + 1).ToString(),
                    " ",
                    Jalbevio.Development.UIApplication.Properties.Resources.PID_LC__of_,
                    " ",
                    this._mmd.vsAspCount.ToString()
                });
                this._seVolume._label1 = this._volSeqVolLabel;
                this._pf.DisplayData(this._seVolume);
                this._volSeqAliqLabel = string.Concat(new string[7]
                {
                    Jalbevio.Development.UIApplication.Properties.Resources.PID_LC_Alq_,
                    " ",
                    ((int)this._mmd.actSeqNum + 1).ToString(),
                    " ",
                    Jalbevio.Development.UIApplication.Properties.Resources.PID_LC__of_,
                    " ",
                    this._mmd.volSeqCount.ToString()
                });
                this._seVolSeq._label1 = this._volSeqAliqLabel;
                this._seVolSeq._dataRef = (object)this._mmd.getVolSeqFX((int)this._mmd.actSeqNum);
                this._pf.DisplayData(this._seVolSeq);
                updateRemote = true;
            }
            else
            {
                // Switches the aliquot count element back to a numeric UINT8 value bound to mode
                // data, replacing the "n of m" text form set during dispensing.
                this._seAliqNumber._format = FormatCode.UINT8;
                this._seAliqNumber._dataRef = (object)this._mmd.aliqCount;
                this._seAliqNumber._server = (IObjectServer)this._mmd.aliqCountRef;
                this._pf.DisplayData(this._seAliqNumber);
            }
            if (!updateRemote)
                return;
            this._rdp.UpdateSettingsElements();
        }

        /// <summary>
        /// Creates a new options definition bound to the mode data's option references and the
        /// terminal's saved delay reference, then refreshes the main frame icons from it. The
        /// save-settings label is set only when presets are enabled, and OptionChangeCallback is
        /// registered for option changes.
        /// </summary>
        private void LoadOptions()
        {
            this._optionsDef = new OptionsDef();
            this._optionsDef.fixedVolOnRef = this._mmd.fixedVolOnRef;
            this._optionsDef.volSeqOnRef = this._mmd.volSeqOnRef;
            this._optionsDef.jsBlowoutOnRef = this._mmd.blowoutJSOnRef;
            this._optionsDef.autoTenthSecsRef = this._mmd.autoTnthSecsRef;
            this._optionsDef.autoTenthSecsSaveRef = this._tud.autoDspTenthSecsSaveRef;
            this._optionsDef.mode = UI_Mode.CM_MULTI;
            if (this._pmp.GetPresetEnabled())
                this._optionsDef.saveSettingsLabel = Jalbevio.Development.UIApplication.Properties.Resources.PID_SK_SELECT;
            this._optionsDef.ocCallback = new OptionChangeCallback(this.OptionChangeCallback);
            this._optionsComp.UpdateMainFrameIcons(this._optionsDef);
        }

        /// <summary>
        /// Disables the current preset for mode 2 and moves the selector to entry 0. It redraws the
        /// preset element only if that element exists, and it returns true on every path.
        /// </summary>
        private bool ClearActivePreset()
        {
            bool cleared = false;
            this._pmp.DisableCurrentPreset(2);
            this._presetSelector.Selection = 0U;
            cleared = true;
            if (this._sePresets != null)
                this._pf.DisplayData(this._sePresets);
            return cleared;
        }

        /// <summary>
        /// Copies the results of an array edit back into mode data. For a sequence, only the valid
        /// count is taken, and the cast through byte keeps its low 8 bits. For fixed volumes, the
        /// count and active entry are taken and SetupFixedVolume recomputes the aliquot volume and
        /// count. With neither scheme on, or no editor built, nothing changes.
        /// </summary>
        private void GetSetupElementData()
        {
            if (this._mmd.volSeqOn && this._edVolSeqArray != null)
            {
                this._mmd.volSeqCount = (ushort)(byte)this._edVolSeqArray._validCount;
            }
            else
            {
                if (!this._mmd.fixedVolOn || this._edFixedVolArray == null)
                    return;
                this._mmd.fixVolCount = (ushort)this._edFixedVolArray._validCount;
                this._mmd.aliqFxVolNum = (byte)this._edFixedVolArray._activeElement;
                this.SetupFixedVolume(false, true);
            }
        }

        /// <summary>
        /// Splits the volume sequence into aspirations by packing volumes in order: each volume
        /// joins the current aspiration while the sum stays within totalVolumeFX, otherwise it
        /// starts a new one. With capacity 100 and volumes 40, 50, 30, the first aspiration grows
        /// to 40 then 90, 120 would overflow, so the result is two aspirations of 90 and 30 and
        /// vsAspCount is 2. vsAspCount starts at 1 even for an empty sequence.
        /// </summary>
        private void CalculateVolSeqParms()
        {
            this._mmd.vsAspCount = (byte)1;
            for (int index = 0; index < 16; ++index)
            {
                this._vsAspVols[index] = (ushort)0;
                this._vsAliqsPerAsp[index] = 0;
            }
            for (int index = 0; (long)index < (long)this._mmd.volSeqCount; ++index)
            {
                if (this._vsAspVols[(int)this._mmd.vsAspCount - 1] + this._mmd.getVolSeqFX(index) <= this._mc.totalVolumeFX)
                {
                    this._vsAspVols[(int)this._mmd.vsAspCount - 1] += this._mmd.getVolSeqFX(index);
                    ++this._vsAliqsPerAsp[index];
                }
                else
                {
                    ++this._mmd.vsAspCount;
                    this._vsAspVols[(int)this._mmd.vsAspCount - 1] = this._mmd.getVolSeqFX(index);
                    this._vsAliqsPerAsp[(int)this._mmd.vsAspCount - 1] = 1;
                }
            }
            // With an empty sequence the aspiration index is forced to 0, so the lookup below
            // reads slot 0, which was just cleared to 0.
            if (this._mmd.volSeqCount == 0)
                this._mmd.vsAspNum = (byte)0;
            this._mmd.vsAspVolFx = this._vsAspVols[(int)this._mmd.vsAspNum];
        }

        /// <summary>
        /// Returns how many aliquots of the current aliquot volume fit in the tip, by integer
        /// division capped at 64. Capacity 1000 and volume 30 give 33; volume 10 gives 100, which
        /// is capped to 64. aliqFxVolume is the divisor, so it must be nonzero.
        /// </summary>
        private int MaxAliquots()
        {
            int maxAliquots = this._mc.totalVolumeFX / (int)this._mmd.aliqFxVolume;
            if (maxAliquots > 64)
                maxAliquots = 64;
            return maxAliquots;
        }

        /// <summary>
        /// Loads the active fixed volume into mode data and sets the aspiration volume to aliquot
        /// volume times count. The count is reset to MaxAliquots when advancing or when
        /// setMaxAliquots is true; otherwise the existing count is kept, as Reentry requests.
        /// </summary>
        private void SetupFixedVolume(bool selectNext, bool setMaxAliquots)
        {
            if (selectNext)
            {
                // Advances and wraps the index: with fixVolCount 3, index 2 becomes 3 and then 0.
                this._mmd.aliqFxVolNum = (byte)((uint)this._mmd.aliqFxVolNum + 1U);
                if (this._mmd.aliqFxVolNum >= this._mmd.fixVolCount)
                    this._mmd.aliqFxVolNum = (byte)0;
                // Keeps the array editor's active entry in step with the new index.
                this._edFixedVolArray._activeElement = (int)this._mmd.aliqFxVolNum;
            }
            this._mmd.aliqFxVolume = this._mmd.getFixedVolFX((int)this._mmd.aliqFxVolNum);
            if (selectNext || setMaxAliquots)
                this._mmd.aliqCount = (byte)this.MaxAliquots();
            // For example, 25 × 4 gives 100. The product is truncated to 16 bits by the cast.
            this._mmd.aspFxVolume = (ushort)((int)this._mmd.aliqFxVolume * (int)this._mmd.aliqCount);
            ((RemoteDataGroup)this._mmd).UpdateAll();
            // Before the first BuildParameterBlocks this element is null, so only mode data is
            // updated and nothing is redrawn.
            if (this._seVolFixed == null)
                return;
            this.UpdateParameterBoxes(true);
            this._pf.DisplayAll();
        }

        /// <summary>
        /// Keeps fixed-volume and volume-sequence modes mutually exclusive: turning one on turns
        /// the other off. Every option change except OPTION_PL also clears the active preset.
        /// </summary>
        public void OptionChangeCallback(OptionCode oc)
        {
            if (oc == OptionCode.OPTION_FV)
            {
                if (this._mmd.fixedVolOn)
                    this._mmd.volSeqOn = false;
            }
            else if (oc == OptionCode.OPTION_VS && this._mmd.volSeqOn)
                this._mmd.fixedVolOn = false;
            if (oc == OptionCode.OPTION_PL)
                return;
            this.ClearActivePreset();
        }

        /// <summary>
        /// Runs after the settings component finishes editing one element. Array edits are copied
        /// back first, and a sequence edit also re-splits the sequence into aspirations. In the
        /// plain scheme, an edited count or aliquot volume is clamped so their product fits the
        /// tip. A preset edit restores or zeroes the indices; any other edit, or an end-volume
        /// change reported by the array editor, clears the active preset.
        /// </summary>
        public void SettingsEditDoneCallback(SetupElementDef se)
        {
            bool endVolChanged = false;
            if (se == this._seVolFixed || se == this._seVolSeq)
            {
                // Captured here and used only at the end, to decide whether the preset is cleared.
                endVolChanged = this._arrayEditComp.EndVolChanged();
                this.GetSetupElementData();
            }
            if (se == this._seVolSeq)
            {
                this.CalculateVolSeqParms();
                this.UpdateParameterBoxes(true);
                this._pf.DisplayAll();
            }
            if (!this._mmd.fixedVolOn && !this._mmd.volSeqOn)
            {
                if (se == this._seAliqNumber)
                {
                    // For example, aliquot volume 30 and count 40 give 1200. With capacity 1000
                    // the count drops to 1000/30 = 33, and the aspiration volume becomes 990.
                    ushort aspVolume = (ushort)((int)this._mmd.aliqFxVolume * (int)this._mmd.aliqCount);
                    if (aspVolume <= this._mc.totalVolumeFX)
                    {
                        if (aspVolume != this._mmd.aspFxVolume)
                            this._mmd.aspFxVolume = aspVolume;
                    }
                    else
                    {
                        this._mmd.aliqCount = (byte)((uint)this._mc.totalVolumeFX / (uint)this._mmd.aliqFxVolume);
                        this._mmd.aspFxVolume = (ushort)((int)this._mmd.aliqFxVolume * (int)this._mmd.aliqCount);
                    }
                    this._pf.DisplayAll();
                    this._rdp.UpdateSettingsElements();
                }
                else if (se == this._seAliqVolume)
                {
                    // A new aliquot volume resets the count to as many as fit, capped at 64.
                    // Capacity 1000 and volume 200 give 5 aliquots and an aspiration of 1000.
                    this._mmd.aliqCount = (byte)Math.Min((uint)this._mc.totalVolumeFX / (uint)this._mmd.aliqFxVolume, 64U);
                    if (this._mmd.aliqCount > 64)
                        this._mmd.aliqCount = (byte)64;
                    this._mmd.aspFxVolume = (ushort)((int)this._mmd.aliqFxVolume * (int)this._mmd.aliqCount);
                    this._pf.DisplayAll();
                    this._rdp.UpdateSettingsElements();
                }
            }
            // Keeping the preset that was active when editing began restores the saved indices and
            // count; a different preset restarts both indices at 0. The aspiration index restarts
            // in both cases.
            if (se == this._sePresets)
            {
                if ((long)this._presetSelector.Selection != (long)this._activePreset)
                {
                    this._mmd.actSeqNum = (byte)0;
                    this._mmd.aliqFxVolNum = (byte)0;
                }
                else
                {
                    this._mmd.actSeqNum = this._activeSeqNum;
                    this._mmd.aliqFxVolNum = this._activeVolNum;
                    this._mmd.aliqCount = this._activeAliqCount;
                }
                this._mmd.vsAspNum = (byte)0;
            }
            else if (EditDefBase.GetEditMade() || endVolChanged)
                this.ClearActivePreset();
            this._pf.DisplayData(se);
        }

        /// <summary>
        /// When an edit of the aliquot count starts, recomputes its upper bound, because the
        /// aliquot volume may have changed after the editor was built.
        /// </summary>
        private void EditCompCallback(EditDefBase editDef, UIEventCode uiEvent)
        {
            if (uiEvent != UIEventCode.ED_START || editDef != this._edAliqNum)
                return;
            this._edAliqNum._max = this.MaxAliquots();
        }

        /// <summary>
        /// Reacts only to a change of the preset selector. Entry 0 selects no preset; any other
        /// entry loads the named preset for mode 2 and refreshes mode data. Indices are restored
        /// from the snapshot if the original preset is chosen again, and zeroed otherwise. Then
        /// options are reloaded, fixed volumes are recomputed, the blocks are rebuilt, and the last
        /// element is made current and active for the edit component.
        /// </summary>
        public void ElementChangeListener(SetupElementDef se)
        {
            if (se != this._sePresets)
                return;
            string name = this._presetSelector.ToString();
            if (this._presetSelector.Selection > 0U)
            {
                this._pmp.SelectPreset(2, name);
                ((RemoteDataGroup)this._mmd).RefreshAll();
            }
            else
                this._pmp.SelectNonPreset(2);
            if ((long)this._presetSelector.Selection == (long)this._activePreset)
            {
                this._mmd.actSeqNum = this._activeSeqNum;
                this._mmd.aliqFxVolNum = this._activeVolNum;
                this._mmd.aliqCount = this._activeAliqCount;
            }
            else
            {
                this._mmd.actSeqNum = (byte)0;
                this._mmd.aliqFxVolNum = (byte)0;
            }
            this._mmd.vsAspNum = (byte)0;
            this.LoadOptions();
            if (this._mmd.fixedVolOn)
            {
                this.SetupFixedVolume(false, true);
            }
            this.BuildParameterBlocks();
            this._pf.CurrentIndex = this._pf.LastIndex;
            this._pf.SetElementMode(this._pf.LastIndex, SetupDispMode.ACTIVE);
            this._editComp.SetItemNumber(this._pf.CurrentIndex);
        }

        /// <summary>
        /// Called by the monitor for each new engine instruction during a run, and returns false on
        /// every path. After a reset it does nothing. Aspirate shows the aspirate speed, while
        /// dispense and delay show the dispense speed. Each dispense counts an aliquot, shows "n of
        /// m" in place of the count outside sequence mode, and marks the next instruction to
        /// advance the sequence index.
        /// </summary>
        private bool ExecNewInstCallback(PeOpcode peOpcode, bool isWaiting)
        {
            bool stopMonitor = false;
            bool updateRemote = false;
            if (this._monCtrl.WasReset())
                return stopMonitor;
            if (this._nextAliqPending)
            {
                this._nextAliqPending = false;
                // The sequence index advances but never past volSeqCount - 1; with 5 entries it
                // stops at 4.
                if (this._mmd.volSeqOn && this._mmd.actSeqNum < this._mmd.volSeqCount - 1)
                {
                    ++this._mmd.actSeqNum;
                    this.UpdateParameterBoxes(false);
                }
                // From the second aliquot on, the display offset keeps only the converted and
                // negated mdPUExtraEU amount. ProgramAndRun's offset also included mdAliqOneCorEU.
                this._pf.SetDisplayVolumeOffset((short)(PipetteMethods.ConvertEUToFXVolume((int)this._mc.modelCd, (int)this._mc.mdPUExtraEU) * -1));
                updateRemote = true;
            }
            switch (peOpcode)
            {
                case PeOpcode.ASPIRATE:
                    this._speedLabel = Jalbevio.Development.UIApplication.Properties.Resources.PID_LB_Asp_Speed;
                    this._combSpeedStr = this._mmd.aspSpdNum.ToString();
                    this._seSpeed._label1 = this._speedLabel;
                    this._seSpeed._dataRef = (object)this._combSpeedStr;
                    this._pf.DisplayData(this._seSpeed);
                    updateRemote = true;
                    break;
                case PeOpcode.DISPENSE:
                case PeOpcode.DELAY:
                    this._speedLabel = Jalbevio.Development.UIApplication.Properties.Resources.PID_LB_Dsp_Speed;
                    this._combSpeedStr = this._mmd.dspSpdNum.ToString();
                    this._seSpeed._label1 = this._speedLabel;
                    this._seSpeed._dataRef = (object)this._combSpeedStr;
                    this._pf.DisplayData(this._seSpeed);
                    updateRemote = true;
                    if (peOpcode == PeOpcode.DISPENSE)
                    {
                        ++this._currAliqNum;
                        this._nextAliqPending = true;
                        if (!this._mmd.volSeqOn)
                        {
                            // Switches the count element to text so it can show progress, for
                            // example the current count, the "of" resource and 8 on the third
                            // dispense of 8. UpdateParameterBoxes switches it back.
                            this._seAliqNumber._format = FormatCode.TEXT;
                            string aliqText = string.Concat(new string[5]
                            {
                                this._currAliqNum.ToString(),
                                " ",
                                Jalbevio.Development.UIApplication.Properties.Resources.PID_LC__of_,
                                " ",
                                this._mmd.aliqCount.ToString()
                            });
                            this._seAliqNumber._dataRef = (object)aliqText;
                            this._seAliqNumber._server = (IObjectServer)this._seAliqNumber;
                            this._pf.DisplayData(this._seAliqNumber);
                        }
                    }
                    // During a delay the up/down buttons are disabled.
                    if (peOpcode == PeOpcode.DELAY)
                    {
                        this._mf.SetUpDownButtonEnable(false, false);
                        break;
                    }
                    break;
            }
            if (updateRemote)
                this._rdp.UpdateSettingsElements();
            return stopMonitor;
        }

        /// <summary>
        /// Sets the titles, soft keys and frame for the current state; Entry and every Reentry call
        /// it. When _newParmDef is set, it reloads the preset selector and rebuilds all elements.
        /// Otherwise it only refreshes values, treating the screen as idle unless a cycle is in
        /// progress.
        /// </summary>
        protected override void Setup()
        {
            base.Setup();
            this._mf.SetButtonsForAspDsp();
            this._mf.Title = Jalbevio.Development.UIApplication.Properties.Resources.PID_MT_MULTI_DISP;
            this._rdp.SetTitle(this._mf.Title);
            this._mf.Subtitle = Jalbevio.Development.UIApplication.Properties.Resources.PID_ST_ASPIRATE;
            this._rdp.SetSubTitle(this._mf.Subtitle);
            // The sequence index and the aspiration index must both be zero or both nonzero; if
            // one is zero, the other is reset to 0 as well. A remaining nonzero aspiration index
            // means a sequence run is part way through.
            if (this._mmd.volSeqOn)
            {
                if (this._mmd.vsAspNum == 0 && this._mmd.actSeqNum != 0)
                    this._mmd.actSeqNum = (byte)0;
                else if (this._mmd.actSeqNum == 0 && this._mmd.vsAspNum != 0)
                    this._mmd.vsAspNum = (byte)0;
                if (this._mmd.vsAspNum != 0)
                    this._midCycle = true;
            }
            // When a cycle is in progress or a blowout is pending, the soft keys are Reset and
            // Blowout. Otherwise the left key is Next Volume in fixed-volume mode and blank in the
            // other schemes, and the right key opens options.
            if (this._midCycle)
            {
                this._mf.SetSoftKey(SoftKey.LEFT, Jalbevio.Development.UIApplication.Properties.Resources.PID_SK_RESET, new SoftKeyHandler(this.SK_Reset), true);
                this._mf.SetSoftKey(SoftKey.RIGHT, Jalbevio.Development.UIApplication.Properties.Resources.PID_SK_BL0W0UT, new SoftKeyHandler(this.SK_Blowout), true);
            }
            else if (this._needsBlowout)
            {
                this._mf.SetSoftKey(SoftKey.LEFT, Jalbevio.Development.UIApplication.Properties.Resources.PID_SK_RESET, new SoftKeyHandler(this.SK_Reset), true);
                this._mf.SetSoftKey(SoftKey.RIGHT, Jalbevio.Development.UIApplication.Properties.Resources.PID_SK_BL0W0UT, new SoftKeyHandler(this.SK_Blowout), true);
            }
            else
            {
                if (this._mmd.fixedVolOn)
                    this._mf.SetSoftKey(SoftKey.LEFT, Jalbevio.Development.UIApplication.Properties.Resources.PID_SK_NEXT_VOL, new SoftKeyHandler(this.SK_NextVolume), true);
                else
                    this._mf.SetSoftKey(SoftKey.LEFT, (string)null, (SoftKeyHandler)null, false);
                this._mf.SetSoftKey(SoftKey.RIGHT, Jalbevio.Development.UIApplication.Properties.Resources.PID_SK_OPTIONS, new SoftKeyHandler(this.SK_Options), true);
                this._mf.EnableRightSKGraphic();
            }
            this._pf.ShowFrame();
            this._pf.SelectTip(true);
            if (this._newParmDef)
            {
                // Reapplying a selected preset would overwrite the run position, so the two
                // indices are saved, restored after RefreshAll, and written back with UpdateAll.
                this._presetSelector = this._pmp.LoadModePresetSelector(2);
                if ((long)this._presetSelector.Selection != 0L)
                {
                    byte vsAspNum = this._mmd.vsAspNum;
                    byte actSeqNum = this._mmd.actSeqNum;
                    this._pmp.SelectPreset(2, this._presetSelector.ToString());
                    ((RemoteDataGroup)this._mmd).RefreshAll();
                    this._mmd.vsAspNum = vsAspNum;
                    this._mmd.actSeqNum = actSeqNum;
                    ((RemoteDataGroup)this._mmd).UpdateAll();
                }
                this._sePresets = (SetupElementDef)null;
                this.BuildParameterBlocks();
            }
            else
                this.UpdateParameterBoxes(!this._midCycle);
        }

        /// <summary>
        /// Full initialisation on COMP_ENTER. It resets the frame and run flags, looks up the
        /// helper components, relinks and reloads mode data, binds options, and sets the tip
        /// display to empty with the model's capacity. It then prepares the active volume scheme
        /// and calls Setup, which builds the elements because _newParmDef is set.
        /// </summary>
        private void Entry()
        {
            this._pf.Reset();
            this._newParmDef = true;
            this._firstBlowout = false;
            this._needsBlowout = false;
            this._uiInitedBOReset = false;
            this._sePresets = (SetupElementDef)null;
            this._monCtrl = (UicMonCtrl)this._uie.GetComponentById("MonCtrl");
            this._settingsComp = (UicSettings)this._uie.GetComponentById("Settings");
            this._optionsComp = (UicOptions)this._uie.GetComponentById("Options");
            this._editComp = (EditComp)this._uie.GetComponentById("EditComp");
            this._arrayEditComp = (ArrayEditComp)this._uie.GetComponentById("ArrayEditComp");
            ((RemoteDataGroup)this._mmd).Relink();
            ((RemoteDataGroup)this._mmd).RefreshAll();
            this.LoadOptions();
            this._pf.EnableDisplayVolume = true;
            this._pf.DisplayVolumeFX = 0;
            this._pf.TipCapacityFX = this._mc.totalVolumeFX;
            this._pf.TipContentFX = 0;
            if (this._mmd.fixedVolOn)
                this.SetupFixedVolume(false, true);
            else if (this._mmd.volSeqOn)
                this.CalculateVolSeqParms();
            this._mmd.hasExtraVolume = false;
            this.Setup();
            if (this.IsLocked)
                this._mf.AddOptionIcon(OptionIcon.LOCKED);
            this._mf.SetUpDownButtonEnable(true, true);
            this._mf.EnableFunctionButtons(true);
        }

        /// <summary>
        /// Resumes after a child component returns. For a volume sequence returning from the
        /// monitor, the aspiration index advances unless this component started the blowout or
        /// reset itself. A reset, or passing the last aspiration, ends the cycle and zeroes both
        /// indices. With two aspirations, the first return sets the index to 1 and the cycle
        /// continues; the second reaches 2 and wraps to 0. Other returns re-split the sequence, and
        /// fixed volumes are recomputed keeping the current count.
        /// </summary>
        private void Reentry(bool fromMonCtrl)
        {
            ((RemoteDataGroup)this._mmd).UpdateAll();
            ((RemoteDataGroup)this._ps).RefreshAll();
            if (this._mmd.volSeqOn)
            {
                if (fromMonCtrl)
                {
                    if (this._uiInitedBOReset)
                    {
                        this._uiInitedBOReset = false;
                    }
                    else
                    {
                        // While a sequence is part way through, the function buttons are disabled
                        // and the lamp button is enabled.
                        this._mf.EnableFunctionButtons(false);
                        this._selector.EnableLampButton(true);
                        ++this._mmd.vsAspNum;
                        if (this._monCtrl.WasReset() || this._mmd.vsAspNum >= this._mmd.vsAspCount)
                        {
                            this._midCycle = false;
                            this._mmd.vsAspNum = (byte)0;
                            this._mmd.actSeqNum = (byte)0;
                        }
                        else
                            this._midCycle = true;
                        this._mmd.vsAspVolFx = this._vsAspVols[(int)this._mmd.vsAspNum];
                        ((RemoteDataGroup)this._mmd).UpdateAll();
                    }
                }
                else
                    this.CalculateVolSeqParms();
            }
            else if (this._mmd.fixedVolOn)
                this.SetupFixedVolume(false, false);
            this.Setup();
        }

        /// <summary>
        /// Programs and starts one aspirate/dispense run. The aspiration volume comes from the
        /// active scheme. The display offset is the negated sum of two model corrections converted
        /// to FX volume. The monitor's volume limit is the aspiration volume minus that negative
        /// offset, so 500 with an offset of -20 gives 520.
        /// </summary>
        private void ProgramAndRun()
        {
            this._mf.SetUpDownButtonEnable(false, false);
            this._currAliqNum = 0;
            ushort aspVolume;
            if (this._mmd.fixedVolOn)
                aspVolume = this._mmd.aspFxVolume;
            else if (this._mmd.volSeqOn)
                aspVolume = this._mmd.vsAspVolFx;
            else
                aspVolume = this._mmd.aspFxVolume;
            int mdAliqOneCorEU = (int)this._mc.mdPUExtraEU + (int)this._mc.mdAliqOneCorEU;
            short fxVolume = (short)(PipetteMethods.ConvertEUToFXVolume((int)this._mc.modelCd, mdAliqOneCorEU) * -1);
            this._pf.SetDisplayVolumeOffset(fxVolume);
            ((RemoteDataGroup)this._mmd).UpdateAll();
            this._nextAliqPending = false;
            // The engine program is told whether this run starts a new cycle; runs inside a
            // sequence pass false.
            this._mmp.MultiDispPipetProgram(!this._midCycle);
            ((RemoteDataGroup)this._mmd).RefreshAll();
            // A blowout is marked as needed and, in sequence mode, the cycle as in progress before
            // the monitor starts.
            this._needsBlowout = true;
            if (this._mmd.volSeqOn)
                this._midCycle = true;
            this._pep.ExecuteProgram();
            this._monCtrl.Invoke(new MonCtrlNewInstListener(this.ExecNewInstCallback), true, false, this._mmd.dspSpdNum);
            this._monCtrl.LimitVolumeDisplay((ushort)((short)aspVolume - fxVolume));
            // A positive auto delay is passed to the monitor multiplied by 100, so 15 becomes
            // 1500.
            if (this._mmd.autoTnthSecs > 0)
                this._monCtrl.EnableDelayDisplay((int)this._mmd.autoTnthSecs * 100);
            this._firstBlowout = true;
        }

        /// <summary>
        /// Freezes the volume display and runs a blowout at the dispense speed; the first blowout
        /// after a run uses the waiting variant. It marks the next monitor return as self-initiated
        /// and clears the extra-volume and blowout-needed flags.
        /// </summary>
        private void BlowoutProgramAndRun()
        {
            this._mf.SetUpDownButtonEnable(false, true);
            this._mf.Subtitle = Jalbevio.Development.UIApplication.Properties.Resources.PID_ST_BLOWOUT;
            this._rdp.SetSubTitle(this._mf.Subtitle);
            this._pf.FreezeDisplayVolume();
            if (this._firstBlowout)
            {
                this._mmp.BlowoutWaitProgram(this._mmd.dspSpdNum);
                this._firstBlowout = false;
            }
            else
                this._mmp.BlowoutProgram(this._mmd.dspSpdNum);
            this._pep.ExecuteProgram();
            this._monCtrl.Invoke((MonCtrlNewInstListener)null, false, true, this._mmd.dspSpdNum);
            this._uiInitedBOReset = true;
            this._mmd.hasExtraVolume = false;
            this._needsBlowout = false;
        }

        /// <summary>
        /// Runs a reset program and clears all cycle state: both sequence indices return to 0, the
        /// cycle and blowout flags are cleared, and mode data is synchronised. The return is marked
        /// self-initiated, so Reentry does not advance the aspiration.
        /// </summary>
        private void ResetProgramAndRun()
        {
            this._mf.SetUpDownButtonEnable(false, false);
            this._mf.Subtitle = Jalbevio.Development.UIApplication.Properties.Resources.PID_ST_RESET;
            this._rdp.SetSubTitle(this._mf.Subtitle);
            this._mmp.ResetPipetProgram(this._mmd.dspSpdNum);
            this._pep.ExecuteProgram();
            this._monCtrl.InvokeReset();
            this._uiInitedBOReset = true;
            this._needsBlowout = false;
            this._midCycle = false;
            this._mmd.actSeqNum = (byte)0;
            this._mmd.vsAspNum = (byte)0;
            this._mmd.hasExtraVolume = false;
            ((RemoteDataGroup)this._mmd).UpdateAll();
        }

        /// <summary>
        /// Dispatches UI events. A selector event exits to the caller while tip actions are
        /// enabled. Enter and re-enter events drive Entry and Reentry. The aspirate button starts a
        /// run, the dispense button can start a blowout, selecting an element opens the settings
        /// editor, and other events go to the main frame. Apart from the selector exit, only the
        /// main frame's result can make the return value true.
        /// </summary>
        public override bool EventHandler(UIEvent uiEvent)
        {
            bool handled = false;
            if (this._selector.IsSelectorEvent(ref uiEvent) && this._mf.TipActionEnabled)
            {
                this._uie.ExitToCaller(uiEvent);
                return true;
            }
            switch (uiEvent.EventCode)
            {
                case UIEventCode.COMP_ENTER:
                    this._mmd.actSeqNum = (byte)0;
                    this.Entry();
                    break;
                case UIEventCode.COMP_REENTER:
                    this._mf.EnableFunctionButtons(true);
                    this._mf.SetUpDownButtonEnable(true, true);
                    // Returning from the monitor. A reset or failure clears the run state. With no
                    // extra volume left, the offset is cleared, and during a sequence the function
                    // buttons stay disabled. With extra volume left, the function buttons are
                    // disabled and, when blowoutJSOn is off, only the up button is enabled.
                    if (uiEvent.EventReference == this._monCtrl)
                    {
                        this._pf.EnableDisplayVolume = true;
                        if (this._monCtrl.WasReset() || this._monCtrl.OperationFailed())
                        {
                            this._pf.SetDisplayVolumeOffset((short)0);
                            this._uiInitedBOReset = true;
                            this._needsBlowout = false;
                            this._mmd.actSeqNum = (byte)0;
                            this._mmd.hasExtraVolume = false;
                            this._midCycle = false;
                        }
                        else if (!this._mmd.hasExtraVolume)
                        {
                            this._pf.SetDisplayVolumeOffset((short)0);
                            if (this._mmd.actSeqNum != 0)
                            {
                                this._mf.EnableFunctionButtons(false);
                                this._selector.EnableLampButton(true);
                            }
                            if (this._midCycle)
                                this._mf.TipActionEnabled = true;
                        }
                        else
                        {
                            this._mf.EnableFunctionButtons(false);
                            this._selector.EnableLampButton(true);
                            if (!this._mmd.blowoutJSOn)
                                this._mf.SetUpDownButtonEnable(true, false);
                        }
                        this.Reentry(true);
                        break;
                    }
                    // After options return, the next Setup rebuilds the parameters. Mode data gets
                    // RefreshAll when a preset was loaded and UpdateAll otherwise.
                    if (uiEvent.EventReference == this._optionsComp)
                    {
                        this._newParmDef = true;
                        if (this._optionsComp.PresetLoaded())
                            ((RemoteDataGroup)this._mmd).RefreshAll();
                        else
                            ((RemoteDataGroup)this._mmd).UpdateAll();
                        this._sePresets = (SetupElementDef)null;
                    }
                    else if (uiEvent.EventReference == this._settingsComp)
                        this._editComp.SetCallback((EditCompCallback)null);
                    this.Reentry(false);
                    break;
                case UIEventCode.BT_HELP:
                    base.ExecHelp();
                    break;
                case UIEventCode.COMP_EXIT:
                    this._pf.Reset();
                    this._rdp.Reset();
                    break;
                case UIEventCode.COMP_UPDATE:
                    // The up button is inactive while the basket sensor is active.
                    if (ButtonManager.Instance.BasketSensorActive)
                    {
                        this._mf.UpButtonActive = false;
                        break;
                    }
                    this._mf.UpButtonActive = true;
                    break;
                case UIEventCode.BT_DSP_UP:
                    // A blowout starts when blowoutJSOn is set, or when neither a cycle in
                    // progress nor a pending blowout is recorded.
                    if (this._mmd.blowoutJSOn || !this._midCycle && !this._needsBlowout)
                    {
                        this.BlowoutProgramAndRun();
                        break;
                    }
                    handled = false;
                    break;
                case UIEventCode.BT_ASP_UP:
                    // Ignored while the up button is inactive, for example while the basket sensor
                    // is active.
                    if (!this._mf.UpButtonActive)
                        break;
                    this._mf.TipActionEnabled = false;
                    this.ProgramAndRun();
                    break;
                case UIEventCode.ELEMENT_SELECT:
                    // Reference 0 is ignored, and so is any selection while locked. The current
                    // preset, indices and count are saved before editing, so
                    // SettingsEditDoneCallback and ElementChangeListener can restore them.
                    if ((int)uiEvent.EventReference == 0 || this.IsLocked)
                        break;
                    this._activePreset = this._presetSelector.Selection;
                    this._activeSeqNum = this._mmd.actSeqNum;
                    this._activeVolNum = this._mmd.aliqFxVolNum;
                    this._activeAliqCount = this._mmd.aliqCount;
                    this._editComp.SetCallback(new EditCompCallback(this.EditCompCallback));
                    this._settingsComp.Invoke(new SettingsEditDoneCallback(this.SettingsEditDoneCallback));
                    this._settingsComp.SelectElement((int)uiEvent.EventReference, true);
                    EditDefBase.GetEditMade();
                    break;
                case UIEventCode.BT_LAMP:
                    this._selector.IncrementInstrumentLightLevel();
                    break;
                default:
                    handled = this._mf.EventHandler(uiEvent);
                    break;
            }
            return handled;
        }
    }
}
