/*
 * Confirmation popup for a factory reset. Setup shows a three-part warning, with CONFIRM on the
 * left and CANCEL on the right. CONFIRM runs UserManager.FactoryReset, has UicActiveSelector set
 * up a shutdown via SetupNoSaveShutdown, and exits to the root. CANCEL, or the remote
 * CANCELFACTORYRESET event, just exits back to the caller.
 */
using System;
using Jalbevio.Development.UIEngine;

namespace Jalbevio.Development.UIApplication
{
	public class UicFactoryReset : UIComponent
	{
		#region MEMBERS
		public const string ModuleID = "FactoryReset";

		private MainFrame _mf;
		private PipetteDataProxy _pdp;
		private MessageFrame _msgf;
		private TerminalSystemData _tsd;

		private UserManager _um;

		#endregion
		
		#region CONSTRUCTION
		///-------------------------
		/// <summary>
		/// Constructor.
		/// </summary>
		/// <returns>_</returns>
		///-------------------------
		public UicFactoryReset() : base(ModuleID)
		{
			_mf = MainFrame.Instance;
			_msgf = MessageFrame.Instance;
			_pdp = PipetteDataProxy.Instance;
			_tsd = TerminalSystemData.Instance;
			_um = UserManager.Instance;
		}
		#endregion
		
		#region METHODS
		///-------------------------
		/// <summary>
		/// SKExit.
		/// </summary>
		/// <returns>_</returns>
		///-------------------------
		private void SKExit()
		{
			_uie.Exit();

		}
		private void SKReset()
		{
			// The reset runs first; only then is the shutdown set up, and the stack is unwound to
			// the root rather than returning to the caller.
			_um.FactoryReset();
			UicActiveSelector activeSelector = (UicActiveSelector)_uie.
				GetComponentById(UicActiveSelector.ModuleID);

			activeSelector.SetupNoSaveShutdown();
			_uie.ExitToRoot();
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

			_mf.SetPopupMode(MainFrameMode.POPUP);
			_msgf.Reset();
			_msgf.SetHead(Properties.Resources.PID_MT_FACTORY_RESET);
			_msgf.SetTextAlignmentCenter();
            _msgf.SetBody(Properties.Resources.PID_MS_WARNING_Factory_Reset_1 + "\n "
				+ Properties.Resources.PID_MS_WARNING_Factory_Reset_2 + "\n "
				+ Properties.Resources.PID_MS_WARNING_Factory_Reset_3, (int)MessageStyle.HEAD_WOICON_BODY);
			_mf.SetSoftKey(SoftKey.LEFT, Properties.Resources.PID_SK_CONFIRM, SKReset, true);
			_mf.SetSoftKey(SoftKey.RIGHT, Properties.Resources.PID_SK_CANCEL, SKExit, true);

		}
		///-------------------------
		/// <summary>
		/// Entry.
		/// </summary>
		/// <returns>_</returns>
		///-------------------------
		private void Entry()
		{
			// The popup window is entered and the frame shown before Setup fills in the heading,
			// body and soft keys.
			_mf.EnterPopupWindow();
			_msgf.ShowFrame();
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
			// Rebuilds the whole popup, because another component may have changed the shared
			// frames meanwhile.
			Setup();
		}
		///-------------------------
		/// <summary>
		/// EventHandler.
		/// </summary>
		/// <returns>_</returns>
		///-------------------------
		public override bool EventHandler(UIEvent uiEvent)
		{
			// Handled codes return false here; only the default branch returns what
			// MainFrame.EventHandler reports.
			bool ret = false;
			switch(uiEvent.EventCode)
			{
				case UIEventCode.COMP_ENTER: Entry(); break;
				case UIEventCode.COMP_REENTER: Reentry(); break;
				// A remote method code is cast into the event code space, so a remote cancel takes
				// the same path as the CANCEL soft key.
				case (UIEventCode)RemoteMethodsCode.CANCELFACTORYRESET: SKExit(); break;
				case UIEventCode.COMP_EXIT: _mf.ExitPopupWindow(); break;
				default: ret = _mf.EventHandler(uiEvent); break;
			}
			return ret;
		}
#endregion UIMETHODS
		#endregion
	}
}
