/*
 * Shows an alert that the pipette must be reset before use. A caller uses Invoke, whose flag
 * chooses between two wordings of the message, then calls the component. Setup shows the message
 * with a CONTINUE key. SKReset shows a wait message, aborts any program and clears errors. It then
 * resets the pipette if a head is loaded, or runs the home program if not, and in both cases opens
 * the MonCtrl monitor. When the monitor returns, the wait animation stops, pipette state and
 * status are refreshed, the icon is cleared and the popup exits; any other return redraws through
 * Setup.
 */
using System;

using Jalbevio.Development.UIEngine;
using Jalbevio.Development.RAP;
using Jalbevio.Development.E4Remote;
using Jalbevio.Development.UIApplication.Properties;

namespace Jalbevio.Development.UIApplication
{
public class UicResetPipette : UIComponent
{
   #region Public Methods and Properties

   public const string ModuleID = "ResetPipette";
   #region Public Methods and Properties

   public UicResetPipette() :
      base(ModuleID)
   {
      _mf = MainFrame.Instance;
      _msgf = MessageFrame.Instance;
      _mmp = ModeManagerProxy.Instance;
      _pep = PipetteEngineProxy.Instance;
      _rdp = RemoteDisplayProxy.Instance;
      _pdp = PipetteDataProxy.Instance;
   }
   #endregion Public Methods and Properties
 
   public override bool EventHandler(UIEvent uiEvent)
   {
      bool rval = false;
      switch (uiEvent.EventCode)
      {
         case UIEventCode.COMP_ENTER:  // start of UicResetPipette
            Entry();
            break;

         case UIEventCode.COMP_REENTER:   // return from _monCtrl call
            // Only the monitor's return counts as the operation finishing; any other return
            // redraws the alert.
            if (uiEvent.EventReference == _monCtrl)
            {
               _msgf.WaitOn = false;           // stop overlay animation
               _pep.ResetPipetteState(false);  // don't abort program
               _pdp.PipetteStatus.RefreshAll();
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
            // The splash is also hidden on exit.
            _mf.HideSplash();              // In case powerup of off-grid
            break;

         default:
            rval = _mf.EventHandler(uiEvent);
            break;
      }  // switch uiEvent
      return rval;
   }

      /// <summary>
      /// The flag must be stored before Call, because Entry runs Setup, which reads it to choose
      /// the message.
      /// </summary>
      public void Invoke(bool wasReconnected)
      {
         _wasReconnected = wasReconnected;
         _uie.Call(_id);
      }
   #endregion Public Methods and Properties

   #region Private
   private MainFrame _mf;
   private MessageFrame _msgf;
   private ModeManagerProxy _mmp;
   private PipetteEngineProxy _pep;
   private RemoteDisplayProxy _rdp;
   private UicMonCtrl _monCtrl;
   private PipetteDataProxy _pdp;
   private bool _wasReconnected;
   #endregion Private

   #region Private Methods
   private void SKReset()
   {     // start of SKReset
      // Leaves alert mode and removes the CONTINUE key so the operation cannot be started again
      // while it runs.
      _mf.SetPopupMode(PopupMode.NONE);
      _mf.ClearSoftKey(SoftKey.RIGHT);
      _msgf.SetTextAlignmentCenter();
      _msgf.SetBody(Resources.PID_MS_Initializing_pipette_Please_wait,
         2);
      _msgf.WaitOn = true;
      // Any running program is aborted and error status cleared before the reset or home operation
      // starts.
      _pep.AbortProgram();
      _pep.ClearErrorStatus();
      // A loaded head takes the reset path; otherwise the home program runs.
      if (ButtonManager.Instance.HeadLoaded)
      {     // UicResetPipette.SKReset - case reset
         ExecReset();
      }  // UicResetPipette.SKReset - case reset
      else
      {     // UicResetPipette.SKReset - case home
         ExecHome();
      }  // UicResetPipette.SKReset - case home
   }  // end of SKReset

   protected override void Setup()
   { // start of UicResetPipette.Setup
      base.Setup();

      _rdp.SetTitle(Resources.PID_MT_STARTUP);
      _rdp.SetSubTitle(Resources.PID_MT_WAITING);
      _rdp.RemoveAllSettingsElements();

      _msgf.Reset();
      _msgf.CloseOn = false;
      _mf.SetPopupMode(PopupMode.ALERT);

      _msgf.SetHead(Resources.PID_MT_RESET_REQUIRED);
      if (_wasReconnected)
      {
         _msgf.SetBody(Resources.PID_MS_The_last_pipette_operation_was_not_due_to_break + "\n" +
            Resources.PID_MS_The_pipette_must_be_reset + "\n" +
            Resources.PID_MS_Make_sure_the_pipette_area_is_clear + "\n" +
            Resources.PID_MS_WARNING_Reset_will_dispense, 1);
      }
      else
      {
         _msgf.SetBody(Resources.PID_MS_The_last_pipette_operation_was_not + "\n" +
            Resources.PID_MS_The_pipette_must_be_reset + "\n" +
            Resources.PID_MS_Make_sure_the_pipette_area_is_clear + "\n" +
            Resources.PID_MS_WARNING_Reset_will_dispense, 1);
      }

      _mf.ClearSoftKey(SoftKey.LEFT);
      _mf.SetSoftKey(SoftKey.RIGHT, Resources.PID_SK_CONTINUE, new
         SoftKeyHandler(SKReset), true);
   } // end of UicResetPipette.Setup

   private void Entry()
   {     // start of UicResetPipette.Entry
      _mf.EnterPopupWindow();
      _rdp.DisplayPopupIcon("settings");
      _msgf.ShowFrame();
      // The monitor is looked up before Setup on each entry so the COMP_REENTER check can compare
      // against it.
      _monCtrl = (UicMonCtrl)_uie.GetComponentById("MonCtrl");
      Setup();
   }  // end of UicResetPipette.Entry

   private void Reentry()
   {     // start of UicResetPipette.Reentry
      Setup();
   }  // end of UicResetPipette.Reentry

   private void ExecReset()
   {     // start of UicResetPipette.ExecReset
      _rdp.SetSubTitle(Resources.PID_ST_RESET);
      _pep.ExecuteReset();
      // The monitor is invoked after the reset starts; its return arrives as COMP_REENTER with
      // _monCtrl as the reference.
      _monCtrl.InvokeSimple(true, true);
   }  // end of UicResetPipette.ExecReset

   private void ExecHome()
   {     // start of UicResetPipette.ExecHome
      _rdp.SetSubTitle(Resources.PID_MT_INITIALIZING);
      // The home program is prepared through the mode manager's HomeProgram and then run by the
      // engine's ExecuteProgram, in that order, before the same monitor call.
      _mmp.HomeProgram();
      _pep.ExecuteProgram();
      _monCtrl.InvokeSimple(true, true);
   }  // end of UicResetPipette.ExecHome
   #endregion Private Methods
}  // end of public class UicResetPipette
}
