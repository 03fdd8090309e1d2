/*
 * Guides the user through tip ejection with an animated side picture and a step list that shows
 * only the heading and the current step, then starts the eject program when asked. EventHandler
 * dispatches every event. COMP_ENTER runs Entry, which loads the localized step text and calls
 * Setup to draw the screen. Each COMP_UPDATE passes elapsed milliseconds to Animate, which
 * advances frames and calls HighlightText. The eject key leads to RunTipEject, which invokes the
 * monitor component; that component's return arrives as COMP_REENTER and closes the screen through
 * Exit. The main frame, message frame and proxies are shared singletons cached in the constructor.
 */
namespace Jalbevio.Development.UIApplication
{
    using Jalbevio.Development.UIEngine;
    using System;

    public class UicTipEject : UIComponent
    {
        /// <summary>
        /// Index into the three parallel animation arrays; Entry resets it to 0 and Animate wraps
        /// it.
        /// </summary>
        private int _currFrame;
        [NonSerialized]
        private UicActiveSelector _selector;
        /// <summary>
        /// Full step text: slot 0 is the heading and slots 1 to 4 are the numbered steps. Entry
        /// overwrites the constructor's defaults with resource strings.
        /// </summary>
        private string[] _tipActionBack;
        /// <summary>
        /// Text actually shown: the heading and one step, with every other slot blank.
        /// </summary>
        private string[] _tipActionFront;
        public const string ModuleID = "TipAction";
        private const int STEP_TIME_MS = 0x5dc;
        /// <summary>
        /// _animFrameFiles, _animDelaysMS and _highlightLines are parallel arrays indexed by
        /// _currFrame, so they must keep the same length; Animate wraps on this array's length.
        /// </summary>
        private string[] _animFrameFiles = new string[] { "../images/tipeject1.png", "../images/tipeject2.png", "../images/tipeject3.png", "../images/tipeject4.png", "../images/tipeject5.png" };
        /// <summary>
        /// How long each frame stays up. One pass takes 750 + 750 + 1500 + 1500 + 750 = 5250 ms,
        /// plus whatever each update overshoots.
        /// </summary>
        private int[] _animDelaysMS = new int[] { 750, 750, 0x5dc, 0x5dc, 750 };
        /// <summary>
        /// Step highlighted for each frame; frames 0 and 1 both show step 1. Every value is below
        /// 6, so HighlightText always keeps the heading in slot 0.
        /// </summary>
        private int[] _highlightLines = new int[] { 1, 1, 2, 3, 4 };
        private ButtonManager _bm;
        private MainFrame _mf;
        private ModeManagerProxy _mmp;
        private UicMonCtrl _monCtrl;
        private MessageFrame _msgf;
        /// <summary>
        /// Time accumulated on the current frame; reset to 0 whenever the frame changes.
        /// </summary>
        private int _msPassed;
        private PipetteDataProxy _pdp;
        private PipetteEngineProxy _pep;
        private RemoteDisplayProxy _rdp;

        public UicTipEject() : base("TipAction")
        {
            this._mf = MainFrame.Instance;
            this._msgf = MessageFrame.Instance;
            this._pdp = PipetteDataProxy.Instance;
            this._mmp = ModeManagerProxy.Instance;
            this._pep = PipetteEngineProxy.Instance;
            this._rdp = RemoteDisplayProxy.Instance;
            this._bm = ButtonManager.Instance;
            this._tipActionBack = new string[] { "To EJECT Tips", "  1. Insert empty tip rack", "  2. Lower head", "  3. Press eject button", "  4. Raise head" };
            // The selector is fetched once at construction and reused for every event.
            this._selector = (UicActiveSelector) this._uie.GetComponentById("ActiveSelector");
            // Sized from the back array so HighlightText can write every slot.
            this._tipActionFront = new string[this._tipActionBack.Length];
        }

        /// <summary>
        /// Advances only once the time on the current frame strictly exceeds its delay. For
        /// example, on frame 0 (750 ms) with 100 ms updates, the eighth update brings _msPassed to
        /// 800 and moves to frame 1. The extra 50 ms is dropped, not carried over.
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
        /// Resets the animation and fills the step text before Setup, because Setup hands
        /// _tipActionBack to the message frame and highlights from it.
        /// </summary>
        private void Entry()
        {
            this._currFrame = 0;
            this._msPassed = 0;
            int arrayIndex = 0;
            this._tipActionBack[arrayIndex++] = Properties.Resources.PID_MS_To_EJECT_Tips;
            this._tipActionBack[arrayIndex++] = "  1." + Properties.Resources.PID_MS_Insert_empty_tip_rack;
            this._tipActionBack[arrayIndex++] = "  2." + Properties.Resources.PID_MS_Lower_head;
            this._tipActionBack[arrayIndex++] = "  3." + Properties.Resources.PID_MS_Press_tip_eject_button;
            this._tipActionBack[arrayIndex++] = "  4." + Properties.Resources.PID_MS_Raise_head;
            this._rdp.DisplayPopupIcon("tipeject");
            this._mf.SetButtonsForLoadEject();
            this._mf.SetUpDownButtonEnable(false, true);
            this._mf.EnableFunctionButtons(false);
            this._selector.EnableLampButton(true);
            // Looked up here so that EventHandler can recognise the monitor's return in
            // COMP_REENTER.
            this._monCtrl = (UicMonCtrl) this._uie.GetComponentById("MonCtrl");
            this.Setup();
            // Frame 0 is shown directly; Setup has already highlighted step 1, which matches
            // _highlightLines[0].
            this._mf.SidePadImageName = this._animFrameFiles[this._currFrame];
            this._mf.SidePadImageOn = true;
        }

