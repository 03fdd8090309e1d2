/*
 * Startup popup that asks the user to initialize the pipette once its area is clear. CONTINUE
 * shows a wait message, then runs the startup program if a head is loaded or the home program if
 * not. In both cases it sets the remote subtitle and hands control to UicMonCtrl. When the monitor
 * returns to this component, it ends the wait, refreshes the pipette status group, clears the
 * popup icon and exits. COMP_EXIT also hides the splash.
 */
using System;
using Jalbevio.Development.UIEngine;
using Jalbevio.Development.RAP;

namespace Jalbevio.Development.UIApplication
{
	public class UicInitPipette : UIComponent
	{
		#region MEMBERS
		public const string ModuleID = "InitPipette";

		private MainFrame _mf;
		private MessageFrame _msgf;
		private ModeManagerProxy _mmp;
		private PipetteEngineProxy _pep;
		private RemoteDisplayProxy _rdp;
		private UicMonCtrl _monCtrl;
		private PipetteDataProxy _pdp;

		#endregion
		
		#region CONSTRUCTION
		///-------------------------
		/// <summary>
		/// Constructor.
		/// </summary>
		/// <returns>_</returns>
		///-------------------------
		public UicInitPipette() : base(ModuleID)
		{
			_mf = MainFrame.Instance;
			_msgf = MessageFrame.Instance;
			_mmp = ModeManagerProxy.Instance;
			_pep = PipetteEngineProxy.Instance;
			_rdp = RemoteDisplayProxy.Instance;
			_pdp = PipetteDataProxy.Instance;
		}
		#endregion
		
		#region METHODS
		///-------------------------
		/// <summary>
		/// SKInit.
		/// </summary>
		/// <returns>_</returns>
		///-------------------------
		private void SKInit()
		{
			_mf.SetPopupMode(MainFrameMode.NORMAL);
			// Only the right key needs clearing, because Setup already cleared the left one.
			_mf.ClearSoftKey(SoftKey.RIGHT);
			_msgf.SetTextAlignmentCenter();
			_msgf.SetBody("\n\n"+Properties.Resources.PID_MS_Initializing_pipette_Please_wait);
			_msgf.WaitOn = true;
			// With a head loaded the startup program runs; without one, only the home program
			// runs.
			if(ButtonManager.Instance.HeadLoaded)
			{
				ExecStartup();
			}
			else
			{
				ExecHome();
			}
		}
		#region UIMETHODS
		///-------------------------
		/// <summary>
		/// Setup.
		/// </summary>
		/// <returns>_</returns>
		///-------------------------
		protected override void Setup()
		{
			base.Setup();

			// The remote display shows a startup title with a waiting subtitle, and its settings
			// list is emptied.
			_rdp.SetTitle(Properties.Resources.PID_MT_STARTUP);
			_rdp.SetSubTitle(Properties.Resources.PID_MT_WAITING);
			_rdp.RemoveAllSettingsElements();
			_msgf.Reset();
			_mf.SetPopupMode(MainFrameMode.POPUP);
			_msgf.SetHead(Properties.Resources.PID_MT_PIPETTE_INITIALIZATION);
			_msgf.CloseOn = false;
			_msgf.SetBody(Properties.Resources.PID_MS_The_pipette_must_be_initialized +"\n"+
						  Properties.Resources.PID_MS_Make_sure_the_pipette_area_is_clear, (int)MessageStyle.HEAD_WOICON_BODY);
			_mf.ClearSoftKey(SoftKey.LEFT);
			_mf.SetSoftKey(SoftKey.RIGHT, Properties.Resources.PID_SK_CONTINUE, SKInit, true);
		}
		///-------------------------
		/// <summary>
		/// Entry.
		/// </summary>
		/// <returns>_</returns>
		///-------------------------
		private void Entry()
		{
			_mf.EnterPopupWindow();
			_rdp.DisplayPopupIcon("settings");
			_msgf.ShowFrame();
			// Fetched on entry, before either Exec method can use it.
			_monCtrl = (UicMonCtrl)_uie.GetComponentById(UicMonCtrl.ModuleID);
			Setup();
		}
		///-------------------------
		/// <summary>
		/// Reentry.
		/// </summary>
		/// <returns>_</returns>
		///-------------------------
		private void Reentry()
		{
			Setup();
		}
		/// <summary>
		/// The two Exec methods differ only in which program ModeManagerProxy loads before it is
		/// run.
		/// </summary>
		private void ExecStartup()
		{
			_rdp.SetSubTitle(Properties.Resources.PID_MT_INITIALIZING);
			_mmp.StartupProgram();
			_pep.ExecuteProgram();
			_monCtrl.InvokeSimple(true,true);
		}
		private void ExecHome()
		{
			_rdp.SetSubTitle(Properties.Resources.PID_MT_INITIALIZING);
			_mmp.HomeProgram();
			_pep.ExecuteProgram();
			_monCtrl.InvokeSimple(true,true);
		}
		///-------------------------
		/// <summary>
		/// EventHandler.
		/// </summary>
		/// <returns>_</returns>
		///-------------------------
		public override bool EventHandler(UIEvent uiEvent)
		{
			bool ret = false;
			switch(uiEvent.EventCode)
			{
				case UIEventCode.COMP_ENTER: Entry(); break;
				case UIEventCode.COMP_REENTER:
						// The casts to object make this a reference comparison: only a return
						// caused by UicMonCtrl finishes initialization.
						if((object)uiEvent.EventReference==(object)_monCtrl)
						{
							_msgf.WaitOn = false;
							((RemoteDataGroup)_pdp.PipetteStatus).RefreshAll();
							_rdp.ClearPopupIcon();
							_uie.Exit();
						}
						else
						{
							Reentry();
						}
					break;
				case UIEventCode.COMP_EXIT:
					_mf.ExitPopupWindow();
					// The splash is hidden only when this component exits.
					_mf.HideSplash();
					break;
				default: ret = _mf.EventHandler(uiEvent); break;
			}
			return ret;
		}
#endregion
		#endregion
	}
}
