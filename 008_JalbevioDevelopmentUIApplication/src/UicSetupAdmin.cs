/*
 * Shows the admin settings menu as five plain text rows and opens the matching sub-screen when a
 * row is chosen. The index passed to HandleSelection is the row's position in LoadSetupElements,
 * so the two lists must stay in the same order.
 */
using System.Windows.Forms;

using Jalbevio.Development.UIEngine;
using Jalbevio.Development.UIApplication.Properties;

using Jalbevio.Development.E4Remote;


//  ====================================================

namespace Jalbevio.Development.UIApplication
{
	public class UicSetupAdmin : SetupSelectorBase 
    {
        public const string ModuleID = "SetupAdmin";

        private string title = Resources.PID_MT_ADMIN_SETTINGS;

        //  =========================================

        public UicSetupAdmin()
            : base("SetupAdmin", "PID_MT_ADMIN_SETTINGS")
        {
        }

        /// <summary>
        /// Each case hands control to another module by its ID string. An index outside 0 to 4 does
        /// nothing, and the selection is reported as handled either way.
        /// </summary>
        protected override bool HandleSelection(int selection)
        {
            switch (selection)
            {
                case 0:  // User Setup
                    CallModule("SetupUsers");
                    break;

                case 1:  // Date & Time
                    CallModule("SetupDateTime");
                    break;

                case 2:  // Mode Access
                    CallModule("SetupModeAccess");
                    break;

                case 3:  // Instrument Button
                    CallModule("SetupInstButtons");
                    break;

                case 4:  // Service Menu
                    CallModule("UicSetupService");
                    break;
            }

            return true;
        }

        /// <summary>
        /// Rows carry only a value text, with no label or data. The order they are added in fixes
        /// the indices used by HandleSelection.
        /// </summary>
        protected override void LoadSetupElements()
        {
            //  First Page
            _slf.AddElement(new SetupElementDef("", "", Resources.PID_LB_User_Setup, FormatCode.TEXT, null));
            _slf.AddElement(new SetupElementDef("", "", Resources.PID_LB_Date_Time, FormatCode.TEXT, null));
            _slf.AddElement(new SetupElementDef("", "", Resources.PID_LB_Mode_Access, FormatCode.TEXT, null));
            _slf.AddElement(new SetupElementDef("", "", Resources.PID_LB_Instrument_Buttons, FormatCode.TEXT, null));
            _slf.AddElement(new SetupElementDef("", "", Resources.PID_LB_Service, FormatCode.TEXT, null));
        }
    }
}
