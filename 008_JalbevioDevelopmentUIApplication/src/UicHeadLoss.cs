/*
 * Popup shown when head removal is detected. It warns against removing or changing the head, asks
 * for it to be restored, and offers only CONTINUE. On dismiss it clears the remote popup icon and
 * checks the head the buttons now report. If that head matches the selector's last head number,
 * UicActiveSelector is told the head change is complete before exiting.
 */
using System;
using Jalbevio.Development.UIEngine;


namespace Jalbevio.Development.UIApplication
{
	public class UicHeadLoss : UIComponent
	{
		#region MEMBERS
		public const string ModuleID = "HeadLoss";

		private MainFrame _mf;
		private MessageFrame _msgf;
		private ModeManagerProxy _mmp;
		private PipetteEngineProxy _pep;
		private RemoteDisplayProxy _rdp;
		private UicMonCtrl _monCtrl;
		private PipetteDataProxy _pdp;
		private UicActiveSelector _selector;
		private ButtonManager _bm;

		#endregion
		
		#region CONSTRUCTION
		///-------------------------
		/// <summary>
		/// Constructor.
		/// </summary>
		/// <returns>_</returns>
		///-------------------------
		public UicHeadLoss() : base(ModuleID)
		{
			_mf = MainFrame.Instance;
			_msgf = MessageFrame.Instance;
			_mmp = ModeManagerProxy.Instance;
			_pep = PipetteEngineProxy.Instance;
			_rdp = RemoteDisplayProxy.Instance;
			_pdp = PipetteDataProxy.Instance;
			_bm = ButtonManager.Instance;

			// The selector is looked up once, at construction, and supplies LastHeadNumber when
			// the popup is dismissed.
			_selector = (UicActiveSelector)_uie.GetComponentById(UicActiveSelector.ModuleID);
		}
		#endregion
		
		#region METHODS
		///-------------------------
		/// <summary>
		/// SKDismiss.
		/// </summary>
		/// <returns>_</returns>
		///-------------------------
		private void SKDismiss()
		{
			_rdp.ClearPopupIcon();
			uint newHeadNumber = _bm.HeadNumber;
			// The reported number must be below ButtonManager.NO_HEAD_LOADED and equal
			// LastHeadNumber; any other value, including a different head, exits without notifying
			// the selector.
			if(newHeadNumber<ButtonManager.NO_HEAD_LOADED && newHeadNumber==_selector.LastHeadNumber)
			{
				_selector.HeadChangeComplete();
			}
			_uie.Exit();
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
			_msgf.SetHead(Properties.Resources.PID_MT_HEAD_REMOVAL_DETECTED);
			// The frame's close option is turned off, so dismissal depends on the CONTINUE key.
			_msgf.CloseOn = false;
			_msgf.SetBody(Properties.Resources.PID_MS_Do_not_remove_or_change_head+"\n"+
						  Properties.Resources.PID_MS_Please_restore_the_head_to_its_fully_loaded, (int)MessageStyle.HEAD_WOICON_BODY);
			_mf.SetSoftKey(SoftKey.RIGHT, Properties.Resources.PID_SK_CONTINUE, SKDismiss, true);
			// The left key is cleared, so CONTINUE is the only choice.
			_mf.ClearSoftKey(SoftKey.LEFT);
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
			// The remote display gets its popup icon on entry; only SKDismiss clears it.
			_rdp.DisplayPopupIcon("nohead");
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
			// Handled codes return false; unhandled codes return MainFrame's result.
			bool ret = false;
			switch(uiEvent.EventCode)
			{
				case UIEventCode.COMP_ENTER: Entry(); break;
				case UIEventCode.COMP_REENTER: Reentry(); break;
				case UIEventCode.COMP_EXIT: _mf.ExitPopupWindow(); break;
				default: ret = _mf.EventHandler(uiEvent); break;
			}
			return ret;
		}
		#endregion
		#endregion
	}
}
