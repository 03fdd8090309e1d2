
/*
 * Service operations menu. LoadSetupElements lists the rows, and HandleSelection maps each row
 * index to a named component that it calls through the UI engine. The tip-load row depends on the
 * active selector's head check, which is read both when the rows are loaded and again when that
 * row is picked.
 */
namespace Jalbevio.Development.UIApplication
{
	public class UicSetupService : SetupSelectorBase
	{
		public new const string ModuleID = "UicSetupService";

		private UicActiveSelector _selector;

		private string title = Properties.Resources.PID_MT_SERVICE_OPERATIONS;

		public UicSetupService() : base("UicSetupService", "PID_MT_SERVICE_OPERATIONS")
		{
			// Looked up once at construction and then used by both the row list and the selection.
			this._selector = (UicActiveSelector)this._uie.GetComponentById("ActiveSelector");
		}

		protected override bool HandleSelection(int selection)
		{
			checked
			{
				// Indexes follow the row order in LoadSetupElements, and an index outside 0 to 6
				// exits the menu. The method returns true in every case.
				switch (selection)
				{
				case 0:
					this._uie.Call("FactoryReset");
					break;
				case 1:
					this._uie.Call("Backup");
					break;
				case 2:
					this._uie.Call("Restore");
					break;
				case 3:
					this._uie.Call("UpgradeTerminal");
					break;
				case 4:
					this._uie.Call("UpgradeInstrument");
					break;
				case 5:
					this._uie.Call("UicDiagnostics");
					break;
				case 6:
					// The head is checked again at selection; if it is no longer valid, this row
					// does nothing.
					if (this._selector.HeadIsValid())
					{
						this._uie.Call("UicSetupTipLoadAdjust");
					}
					break;
				default:
					this.Exit();
					break;
				}

				return true;
			}
		}

		protected override void LoadSetupElements()
		{
			this._slf.AddElement(new SetupElementDef("", "", Properties.Resources.PID_LB_Factory_Reset, FormatCode.TEXT, null));
			this._slf.AddElement(new SetupElementDef("", "", Properties.Resources.PID_LB_Backup_Terminal_Settings, FormatCode.TEXT, null));
			this._slf.AddElement(new SetupElementDef("", "", Properties.Resources.PID_LB_Restore_Terminal_Settings, FormatCode.TEXT, null));
			this._slf.AddElement(new SetupElementDef("", "", Properties.Resources.PID_LB_Upgrade_Tablet_Software, FormatCode.TEXT, null));
			this._slf.AddElement(new SetupElementDef("", "", Properties.Resources.PID_LB_Upgrade_Instrument_Firmware, FormatCode.TEXT, null));
			this._slf.AddElement(new SetupElementDef("", "", Properties.Resources.PID_LB_System_Diagnostics, FormatCode.TEXT, null));
			checked
			{
				if (this._selector.HeadIsValid())
				{
					this._slf.AddElement(new SetupElementDef("", "", Properties.Resources.PID_LB_Adjust_Tip_Load_Positions, FormatCode.TEXT, null));
				}
			}
		}
	}
}