        /// <summary>
        /// Restores the button set and function buttons that Entry changed, then leaves through the
        /// engine.
        /// </summary>
        private void Exit()
        {
            this._mf.SetButtonsForAspDsp();
            this._mf.EnableFunctionButtons(true);
            this._uie.Exit();
        }

        /// <summary>
        /// Blanks every slot except the given step, then restores the heading. For example,
        /// lineNumber 2 gives heading, blank, step 2, blank, blank, and that array becomes the
        /// message body.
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
            // The eject key skips the selector check so it always reaches RunTipEject. Any other
            // event the selector claims ends this screen through ExitToCaller and is reported as
            // handled.
            if ((uiEvent.EventCode != UIEventCode.BT_EJECT_DOWN) && this._selector.IsSelectorEvent(ref uiEvent))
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
                    // A return from the monitor started by RunTipEject closes the screen; any
                    // other return redraws it.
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
                    // EventReference carries the milliseconds elapsed since the last update.
                    this.Animate((int) uiEvent.EventReference);
                    break;

                case UIEventCode.BT_EJECT_DOWN:
                    this.RunTipEject();
                    break;

                case UIEventCode.BT_LAMP:
                    this._selector.IncrementInstrumentLightLevel();
                    break;

                default:
                    // Only events passed on to the main frame can report handled; the cases above
                    // leave it false.
                    handled = this._mf.EventHandler(uiEvent);
                    break;
            }
            return handled;
        }

        private void Reentry()
        {
            this.Setup();
        }

        /// <summary>
        /// Disables the up/down buttons and replaces the step list with a centered wait message. It
        /// then runs the eject program and invokes the monitor, whose return comes back later as
        /// COMP_REENTER.
        /// </summary>
        private void RunTipEject()
        {
            this._mf.SetUpDownButtonEnable(false, false);
            this._mf.Subtitle = Properties.Resources.PID_MT_TIP_EJECT;
            this._msgf.SetMsgImageName(null);
            this._msgf.SetTextAlignmentCenter();
            this._msgf.SetBodyBack("");
            this._msgf.SetBody(Properties.Resources.PID_MS_Ejecting_tips_please_wait, 1);
            this._mmp.TipEjectProgram();
            this._pep.ExecuteProgram();
            this._monCtrl.InvokeSimple(true, false);
        }

        private void SKCancel()
        {
            this.Exit();
        }

        protected override void Setup()
        {
            base.Setup();
            this._mf.Title = Properties.Resources.PID_MT_TIP_EJECT;
            this._rdp.SetTitle(this._mf.Title);
            this._rdp.SetSubTitle("    ");
            this._rdp.RemoveAllSettingsElements();
            this._mf.ClearOptionIcons();
            this._msgf.Reset();
            // Font size depends on the language code: 5 gives 24, 3 gives 22, and any other code
            // gives 26.
            uint languageCode = TerminalUserData.Instance.LanguageCode;
            if (languageCode == 5)
            {
                this._msgf.SetFontSize(0x18);
            }
            else if (languageCode == 3)
            {
                this._msgf.SetFontSize(0x16);
            }
            else
            {
                this._msgf.SetFontSize(0x1a);
            }
            this._msgf.ShowFrame();
            this._mf.Subtitle = Properties.Resources.PID_MT_TIP_EJECT_STEPS;
            this._msgf.SetTextAlignmentLeft();
            this._msgf.SetBodyBack(this._tipActionBack);
            // The starting view is the heading plus step 1; Animate moves on from there.
            this.HighlightText(1);
            this._mf.SetSoftKey(SoftKey.LEFT, Properties.Resources.PID_SK_CANCEL, new SoftKeyHandler(this.SKCancel), true);
            this._mf.ClearSoftKey(SoftKey.RIGHT);
            this._mf.SetUpDownButtonEnable(false, true);
        }
    }
}
