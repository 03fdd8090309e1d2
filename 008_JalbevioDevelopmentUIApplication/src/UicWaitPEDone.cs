/*
 * Shows a blocking wait popup with a caller-supplied title and message while the MonCtrl component
 * runs, then closes when MonCtrl returns. Callers use Invoke, which stores the text before calling
 * the component, so Setup has it when COMP_ENTER arrives. When COMP_REENTER comes back from
 * MonCtrl, the wait indicator is turned off, pipette status is refreshed and the component exits;
 * any other return only redraws the popup.
 */
using Jalbevio.Development.RAP;
using Jalbevio.Development.UIEngine;
using System;

namespace Jalbevio.Development.UIApplication
{
	class UicWaitPEDone : UIComponent
	{
		/// <summary>
		/// The ID for this module.
		/// </summary>
		public const string ModuleID = "WaitPEDone";

		MainFrame _mf;
		MessageFrame _msgf;
		UicMonCtrl _monCtrl;
		PipetteDataProxy _pdp;
		string _title;
		string _waitMessage;

		//---------------------------
		public UicWaitPEDone() : base(ModuleID)
		{
			_mf = MainFrame.Instance;
			_msgf = MessageFrame.Instance;
			_pdp = PipetteDataProxy.Instance;
		}

		//---------------------------
		protected override void Setup()
		{
			base.Setup();
			
			_msgf.Reset();
			_mf.SetPopupMode(0);

			_msgf.SetHead(_title);
			// With close off and both soft keys cleared, the popup offers no way out while
			// waiting.
			_msgf.CloseOn = false;
			_msgf.WaitOn = true;
			_msgf.SetBody(_waitMessage, MessageFrame.Alignment.CENTER);

			_mf.ClearSoftKey(SoftKey.RIGHT);
			_mf.ClearSoftKey(SoftKey.LEFT);
		}

		//---------------------------
		private void Entry()
		{
			_mf.EnterPopupWindow();
			Setup();
			
			// _monCtrl stays null until the first Entry; the COMP_REENTER branch compares the
			// event's reference against it.
			_monCtrl = (UicMonCtrl)_uie.GetComponentById("MonCtrl");
			_monCtrl.InvokeSimple(true, false);
		}

		//---------------------------
		private void Reentry()
		{
			Setup();
		}

		//---------------------------
		public override bool EventHandler(UIEvent uiEvent)
		{
			bool handled = false;

			switch (uiEvent.EventCode)
			{
				//---------------------------------
				case UIEventCode.COMP_ENTER:
					Entry();
					break;

				//---------------------------------
				case UIEventCode.COMP_REENTER:
					// Only a return from this MonCtrl instance ends the wait.
					if (uiEvent.EventReference == _monCtrl)
					{
						_msgf.WaitOn = false;
						_pdp.PipetteStatus.RefreshAll();
						_uie.Exit();
					}
					else
					{
						Reentry();
					}
					break;
				
				//---------------------------------
				case UIEventCode.COMP_EXIT:
					_mf.ExitPopupWindow();
					break;

				//---------------------------------
				default:
					handled = _mf.EventHandler(uiEvent);
					break;
			}

			return handled;
		}

		//---------------------------
		public void Invoke(string title, string waitMessage)
		{
			_title = title;
			_waitMessage = waitMessage;

			_uie.Call(ModuleID);
		}
	}
}
