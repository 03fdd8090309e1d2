using Jalbevio.Development.UIEngine;
using System;

namespace Jalbevio.Development.UIApplication {

    /// <summary>
    /// A singleton that controls the 'Setup Frame' displayed on the main screen for the E4.
    /// </summary>
    public class PipetteFrame : SetupFrameBase {

        private static volatile PipetteFrame _instance;
        private static object _syncRoot = new Object();

        private MainFrame _mf;
        private IPipetteViewModel _pvm;

        private int _tipContentFX;
        private int _tipContentAirFX;
        private int _tipContentSecondFX;
        private ushort _displayVolumeFX;
        private short _displayVolumeOffsetFX;
        private bool _enableGraphicVolume = true;
        private bool _enableDisplayVolume = true;
        private bool _freezeDisplayVolume;

        /// <summary>
        /// Returns the singleton instance of this class.
        /// </summary>
        public static PipetteFrame Instance {
            get {
                if (_instance == null) {
                    // This is double-checked locking. The volatile field makes a fully constructed
                    // instance visible to other threads.
                    lock (_syncRoot) {
                        if (_instance == null) {
                            _instance = new PipetteFrame();
                        }
                    }
                }
                return _instance;
            }
        }

        private PipetteFrame() {
            _mf = MainFrame.Instance;
        }

        public override void Reset() {
            TipContentReset();
            base.Reset();
        }

        public void SetViewModel(IPipetteViewModel pvm) {
            _pvm = pvm;
            // _pvm is assigned before Reset so that TipContentReset can push the zeroed fill
            // values to it.
            Reset();
            _pvm.TipReset();
            _pvm.DispVolume = "";  //  The Display Volume is NOT showm on the E4 Pipette screen
        }

        /// <summary>
        /// Register this frame to the main frame as the main screen frame
        /// </summary>
        public void ShowFrame() {
            _mf.SetContentViewModel(_pvm);
        }

        public void SelectTip(Boolean isSelected) {
        }

    #region Volumes

        /// <summary>
        /// Capacity of the tip presently in use in FiXs
        /// </summary>
        public int TipCapacityFX {
            get;
            set;
        }

        private double FixedVolToPercentFull(int fillLevelFX) {
            double pctFull = 0;
            // A fill of zero or less gives 0% without dividing. Results are clamped to 0..100.
            if (fillLevelFX > 0) {
                pctFull = (double)fillLevelFX / (double)TipCapacityFX * 100;
            }
            if (pctFull > 100) {
                pctFull = 100;
            }
            if (pctFull < 0) {
                pctFull = 0;
            }
            return pctFull;
        }

