/*
 * Shows a popup after a pipette engine error, giving the error code and its text, and lets the
 * user choose between shutdown and a reset. On COMP_ENTER it marks the engine as in recovery,
 * reads and clears the error, builds the popup in Setup and plays a warning sound. CONTINUE loads
 * and runs the home program and sets _runningRecovery, so each COMP_UPDATE then polls the engine.
 * A new error rebuilds the popup with the new code. Reaching idle either forces a head change
 * through UicActiveSelector, when no head is loaded, or clears InRecovery and exits.
 */
using System;
using Jalbevio.Development.UIEngine;
using log4net;

namespace Jalbevio.Development.UIApplication
{
	internal class UicErrorRecover : UIComponent
	{
		#region MEMBERS
		private static readonly ILog log = LogManager.GetLogger(typeof(UicMonCtrl));

		public const string ModuleID = "ErrorRecover";

		private MainFrame _mf;
		private MessageFrame _msgf;
		private PipetteEngineProxy _pep;
		private ModeManagerProxy _mmp;
		private RemoteDisplayProxy _rdp;

		/// <summary>
		/// Error code returned by ClearErrorStatus; Setup prints it with its ErrorToString text,
		/// and a failed recovery attempt replaces it.
		/// </summary>
		private uint _peLastError;
		/// <summary>
		/// True only while the home program started by SKRecover is running; Update does nothing
		/// while it is false.
		/// </summary>
		private bool _runningRecovery;

		#endregion
		
		#region CONSTRUCTION
		///-------------------------
		/// <summary>
		/// Constructor.
		/// </summary>
		/// <returns>_</returns>
		///-------------------------
		public UicErrorRecover() : base(ModuleID)
		{
			_mf = MainFrame.Instance;
			_msgf = MessageFrame.Instance;
			_pep = PipetteEngineProxy.Instance;
			_mmp = ModeManagerProxy.Instance;
			_rdp = RemoteDisplayProxy.Instance;
		}
		#endregion
		
		#region METHODS
		///-------------------------
		/// <summary>
		/// SKRecover.
		/// </summary>
		/// <returns>_</returns>
		///-------------------------
		private void SKRecover()
		{
			// The popup returns to normal mode and both soft keys are removed while the reset
			// runs; the flag is set last, after ExecuteProgram, so polling starts only once the
			// program has been launched.
			log.Warn("Error Recovery: User requested pipette reset operation");
			_mf.SetPopupMode(MainFrameMode.NORMAL);
			_mf.ClearSoftKey(SoftKey.RIGHT);
			_mf.ClearSoftKey(SoftKey.LEFT);
			_msgf.SetTextAlignmentCenter();
			_msgf.SetBody(Properties.Resources.PID_MS_Initializing_pipette_Please_wait,(int)MessageStyle.HEAD_WOICON_BODY);
			_mmp.HomeProgram();
			_pep.ExecuteProgram();
			_runningRecovery = true;
		}

		///-------------------------
		/// <summary>
		/// SKShutdown.
		/// </summary>
		/// <returns>_</returns>
		///-------------------------
		private void SKShutdown()
		{
			log.Warn("Error Recovery: User requested system shutdown");
			// Shutdown is delegated to UicActiveSelector, then the component stack is unwound to
			// the root instead of returning to the caller.
			UicActiveSelector activeSelector = (UicActiveSelector)_uie.
				GetComponentById(UicActiveSelector.ModuleID);

			activeSelector.SetupShutdown(true);
			_uie.ExitToRoot();
		}

