/*
 * Runs a diagnostics menu on the setup list frame: each chosen row loads a motion program through
 * ModeManagerProxy, starts it through PipetteEngineProxy, then calls a wait or monitor component.
 * _isHomed records whether the last move left the motor at the home or head-load position. Leaving
 * while it is false first starts a home move and sets _exitPending, and the next Reentry completes
 * the exit. After each selection the list is cleared and rebuilt so the no-head row shows the
 * current toggle state.
 */
using Jalbevio.Development.UIEngine;
using Jalbevio.Development.UIApplication.Properties;
using Jalbevio.Development.E4Remote;

namespace Jalbevio.Development.UIApplication
{
	public class UicDiagnostics : SetupSelectorBase
	{
		public const string ModuleID = "UicDiagnostics";

		UicWaitPEDone _waitPEDone;
		ModeManagerProxy _mmp;
		PipetteEngineProxy _pep;
		UicActiveSelector _activeSelector;
		PipetteDataProxy _pdp;
		PipetteStatus _ps;

		/// <summary>
		/// Set true by Entry and by the home and head-load moves; set false by find-home-switch and
		/// by both jogs.
		/// </summary>
		bool _isHomed;
		bool _exitPending;
		string title = Resources.PID_MT_SYSTEM_DIAGNOSTICS;

		public UicDiagnostics()
			: base("UicDiagnostics", "PID_MT_SYSTEM_DIAGNOSTICS")	// the right titles are language specific
		{
			_pep = PipetteEngineProxy.Instance;
			_mmp = ModeManagerProxy.Instance;
			_pdp = PipetteDataProxy.Instance;
			_ps = _pdp.PipetteStatus;
		}

		void ExecFindHomeSwitch()
		{
			_mmp.HomeSwitchProgram();
			_pep.ExecuteProgram();
			UicWaitPEDone waitPEDone = (UicWaitPEDone)_uie.GetComponentById("WaitPEDone");
			waitPEDone.Invoke(Resources.PID_MT_SYSTEM_DIAGNOSTICS, 
				Resources.PID_MS_Moving_to_Home_Switch);
			_isHomed = false;
		}

		void ExecHomeOperation()
		{
			_mmp.HomeProgram();
			_pep.ExecuteProgram();
			UicWaitPEDone waitPEDone = (UicWaitPEDone)_uie.GetComponentById("WaitPEDone");
			waitPEDone.Invoke(Resources.PID_MT_SYSTEM_DIAGNOSTICS, 
				Resources.PID_MS_Completing_Home_Operation);
			_isHomed = true;
		}

		void ExecHeadLoadPositionOperation()
		{
			_mmp.HeadloadPosProgram();
			_pep.ExecuteProgram();
			UicWaitPEDone waitPEDone = (UicWaitPEDone)_uie.GetComponentById("WaitPEDone");
			waitPEDone.Invoke(Resources.PID_MT_SYSTEM_DIAGNOSTICS, 
				Resources.PID_MS_Completing_Home_Operation);
			_isHomed = true;
		}

		void JogMotorUp()
		{
			// JogMotorUp and JogMotorDown pass the same magnitude with opposite signs and hand off
			// to the monitor component rather than the wait component.
			_mmp.DiagnosticMoveProgram(1000);
			_pep.ExecuteProgram();
			UicMonCtrl monControl = (UicMonCtrl)_uie.GetComponentById("MonCtrl");
			monControl.InvokeSimple(true, false);
			_isHomed = false;
		}

		void JogMotorDown()
		{
			_mmp.DiagnosticMoveProgram(-1000);
			_pep.ExecuteProgram();
			UicMonCtrl monControl = (UicMonCtrl)_uie.GetComponentById("MonCtrl");
			monControl.InvokeSimple(true, false);
			_isHomed = false;
		}

		/// <summary>
		/// Starts out homed, so leaving without making any move exits at once.
		/// </summary>
		protected override void Entry()
		{
			_isHomed = true;
			_exitPending = false;

			base.Entry();
		}

		protected override void Reentry(UIEvent uiEvent)
		{
			if (_exitPending)
			{
				Exit();
			}
			else
			{
				base.Reentry(uiEvent);
			}
		}

		/// <summary>
		/// When not homed, the first exit request only starts a home move and sets _exitPending.
		/// ExecHomeOperation also sets _isHomed, so the later call from Reentry takes the base.Exit
		/// branch.
		/// </summary>
		protected override void Exit()
		{
			if (_isHomed)
			{
				base.Exit();
				return;
			}
			else
			{
				ExecHomeOperation();
				_exitPending = true;
			}
		}

		/// <summary>
		/// Case numbers follow the row order in LoadSetupElements: 0 home, 1 home switch, 2 no-head
		/// toggle, 3 up, 4 down, 5 copy logs; any other index exits.
		/// </summary>
		protected override bool HandleSelection(int selection)
		{
			_waitPEDone = (UicWaitPEDone)_uie.GetComponentById("WaitPEDone");

			switch(selection)
			{
			case 0:
				ExecHomeOperation();
				break;

			case 1:
				ExecFindHomeSwitch();
				break;

			case 2:
				// _activeSelector is set in LoadSetupElements, which Setup runs before a selection
				// can arrive. Turning no-head on runs a home move, turning it off moves to the
				// head-load position, and both leave _isHomed true.
				_activeSelector.NoHeadOperation = !_activeSelector.NoHeadOperation;

				if (_activeSelector.NoHeadOperation)
					ExecHomeOperation();
				else
					ExecHeadLoadPositionOperation();
				break;

			case 3:
				JogMotorUp();
				break;

			case 4:
				JogMotorDown();
				break;

			case 5:
				_uie.Call("CopyLogFiles");
				break;

			default:
				Exit();
				break;
			}

			// Rebuilding here is what updates the no-head row label after the toggle in case 2.
			_slf.Clear();
			LoadSetupElements();
			return true;
		}

		protected override void LoadSetupElements()
		{
			_activeSelector = 
				(UicActiveSelector)_uie.GetComponentById("ActiveSelector");

			_slf.AddElement(new SetupElementDef("", "", 
				Resources.PID_LB_Execute_Home_Operation, FormatCode.TEXT, null));

			_slf.AddElement(new SetupElementDef("", "",
				Resources.PID_LB_Move_to_Home_Switch, FormatCode.TEXT, null));

			// The row names the action that flips the current state, so it offers Disable while
			// no-head operation is on.
			if (_activeSelector.NoHeadOperation)
			{
				_slf.AddElement(new SetupElementDef("", "",
					Resources.PID_MS_Disable_No_Head_Operation, FormatCode.TEXT, null));
			}
			else
			{
				_slf.AddElement(new SetupElementDef("", "",
					Resources.PID_MS_Enable_No_Head_Operation, FormatCode.TEXT, null));
			}

			_slf.AddElement(new SetupElementDef("", "",
				Resources.PID_MS_Move_Motor_Up, FormatCode.TEXT, null));

			_slf.AddElement(new SetupElementDef("", "",
				Resources.PID_MS_Move_Motor_Down, FormatCode.TEXT, null));

			_slf.AddElement(new SetupElementDef("", "",
				Resources.PID_MS_COPY_LOG_FILES, FormatCode.TEXT, null));
		}
	}
}