        /// <summary>
        /// Sets the percentage of the tip filled.
        /// </summary>
        public int TipContentFX {
            get {
                return _tipContentFX;
            }
            set {
                _tipContentFX = value;
                double pctFull = FixedVolToPercentFull(_tipContentFX);
                if ((_enableGraphicVolume) && (_pvm != null)) {
                    _pvm.TipFillPct = pctFull.ToString();
                    if (_tipContentAirFX > 0) {
                        // Air is drawn as the fill above the level captured by
                        // TipContentEnableAir. With capacity 200, content 150 and air mark 50,
                        // that is (150 - 50) / 200 = 50%.
                        double pctAir = FixedVolToPercentFull(_tipContentFX - _tipContentAirFX);
                        _pvm.TipAirPct = pctAir.ToString();
                        if (_tipContentSecondFX > 0) {
                            // The second liquid is measured the same way, from the level captured
                            // by TipContentEnableSecond.
                            double pctSecond = FixedVolToPercentFull(_tipContentFX - _tipContentSecondFX);
                            _pvm.TipSecondPct = pctSecond.ToString();
                        } else {
                            // "0" is written only when the value differs, so unchanged values are
                            // not pushed again.
                            if (!_pvm.TipSecondPct.Equals("0")) {
                                _pvm.TipSecondPct = "0";
                            }
                        }
                    } else {
                        // With no air portion there can be no second portion, so both are zeroed.
                        if (!_pvm.TipAirPct.Equals("0")) {
                            _pvm.TipAirPct = "0";
                        }
                        if (!_pvm.TipSecondPct.Equals("0")) {
                            _pvm.TipSecondPct = "0";
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Sets the percentage of the tip used for the air dispense.
        /// </summary>
        public void TipContentEnableAir() {
            // Records the current fill as the air mark. Call it after TipContentFX reaches the
            // level where air begins.
            _tipContentAirFX = _tipContentFX;
        }

        /// <summary>
        /// Sets the percentage of the tip used for the 2nd liquid dispense.
        /// </summary>
        public void TipContentEnableSecond() {
            // Records the current fill as the second-liquid mark, in the same way as the air mark.
            _tipContentSecondFX = _tipContentFX;
        }

        /// <summary>
        /// Resets the tip fill percentages to 0.
        /// </summary>
        public void TipContentReset() {
            _tipContentAirFX = 0;
            _tipContentSecondFX = 0;
            // Without a view model, _tipContentFX is left unchanged and only the air and second
            // marks are cleared.
            if (_pvm != null) {
                TipContentFX = 0; //  This sets the uiState pvm values
            }
            // Each reset also drops any display offset back to 0.
            SetDisplayVolumeOffset(0);
        }

        /// <summary>
        /// When true, the image of the tip will be updated when a percentage is set.
        /// </summary>
        public bool EnableGraphicVolume {
            get {
                return _enableGraphicVolume;
            }
            set {
                if (value != _enableGraphicVolume) {
                    _enableGraphicVolume = value;
                }
            }
        }

        /// <summary>
        /// Sets the display volume
        /// </summary>
        public ushort DisplayVolumeFX {
            get {
                return _displayVolumeFX;
            }
            set {
                _displayVolumeFX = value;
                // The sum is taken as int so a negative offset cannot wrap the ushort. It is
                // clamped to 0..TipCapacityFX before the cast, e.g. 100 + (-150) = -50, shown as
                // 0.
                int vol = _displayVolumeFX + _displayVolumeOffsetFX;
                if (vol < 0) {
                    vol = 0;
                }
                if (vol > TipCapacityFX) {
                    vol = TipCapacityFX;
                }
                string dispVol = Formatter.FormatData((ushort)vol, FormatCode.VOLUME_UNITS);
                if (EnableDisplayVolume) {
                    _pvm.DispVolume = dispVol;
                } else if (!_freezeDisplayVolume) {
                    _pvm.DispVolume = "";
                }
            }
        }

        /// <summary>
        /// Sets the offset to be added to the display volume when it is displayed.
        /// </summary>
        public void SetDisplayVolumeOffset(short volumeOffsetFX) {
            _displayVolumeOffsetFX = volumeOffsetFX;
        }

        /// <summary>
        /// When true, the display volume displayed on the tip image is updated.
        /// </summary>
        public bool EnableDisplayVolume {
            get {
                return _enableDisplayVolume;
            }
            set {
                if (value != _enableDisplayVolume) {
                    _enableDisplayVolume = value;
                    // Re-enabling always clears a freeze, then the setter below shows the current
                    // volume right away.
                    if (value) {
                        _freezeDisplayVolume = false;
                    }
                    DisplayVolumeFX = _displayVolumeFX;  //  go ahead and update when this is enabled
                }
            }
        }

        /// <summary>
        /// Ceases updates to the display volume and displays a static value.
        /// </summary>
        public void FreezeDisplayVolume() {
            // The freeze flag must be set before disabling, so the refresh triggered by
            // EnableDisplayVolume skips blanking and the last shown volume stays on screen.
            _freezeDisplayVolume = true;
            EnableDisplayVolume = false;
        }

    #endregion

        public override Boolean EventHandler(UIEvent uiEvent) {
            Boolean isHandled = base.EventHandler(uiEvent);
            // Events this frame does not handle are passed on to the main frame.
            if(!isHandled) {
                isHandled = _mf.EventHandler(uiEvent);
            }
            return isHandled;
        }

    }

} //Jalbevio.Development.UIApplication
