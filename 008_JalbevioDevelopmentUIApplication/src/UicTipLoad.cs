/*
 * Guides tip loading with an animated side picture and a step list, then starts the load program.
 * Loading starts either when the user presses the load key or, in automatic mode, a fixed delay
 * after the basket sensor becomes active. Entry writes the step text, which depends on
 * TipLoadAutomatic, and calls Setup. Each COMP_UPDATE advances the animation through Animate and
 * counts down _tipLoadRemaininMs. RunTipLoad starts the program and invokes the monitor component,
 * whose return as COMP_REENTER closes the screen through Exit.
 */
namespace Jalbevio.Development.UIApplication
{
    using Jalbevio.Development.UIEngine;
    using System;

    public class UicTipLoad : UIComponent
    {
        private int _currFrame;
        /// <summary>
        /// Counts load key presses that were refused because the basket sensor was inactive; reset
        /// on entry.
        /// </summary>
        private int _failedCount;
        [NonSerialized]
        private UicActiveSelector _selector;
        private string[] _tipActionBack;
        private string[] _tipActionFront;
        /// <summary>
        /// Delay between the basket sensor becoming active and an automatic load. The constructor
        /// sets it to 400 ms; a value of 0 would load at once.
        /// </summary>
        private int _tipLoadDelayMs;
        /// <summary>
        /// Countdown to an automatic load; 0 means no load is pending.
        /// </summary>
        private int _tipLoadRemaininMs;
        public const string ModuleID = "TipLoad";
        private const int STEP_TIME_MS = 0x5dc;
        /// <summary>
        /// Frames 2 and 3 use the same image but highlight steps 3 and 4. This array, _animDelaysMS
        /// and _highlightLines are parallel, indexed by _currFrame, and must keep the same length.
        /// </summary>
        private string[] _animFrameFiles = new string[] { "../images/tipload1.png", "../images/tipload2.png", "../images/tipload3.png", "../images/tipload3.png", "../images/tipload4.png", "../images/tipload5.png" };
        /// <summary>
        /// One pass takes 4 × 1500 + 2 × 750 = 7500 ms, plus update overshoot.
        /// </summary>
        private int[] _animDelaysMS = new int[] { 0x5dc, 0x5dc, 0x5dc, 0x5dc, 750, 750 };
        /// <summary>
        /// Frames 4 and 5 both highlight step 5, which is blank in automatic mode. Every value is
        /// below 6, so the heading stays shown.
        /// </summary>
        private int[] _highlightLines = new int[] { 1, 2, 3, 4, 5, 5 };
        private ButtonManager _bm;
        private MainFrame _mf;
        private ModeManagerProxy _mmp;
        private UicMonCtrl _monCtrl;
        private MessageFrame _msgf;
        private int _msPassed;
        private PipetteDataProxy _pdp;
        private PipetteEngineProxy _pep;
        private RemoteDisplayProxy _rdp;
        private TerminalSystemData _tsd;

        public UicTipLoad() : base("TipLoad")
        {
            this._tipLoadDelayMs = 400;
            this._mf = MainFrame.Instance;
            this._msgf = MessageFrame.Instance;
            this._pdp = PipetteDataProxy.Instance;
            this._mmp = ModeManagerProxy.Instance;
            this._pep = PipetteEngineProxy.Instance;
            this._rdp = RemoteDisplayProxy.Instance;
            this._bm = ButtonManager.Instance;
            this._tsd = TerminalSystemData.Instance;
            this._tipActionBack = new string[] { "To LOAD Tips", "  1. Insert full tip rack", "  2. Lower head", "  3. Contact tips", "  4. Press load button", "  5. Raise head" };
            this._selector = (UicActiveSelector) this._uie.GetComponentById("ActiveSelector");
            // Same length as the back array, so HighlightText can fill every slot.
            this._tipActionFront = new string[this._tipActionBack.Length];
        }

        /// <summary>
        /// Moves to the next frame only once the time on the current one strictly exceeds its
        /// delay. For example, on frame 4 (750 ms) with 200 ms updates, the fourth update gives 800
        /// and moves to frame 5, dropping the extra 50 ms.
        /// </summary>
        private void Animate(int millisecondsPassed)
        {
            this._msPassed += millisecondsPassed;
            if (this._msPassed > this._animDelaysMS[this._currFrame])
            {
                this._msPassed = 0;
                this._currFrame++;
                // After the last frame the cycle restarts at frame 0.
                if (this._currFrame >= this._animFrameFiles.Length)
                {
                    this._currFrame = 0;
                }
                this._mf.SidePadImageName = this._animFrameFiles[this._currFrame];
                this.HighlightText(this._highlightLines[this._currFrame]);
            }
        }

