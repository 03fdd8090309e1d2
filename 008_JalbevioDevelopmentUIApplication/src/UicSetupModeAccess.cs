/*
 * Builds the mode access screen. It has five rows showing the access setting of the basic,
 * advanced, multi-dispense, dilute and reverse modes in TerminalSystemData. A selection changes a
 * row only when the base class's IsRepeat reports true for it. The row's value then advances
 * through the ModeAccess selector and its display text is replaced. Exit refuses to leave while
 * all five settings equal 2: it resets the basic mode to 0, moves to the first row and plays a
 * correction sound. Otherwise it saves the system data and runs the base exit.
 */
using System;

namespace Jalbevio.Development.UIApplication
{
    public class UicSetupModeAccess : SetupSelectorBase
    {
        public const string ModuleID = "SetupModeAccess";
        private TerminalSystemData _tsd;
        SetupElementDef basicModeAccess;
        SetupElementDef advancedModeAccess;
        SetupElementDef multidispModeAccess;
        SetupElementDef diluteModeAccess;
        SetupElementDef reverseModeAccess;
        string title = Properties.Resources.PID_MT_MODE_ACCESS;

        //------------------------------------------------------------------------
        // Constructor:
        //------------------------------------------------------------------------
        public UicSetupModeAccess()
            : base(ModuleID, "PID_MT_MODE_ACCESS")
        {
            // _mf is the inherited field; it is set here to the MainFrame singleton that Exit uses
            // for its sound.
            _mf = MainFrame.Instance;
            _tsd = TerminalSystemData.Instance;
        }

        //------------------------------------------------------------------------
        // LoadSetupElements
        //------------------------------------------------------------------------
        protected override void LoadSetupElements()
        {
            // Rows store the display string locally; the setting itself lives in
            // TerminalSystemData and is changed by HandleSelection.
            String valueStr = TextSelectors.GetStringForValue(TextSelectors.ModeAccess, _tsd.basicModeAccess);
            basicModeAccess = new SetupElementDef(Properties.Resources.PID_LB_Basic, "", valueStr,
                                                  FormatCode.TEXT, null);
            // Rows are added in the order that HandleSelection's indices follow: 0 basic, 1
            // advanced, 2 multi-dispense, 3 dilute, 4 reverse.
            _slf.AddElement(basicModeAccess);

            valueStr = TextSelectors.GetStringForValue(TextSelectors.ModeAccess, _tsd.advancedModeAccess);
            advancedModeAccess = new SetupElementDef(Properties.Resources.PID_LB_Advanced, "", valueStr,
                                                     FormatCode.TEXT, null);
            _slf.AddElement(advancedModeAccess);

            valueStr = TextSelectors.GetStringForValue(TextSelectors.ModeAccess, _tsd.multidispModeAccess);
            multidispModeAccess = new SetupElementDef(Properties.Resources.PID_LB_Multi_disp , "", valueStr,
                                                      FormatCode.TEXT, null);
            _slf.AddElement(multidispModeAccess);

            valueStr = TextSelectors.GetStringForValue(TextSelectors.ModeAccess, _tsd.diluteModeAccess);
            diluteModeAccess = new SetupElementDef(Properties.Resources.PID_LB_Dilute, "", valueStr,
                                                   FormatCode.TEXT, null);
            _slf.AddElement(diluteModeAccess);

            valueStr = TextSelectors.GetStringForValue(TextSelectors.ModeAccess, _tsd.reverseModeAccess);
            reverseModeAccess = new SetupElementDef(Properties.Resources.PID_LB_Reverse_pipette, "", valueStr,
                                                    FormatCode.TEXT, null);
            _slf.AddElement(reverseModeAccess);
        }

        //------------------------------------------------------------------------
        // HandleSelection
        //------------------------------------------------------------------------
        protected override bool HandleSelection(int selection)
        {
            // When IsRepeat is false, nothing changes and nothing is redrawn, but the selection is
            // still reported as handled.
            if (IsRepeat(selection))
            {
                switch (selection)
                {
                    case 0:
                        _tsd.basicModeAccess = TextSelectors.Increment(TextSelectors.ModeAccess, _tsd.basicModeAccess);
                        // _dataRef is replaced directly, bypassing DataObjectValue, so no change
                        // listener runs; DisplayAll shows the new text.
                        basicModeAccess._dataRef = TextSelectors.GetStringForValue(TextSelectors.ModeAccess, _tsd.basicModeAccess);
                        break;
                    case 1:
                        _tsd.advancedModeAccess = TextSelectors.Increment(TextSelectors.ModeAccess, _tsd.advancedModeAccess);
                        advancedModeAccess._dataRef = TextSelectors.GetStringForValue(TextSelectors.ModeAccess, _tsd.advancedModeAccess);
                        break;
                    case 2:
                        _tsd.multidispModeAccess = TextSelectors.Increment(TextSelectors.ModeAccess, _tsd.multidispModeAccess);
                        multidispModeAccess._dataRef = TextSelectors.GetStringForValue(TextSelectors.ModeAccess, _tsd.multidispModeAccess);
                        break;
                    case 3:
                        _tsd.diluteModeAccess = TextSelectors.Increment(TextSelectors.ModeAccess, _tsd.diluteModeAccess);
                        diluteModeAccess._dataRef = TextSelectors.GetStringForValue(TextSelectors.ModeAccess, _tsd.diluteModeAccess);
                        break;
                    case 4:
                        _tsd.reverseModeAccess = TextSelectors.Increment(TextSelectors.ModeAccess, _tsd.reverseModeAccess);
                        reverseModeAccess._dataRef = TextSelectors.GetStringForValue(TextSelectors.ModeAccess, _tsd.reverseModeAccess);
                        break;
                }
                // The redraw runs once after whichever case matched, and also for an index with no
                // case.
                _slf.DisplayAll();
            }

            return true;
        }

        //------------------------------------------------------------------------
        // Exit
        //------------------------------------------------------------------------
        protected override void Exit()
        {
            // All five settings must equal 2 for exit to be refused; if any one differs, the
            // screen saves and exits. With all five at 2, basic becomes 0, row 0 is selected, the
            // screen redraws, and the early return skips base.Exit, so the screen stays open.
            if (_tsd.basicModeAccess == 2 &&
                _tsd.advancedModeAccess == 2 &&
                _tsd.multidispModeAccess == 2 &&
                _tsd.reverseModeAccess == 2 &&
                _tsd.diluteModeAccess == 2)
            {
                _tsd.basicModeAccess = 0;
                basicModeAccess._dataRef = TextSelectors.GetStringForValue(TextSelectors.ModeAccess, _tsd.basicModeAccess);
                _slf.CurrentIndex = 0;
                _slf.DisplayAll();
                _mf.PlaySound(TermSound.EDIT_CORRECTION);
                return;
            }

            // Data is saved before base.Exit, and only on the path where exit is allowed.
            _tsd.UpdateAll();
            base.Exit();
        }
    }
}
