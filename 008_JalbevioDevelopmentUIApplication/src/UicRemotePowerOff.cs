/*
 * Counts down to shutdown while instrument power is off. Entry blocks sleep and keeps the previous
 * execution state, then zeroes the elapsed time. Each COMP_UPDATE adds the event's millisecond
 * value and redraws the remaining seconds. At zero, the saved state is restored and shutdown goes
 * through the active selector. If AC power comes back first, the state is restored and the popup
 * exits. The SHUTDOWN soft key and the close button both shut down at once.
 */
using System;

using Jalbevio.Development.UIEngine;
using Jalbevio.WindowsUtils;
using Jalbevio.Development.UIApplication.Properties;

namespace Jalbevio.Development.UIApplication
{
public class UicRemotePowerOff : UIComponent
{
   #region Public Methods and Properties
   public const string ModuleID = "RemotePowerOff";
   private const int SECONDS_TO_WAIT = 120;
   private const int MS_PER_SECOND = 1000;
   private const int REPEAT_WARNING = 10;

   public UicRemotePowerOff() :
      base(ModuleID)
   {
      _mf = MainFrame.Instance;
      _msgf = MessageFrame.Instance;
   }

   public override bool EventHandler(UIEvent uiEvent)
   {
      bool rval = false;
      switch (uiEvent.EventCode)
      {
         case UIEventCode.COMP_UPDATE:
            // The event reference carries the elapsed milliseconds as a boxed int; any other type
            // makes the unboxing cast throw.
            _delayMS += (int) uiEvent.EventReference;
            // Integer division drops part-seconds: with _delayMS at 45500, 45 seconds have passed
            // and 75 remain.
            int sec_remain = SECONDS_TO_WAIT - (_delayMS/MS_PER_SECOND);
            if (sec_remain > 0)
            {
               ShutdownMessage(sec_remain);
            }
            else
            {
               // Returning here skips the AC-power check once shutdown has begun.
               Shutdown.RestoreExecState(_execState);
               SKShutdown();
               return true;
            }
            // Reached only while time remains; power coming back cancels the countdown and closes
            // the popup.
            if( ButtonManager.Instance.ACPowerActive )
            {
               Shutdown.RestoreExecState(_execState);
               _mf.SetPopupMode(PopupMode.NONE);
               _uie.Exit();
            }
            break;

         case UIEventCode.COMP_ENTER:
            Entry();
            break;

         case UIEventCode.COMP_REENTER:
            Reentry();
            break;

         // The close button counts as shutdown, not cancel.
         case UIEventCode.BT_CLOSE:
            SKShutdown();
            break;

         case UIEventCode.COMP_EXIT:
            _mf.ExitPopupWindow();
            break;

         default:
            rval = _mf.EventHandler(uiEvent);
            break;
      }  // switch uiEvent
      return rval;
   }
   #endregion Public Methods and Properties

   #region Private
   private MainFrame _mf;
   private MessageFrame _msgf;
   private int _delayMS;
   private int _lastMsgSecs;
   private uint _execState;
   #endregion Private

   #region Private Methods
   private void SKShutdown()
   {
      UicActiveSelector activeSelector =
         (UicActiveSelector)_uie.GetComponentById("ActiveSelector");
      activeSelector.SetupShutdown(false);
      // The active selector sets up the shutdown and then everything returns to the root
      // component.
      _uie.ExitToRoot();
   }

   private void ShutdownMessage(int seconds)
   {   // UicRemotePowerOff.ShutdownMessage
      // The text is rebuilt only when the whole-second value changes, so several updates within
      // one second redraw once.
      if (seconds != _lastMsgSecs)
      {
         _lastMsgSecs = seconds;
         string message = Resources.PID_MS_Instrument_power_is_off_Please + " " + seconds +
            " " + Resources.PID_MS_seconds_if_power_is_not_restored;
         // At 120, 110, … 10 seconds, the warning sounds and PreventSleep is called again; its
         // result is not stored, so _execState keeps the value from Entry.
         if ((seconds % REPEAT_WARNING) == 0)
         {
            _mf.PlaySound(TermSound.WARNING);
            Shutdown.PreventSleep();
         }  // UicRemotePowerOff.ShutdownMessage - repeat warning
         _msgf.SetBody(message, 1);
      } // UicRemotePowerOff.ShutdownMessage - new time
   }  // end of UicRemotePowerOff.ShutdownMessage

   protected override void Setup()
   {
      base.Setup();
      _mf.SetPopupMode(PopupMode.ALERT);
      _msgf.Reset();
      _msgf.SetHead(Resources.PID_MS_INSTRUMENT_POWER_IS_OFF);
      _msgf.CloseOn = false;
      // Shows the full 120-second text; after Entry, _lastMsgSecs is 0, so this always draws and,
      // since 120 is a multiple of 10, plays the warning.
      ShutdownMessage(SECONDS_TO_WAIT);
      _mf.ClearSoftKey(SoftKey.LEFT);
      _mf.SetSoftKey(SoftKey.RIGHT, Resources.PID_SK_SHUTDOWN, new
            SoftKeyHandler(SKShutdown), true);
   }

   private void Entry()
   {
      // All countdown state is reset on each entry, and the prior execution state is saved for
      // later RestoreExecState calls.
      _lastMsgSecs = 0;
      _execState = Shutdown.PreventSleep();
      _delayMS = 0;
      _mf.EnterPopupWindow();
      _msgf.ShowFrame();
      Setup();
   }

   private void Reentry()
   {
      Setup();
   }
   #endregion Private Methods
   }; // UicRemotePowerOff

}; // namespace Jalbevio.Development.UIApplication