        /// <summary>
        /// Resets the animation and the refusal count and builds the localized step text, then
        /// calls Setup, which displays that text.
        /// </summary>
        private void Entry()
        {
            this._currFrame = 0;
            this._msPassed = 0;
            this._failedCount = 0;
            int arrayIndex = 0;
            this._tipActionBack[arrayIndex++] = Properties.Resources.PID_MS_To_LOAD_Tips;
            this._tipActionBack[arrayIndex++] = "  1." + Properties.Resources.PID_MS_Insert_full_tip_rack;
            this._tipActionBack[arrayIndex++] = "  2." + Properties.Resources.PID_MS_Lower_head;
            this._tipActionBack[arrayIndex++] = "  3." + Properties.Resources.PID_MS_Contact_tips;
            // Automatic mode has no load-key step, so raising the head becomes step 4 and slot 5
            // is left blank; the array keeps its length.
            if (this._tsd.TipLoadAutomatic)
            {
                this._tipActionBack[arrayIndex++] = "  4." + Properties.Resources.PID_MS_Raise_head;
                this._tipActionBack[arrayIndex++] = "";
            }
            else
            {
                this._tipActionBack[arrayIndex++] = "  4." + Properties.Resources.PID_MS_Press_tip_load_button;
                this._tipActionBack[arrayIndex++] = "  5." + Properties.Resources.PID_MS_Raise_head;
            }
            this._rdp.DisplayPopupIcon("tipload");
            // Cleared before Setup so that no earlier countdown can fire on this visit.
            this._tipLoadRemaininMs = 0;
            this._mf.SetButtonsForLoadEject();
            this._mf.EnableFunctionButtons(false);
            this._selector.EnableLampButton(true);
            this._monCtrl = (UicMonCtrl) this._uie.GetComponentById("MonCtrl");
            this.Setup();
            this._mf.SidePadImageName = this._animFrameFiles[this._currFrame];
            this._mf.SidePadImageOn = true;
            // If the sensor is already active at entry, the countdown starts here rather than
            // waiting for SNSR_BASKET_ACTIVE.
            if (this._tsd.TipLoadAutomatic && this._bm.BasketSensorActive)
            {
                this._tipLoadRemaininMs = this._tipLoadDelayMs;
            }
        }

        private void Exit()
        {
            this._mf.SetButtonsForAspDsp();
            this._mf.EnableFunctionButtons(true);
            this._uie.Exit();
        }

        /// <summary>
        /// Shows the heading and the given step only, then sends the array to the message frame.
        /// For example, 3 gives heading, two blanks, step 3, two blanks.
        /// </summary>
        private void HighlightText(int lineNumber)
        {
            for (int i = 0; i < this._tipActionBack.Length; i++)
            {
                if (i == lineNumber)
                {
                    this._tipActionFront[i] = this._tipActionBack[i];
                }
                else
                {
                    this._tipActionFront[i] = "";
                }
            }
            if (lineNumber < 6)
            {
                this._tipActionFront[0] = this._tipActionBack[0];
            }
            else
            {
                this._tipActionFront[6] = this._tipActionBack[6];
            }
            this._msgf.SetBody(this._tipActionFront);
        }