		///-------------------------
		/// <summary>
		/// Setup.
		/// </summary>
		/// <returns>_</returns>
		///-------------------------
		protected override void Setup()
		{
			base.Setup();

			// Setup also runs after a failed recovery, so these calls restore the soft keys that
			// SKRecover cleared.
			_mf.SetSoftKey(SoftKey.LEFT, Properties.Resources.PID_SK_SHUTDOWN, SKShutdown, true);
			_mf.SetSoftKey(SoftKey.RIGHT, Properties.Resources.PID_SK_CONTINUE, SKRecover, true);

			_msgf.Reset();
			_mf.SetPopupMode(MainFrameMode.POPUP);
			_msgf.SetHead(Properties.Resources.PID_MT_INSTRUMENT_OPERATION_FAILED);
			_msgf.CloseOn = false;
			_msgf.SetIconType(MessageIconType.ERROR);
			string s = Properties.Resources.PID_MS_The_instrument_has_encountered_an_unrecoverable + "\n"
				+ Properties.Resources.PID_MS_Error_LC + ": " + _peLastError + " - " + _pep.ErrorToString((int)_peLastError) + "\n"
				+ Properties.Resources.PID_MS_Consult_the_user_manual + "\n"
				+ Properties.Resources.PID_MS_Press_CONTINUE_to_reset_the_instrument_or_SHUTDOWN_to + "\n"
				+ Properties.Resources.PID_MS_WARNING_Reset_will_dispense;
			_msgf.SetBody(s,(int)MessageStyle.HEAD_WOICON_BODY);
			_msgf.ShowFrame();
		}

		///-------------------------
		/// <summary>
		/// Enter.
		/// </summary>
		/// <returns>_</returns>
		///-------------------------
		private void Enter()
		{
			// Resetting the flag first keeps a stale true from an earlier visit from making Update
			// poll before the user has chosen.
			_runningRecovery = false;
			_mf.EnterPopupWindow();
			_rdp.DisplayPopupIcon("warning");

			// InRecovery is cleared only in Update's idle-with-head path, so it stays set through
			// shutdown or a forced head change.
			_pep.InRecovery = true;
			_peLastError = _pep.ClearErrorStatus();
			log.Error("Error detected during pipette operation - Error: " + _peLastError);
			// Setup formats _peLastError into the body, so it must run after ClearErrorStatus.
			Setup();
			_mf.PlaySound(TermSound.WARNING);
		}

		///-------------------------
		/// <summary>
		/// Reenter.
		/// </summary>
		/// <returns>_</returns>
		///-------------------------
		private void Reenter()
		{
			// Rebuilds the popup with the stored error, without reading the engine again.
			Setup();
		}

		///-------------------------
		/// <summary>
		/// Update.
		/// </summary>
		/// <returns>_</returns>
		///-------------------------
		private void Update()
		{
			if(_runningRecovery)
			{
				// Status is refreshed before checking it; an error takes priority over idle.
				_pep.UpdateStatus();
				if(_pep.IsErrorState())
				{
					// A failed reset re-reads the error, shows the popup again with both keys, and
					// stops polling until the user chooses again.
					_peLastError = _pep.ClearErrorStatus();
					log.Error("Error Recovery: recovery attempt resulted in an additional error: " + _peLastError);
					Setup();
					_mf.PlaySound(TermSound.WARNING);
					_runningRecovery = false;
				}
				else
				{
					if(_pep.IsIdleState())
					{
						log.Error("Error Recovery: Recovery complete - resuming normal operation");
						// With no head loaded, InRecovery stays set and the selector forces a head
						// change from the root; with a head loaded, recovery ends and only this
						// component exits.
						if(!ButtonManager.Instance.HeadLoaded)
						{
							UicActiveSelector activeSelector = (UicActiveSelector)_uie.
								GetComponentById(UicActiveSelector.ModuleID);

							activeSelector.ForceHeadChange();
							_uie.ExitToRoot();
						}
						else
						{
							_pep.InRecovery = false;
							_uie.Exit();
						}
					}
				}
			}
		}

		///-------------------------
		/// <summary>
		/// EventHandler.
		/// </summary>
		/// <returns>_</returns>
		///-------------------------
		public override bool EventHandler(UIEvent uiEvent)
		{
			bool ret = true;

			switch(uiEvent.EventCode)
			{
				case UIEventCode.COMP_ENTER: Enter(); break;
				case UIEventCode.COMP_EXIT: _rdp.ClearPopupIcon();_msgf.SetIconType(MessageIconType.NONE); _mf.ExitPopupWindow(); break;
				case UIEventCode.COMP_REENTER: Reenter(); break;
				case UIEventCode.COMP_UPDATE: Update(); break;
				// Unhandled codes go to MainFrame, and its result is returned; every handled code
				// returns true.
				default: ret = _mf.EventHandler(uiEvent); break;
			}
			return ret;
		}
		#endregion
	}
}
