/*
 * Main setup menu. The base selector shows the rows loaded here and passes the picked row index to
 * HandleSelection, which calls the matching module by its ID. The settings popup icon is shown on
 * entry and reentry and cleared before exit.
 */
using Jalbevio.Development.UIEngine;

namespace Jalbevio.Development.UIApplication
{
	public class UicSetupMain : SetupSelectorBase
	{
		public new const string ModuleID = "SetupMain";

		private RemoteDisplayProxy _rdp;

		private string title = Properties.Resources.PID_MT_MAIN_SETUP;

		public UicSetupMain() : base("SetupMain", "PID_MT_MAIN_SETUP")
		{
			this._rdp = RemoteDisplayProxy.Instance;
		}

		protected override bool HandleSelection(int selection)
		{
			checked
			{
				// Row order must match LoadSetupElements: 0 language, 1 user settings, 2 system
				// info, 3 admin settings. Any other index calls nothing but still returns true.
				if (selection != 0)
				{
					if (selection != 1)
					{
						if (selection != 2)
						{
							if (selection == 3)
							{
								this.CallModule("SetupAdmin");
							}
						}

						else
						{
							this.CallModule("SystemInfo");
						}
					}

					else
					{
						this.CallModule("SetupGeneral");
					}
				}

				else
				{
					this.CallModule("SetupLanguage");
				}

				return true;
			}
		}

		protected override void LoadSetupElements()
		{
			RemoteDisplayProxy.Instance.SetTitle(Properties.Resources.PID_MT_MAIN_SETUP);
			checked
			{
				this._slf.AddElement(new SetupElementDef("", "", Properties.Resources.PID_LB_Language, FormatCode.TEXT, null));
				this._slf.AddElement(new SetupElementDef("", "", Properties.Resources.PID_LB_User_Settings, FormatCode.TEXT, null));
				this._slf.AddElement(new SetupElementDef("", "", Properties.Resources.PID_LB_System_Info, FormatCode.TEXT, null));
				// The admin row is added only while an admin is active, so index 3 exists only
				// then.
				if (UserManager.Instance.AdminActive())
				{
					this._slf.AddElement(new SetupElementDef("", "", Properties.Resources.PID_LB_Admin_Settings, FormatCode.TEXT, null));
				}
			}
		}

		protected override void Entry()
		{
			base.Entry();
			this._rdp.DisplayPopupIcon("settings");
		}

		protected override void Reentry(UIEvent uiEvent)
		{
			base.Reentry(uiEvent);
			this._rdp.DisplayPopupIcon("settings");
		}

		protected override void Exit()
		{
			this._rdp.ClearPopupIcon();
			base.Exit();
		}
	}
}