        public override bool EventHandler(UIEvent uiEvent)
        {
            bool handled = false;
            // The load key skips the selector check so it reaches its own case. Other events the
            // selector claims leave through ExitToCaller and are reported as handled.
            if ((uiEvent.EventCode != UIEventCode.BT_LOAD_DOWN) && this._selector.IsSelectorEvent(ref uiEvent))
            {
                this._uie.ExitToCaller(uiEvent);
                return true;
            }
            switch (uiEvent.EventCode)
            {
                case UIEventCode.COMP_ENTER:
                    this.Entry();
                    break;

                case UIEventCode.COMP_REENTER:
                    // A return from the monitor started by RunTipLoad closes the screen; any other
                    // return redraws it.
                    if (uiEvent.EventReference == this._monCtrl)
                    {
                        this.Exit();
                    }
                    else
                    {
                        this.Reentry();
                    }
                    break;

                case UIEventCode.COMP_EXIT:
                    this._rdp.ClearPopupIcon();
                    break;

                case UIEventCode.BT_CLOSE:
                    this.SKCancel();
                    break;

                case UIEventCode.COMP_UPDATE:
                    // EventReference carries the elapsed milliseconds; the animation advances
                    // first, then the countdown. For example, with 400 ms pending and 150 ms
                    // updates the countdown goes 250, 100, then -50, which is clamped to 0, and
                    // RunTipLoad runs once.
                    this.Animate((int) uiEvent.EventReference);
                    if (this._tipLoadRemaininMs > 0)
                    {
                        this._tipLoadRemaininMs -= (int) uiEvent.EventReference;
                        if (this._tipLoadRemaininMs <= 0)
                        {
                            this._tipLoadRemaininMs = 0;
                            this.RunTipLoad();
                        }
                    }
                    break;

                case UIEventCode.BT_LOAD_DOWN:
                    // In automatic mode the load key does nothing, and loading starts from the
                    // sensor instead.
                    if (!this._tsd.TipLoadAutomatic)
                    {
                        // A manual load proceeds when the basket sensor is active or sensor
                        // checking is disabled. Otherwise a warning sounds and the refusal is
                        // counted.
                        if (this._bm.BasketSensorActive || !this._tsd.BasketSensorEnabled)
                        {
                            this.RunTipLoad();
                        }
                        else
                        {
                            this._mf.PlaySound(TermSound.WARNING);
                            this._failedCount++;
                        }
                    }
                    break;

                case UIEventCode.SNSR_BASKET_ACTIVE:
                    if (this._tsd.TipLoadAutomatic)
                    {
                        // Each sensor event restarts the countdown at the full delay, even if one
                        // is already running.
                        if (this._tipLoadDelayMs == 0)
                        {
                            this.RunTipLoad();
                        }
                        else
                        {
                            this._tipLoadRemaininMs = this._tipLoadDelayMs;
                        }
                    }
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

        /// <summary>
        /// Calls the engine with the same ID this component passes to its base as ModuleID, which
        /// opens this screen.
        /// </summary>
        public void Invoke()
        {
            this._uie.Call("TipLoad");
        }

        private void Reentry()
        {
            this.Setup();
        }

        /// <summary>
        /// Disables the up/down buttons, runs the load program and invokes the monitor with its
        /// prompts disabled. It then replaces the step list with a centered wait message.
        /// </summary>
        private void RunTipLoad()
        {
            this._mf.SetUpDownButtonEnable(false, false);
            this._mf.Subtitle = Properties.Resources.PID_MT_TIP_LOAD;
            this._mmp.TipLoadProgram();
            this._pep.ExecuteProgram();
            this._monCtrl.Invoke(null, false, false, 10);
            this._monCtrl.EnablePrompts(false);
            this._msgf.Reset();
            this._msgf.SetTextAlignmentCenter();
            this._msgf.SetBody(Properties.Resources.PID_MS_Loading_tips_please_wait, 1);
            this._msgf.ShowFrame();
        }

        private void SKCancel()
        {
            this.Exit();
        }

        protected override void Setup()
        {
            base.Setup();
            this._mf.Title = Properties.Resources.PID_MT_TIP_LOAD;
            this._rdp.SetTitle(this._mf.Title);
            this._rdp.SetSubTitle("    ");
            this._rdp.RemoveAllSettingsElements();
            this._mf.ClearOptionIcons();
            this._msgf.Reset();
            // Font size depends on the language code: 5 gives 22, 2 gives 24, and any other code
            // gives 26.
            uint languageCode = TerminalUserData.Instance.LanguageCode;
            if (languageCode == 5)
            {
                this._msgf.SetFontSize(0x16);
            }
            else if (languageCode == 2)
            {
                this._msgf.SetFontSize(0x18);
            }
            else
            {
                this._msgf.SetFontSize(0x1a);
            }
            this._msgf.ShowFrame();
            this._mf.Subtitle = Properties.Resources.PID_MT_TIP_LOAD_STEPS;
            this._msgf.SetTextAlignmentLeft();
            this._msgf.SetBodyBack(this._tipActionBack);
            // The starting view is the heading plus step 1; Animate moves on from there.
            this.HighlightText(1);
            this._mf.SetSoftKey(SoftKey.LEFT, Properties.Resources.PID_SK_CANCEL, new SoftKeyHandler(this.SKCancel), true);
            this._mf.ClearSoftKey(SoftKey.RIGHT);
            // Automatic mode passes false for both up/down flags; manual mode enables the first
            // one.
            if (this._tsd.TipLoadAutomatic)
            {
                this._mf.SetUpDownButtonEnable(false, false);
            }
            else
            {
                this._mf.SetUpDownButtonEnable(true, false);
            }
        }
    }
}
