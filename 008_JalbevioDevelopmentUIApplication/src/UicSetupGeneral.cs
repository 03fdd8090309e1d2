/*
 * Builds the user settings screen. It has six rows, each showing the text for one TerminalUserData
 * setting. LoadSetupElements creates the rows in a fixed order, and HandleSelection's index
 * follows that order. Each selection advances the setting with TextSelectors.Increment and
 * replaces the row's display text. It then applies the new value right away through UserManager,
 * and for the two sound levels plays a warning sound. Exit runs the base exit, then saves all user
 * data and sends the remote settings.
 */
using System;

namespace Jalbevio.Development.UIApplication
{
    public class UicSetupGeneral : SetupSelectorBase
    {
        public const string ModuleID = "SetupGeneral";

        private PipetteDataProxy _pdp;
        private TerminalUserData _tud;
        private UserManager _um;
        SetupElementDef TermAutoShutOff;
        SetupElementDef InstLightingLevel;
        SetupElementDef InstDisplayBrightness;
        SetupElementDef InstSoundLevel;
        SetupElementDef TermDisplayBrightness;
        SetupElementDef TermSoundLevel;

        //------------------------------------------------------------------------
        // Constructor:
        //------------------------------------------------------------------------
        public UicSetupGeneral()
            : base(ModuleID, "PID_MT_USER_SETTINGS")
        {
            _pdp = PipetteDataProxy.Instance;
            _tud = TerminalUserData.Instance;
            _um = UserManager.Instance;
        }

        //------------------------------------------------------------------------
        // LoadSetupElements
        //------------------------------------------------------------------------
        protected override void LoadSetupElements()
        {
            // Each row's value is the display string, not the setting. A string is not an
            // IObjectServer, so the element stores it locally, and HandleSelection must replace it
            // by hand.
            String valueStr = TextSelectors.GetStringForValue(TextSelectors.AutoShutoff, _tud.TermAutoShutOff);
            TermAutoShutOff = new SetupElementDef(Properties.Resources.PID_LB_Auto_Shutoff, "", valueStr, FormatCode.TEXT, null);
            // The order of AddElement calls fixes the selection indices: 0 auto shutoff, 1
            // instrument brightness, 2 instrument sound, 3 instrument lighting, 4 terminal
            // brightness, 5 terminal sound.
            _slf.AddElement(TermAutoShutOff);

            valueStr = TextSelectors.GetStringForValue(TextSelectors.LowMediumHigh, _tud.RemoteBrightness);
            InstDisplayBrightness = new SetupElementDef(Properties.Resources.PID_LB_Instrument_Brightness, "", valueStr, FormatCode.TEXT, null);
            _slf.AddElement(InstDisplayBrightness);

            valueStr = TextSelectors.GetStringForValue(TextSelectors.OffLowMediumHigh, _tud.RemoteSoundLevel);
            InstSoundLevel = new SetupElementDef(Properties.Resources.PID_LB_Instrument_Sound, "", valueStr, FormatCode.TEXT, null);
            _slf.AddElement(InstSoundLevel);

            valueStr = TextSelectors.GetStringForValue(TextSelectors.LampOffLowMediumHigh, _tud.InstLightingLevel);
            InstLightingLevel = new SetupElementDef(Properties.Resources.PID_LB_Instrument_Lighting, "", valueStr, FormatCode.TEXT, null);
            _slf.AddElement(InstLightingLevel);

            valueStr = TextSelectors.GetStringForValue(TextSelectors.LowMediumHigh, _tud.TermDisplayBrightness);
            TermDisplayBrightness = new SetupElementDef(Properties.Resources.PID_LB_Terminal_Brightness, "", valueStr, FormatCode.TEXT, null);
            _slf.AddElement(TermDisplayBrightness);

            valueStr = TextSelectors.GetStringForValue(TextSelectors.OffLowMediumHigh, _tud.TermSoundLevel);
            TermSoundLevel = new SetupElementDef(Properties.Resources.PID_LB_Terminal_Sound, "", valueStr, FormatCode.TEXT, null);
            _slf.AddElement(TermSoundLevel);

            SingleTouchSelection = false;
        }

        //------------------------------------------------------------------------
        // HandleSelection
        //------------------------------------------------------------------------
        protected override bool HandleSelection(int selection)
        {
            switch (selection)
            {
                case 0:
                    // Increment gives the next value from the named selector list, and the row
                    // text is then rebuilt from that new value.
                    _tud.TermAutoShutOff = TextSelectors.Increment(TextSelectors.AutoShutoff, _tud.TermAutoShutOff);
                    // Writing _dataRef directly bypasses the DataObjectValue setter, so no change
                    // listener runs; the screen is refreshed by DisplayAll below.
                    TermAutoShutOff._dataRef = TextSelectors.GetStringForValue(TextSelectors.AutoShutoff, _tud.TermAutoShutOff);
                    break;
                case 1:
                    // The incremented value is narrowed to byte to fit the brightness field, and
                    // the remote screen is then updated from the stored data.
                    _tud.RemoteBrightness = (byte)TextSelectors.Increment(TextSelectors.LowMediumHigh, _tud.RemoteBrightness);
                    InstDisplayBrightness._dataRef = TextSelectors.GetStringForValue(TextSelectors.LowMediumHigh, _tud.RemoteBrightness);
                    _um.UpdateRemoteScreenBrightness();
                    break;
                case 2:
                    _tud.RemoteSoundLevel = (byte)TextSelectors.Increment(TextSelectors.OffLowMediumHigh, _tud.RemoteSoundLevel);
                    InstSoundLevel._dataRef = TextSelectors.GetStringForValue(TextSelectors.OffLowMediumHigh, _tud.RemoteSoundLevel);
                    _um.UpdateRemoteSoundLevel();
                    // After the remote sound level is updated, a warning sound is played on the
                    // remote at the new level.
                    RemoteDisplayProxy.Instance.UIMethods.UI_PlaySound(E4Remote.UIMethods.DEVICE_SOUNDIDS.SOUND_WARNING, 1, _tud.RemoteSoundLevel);
                    break;
                case 3:
                    _tud.InstLightingLevel = TextSelectors.Increment(TextSelectors.LampOffLowMediumHigh, _tud.InstLightingLevel);
                    InstLightingLevel._dataRef = TextSelectors.GetStringForValue(TextSelectors.LampOffLowMediumHigh, _tud.InstLightingLevel);
                    _um.UpdateRemoteLEDLightLevel();
                    break;
                case 4:
                    _tud.TermDisplayBrightness = (byte)TextSelectors.Increment(TextSelectors.LowMediumHigh, _tud.TermDisplayBrightness);
                    TermDisplayBrightness._dataRef = TextSelectors.GetStringForValue(TextSelectors.LowMediumHigh, _tud.TermDisplayBrightness);
                    // The terminal settings are applied by passing the new value directly, where
                    // the instrument settings are read from the stored data.
                    _um.SetTermBrightness(_tud.TermDisplayBrightness);
                    break;
                case 5:
                    _tud.TermSoundLevel = (byte)TextSelectors.Increment(TextSelectors.OffLowMediumHigh, _tud.TermSoundLevel);
                    TermSoundLevel._dataRef = TextSelectors.GetStringForValue(TextSelectors.OffLowMediumHigh, _tud.TermSoundLevel);
                    _um.SetTermSoundLevel(_tud.TermSoundLevel);
                    // The warning plays after the new terminal level has been applied.
                    _mf.PlaySound(TermSound.WARNING);
                    break;
            }
            // Every selection, including an index with no matching case, redraws all rows and
            // reports the selection as handled.
            _slf.DisplayAll();

            return true;
        }

        //------------------------------------------------------------------------
        // Exit
        //------------------------------------------------------------------------
        protected override void Exit()
        {
            // Selections are applied to the devices as they happen, but they are saved and sent as
            // remote user settings only here, after the base exit.
            base.Exit();
            _tud.UpdateAll();
            _um.UpdateRemoteUserSettings();
        }
    }
}
