/*
 * Drives the idle pipette screen shown when no function is active. Setup clears titles, option
 * icons and soft keys. It also turns off the up/down buttons, help and tip action, and turns on
 * the function buttons. Entry additionally resets the pipette frame to an empty tip. EventHandler
 * first checks whether the event is a selector-change key and, if so, returns to the caller with
 * it. The lamp button steps the instrument light level, and other events go to the main frame.
 */
using System;

using Jalbevio.Development.UIEngine;
using Jalbevio.Development.E4Remote;
using Jalbevio.Development.UIApplication.Properties;

namespace Jalbevio.Development.UIApplication
{
   public class UicNullFunction : UIComponent
   {
      #region Public Methods and Properties
      public const string ModuleID = "NullFunction";

      public UicNullFunction() :
         base(ModuleID)
      {
         _mf = MainFrame.Instance;
         _pf = PipetteFrame.Instance;
         _rdp = RemoteDisplayProxy.Instance;
         // The selector is looked up at construction, so the ActiveSelector component is expected
         // to be registered before this one is built.
         _selector =
            (UicActiveSelector)_uie.GetComponentById("ActiveSelector");
      }

      public override bool EventHandler(UIEvent uiEvent)
      {
         // True for every handled case; only the default branch takes the main frame's result.
         bool processed = true;
        
         // Determine if the event received is a tagged selector change key press 
         if ( _selector.IsSelectorEvent(ref uiEvent) )
         {
            _uie.ExitToCaller(uiEvent);
            return true;
         }

         switch (uiEvent.EventCode)
         {
            case UIEventCode.COMP_ENTER:
               Entry();
               break;
 
            case UIEventCode.COMP_REENTER:
               Reentry();
               break;
  
            // On exit, the pipette frame and remote display are reset so the next function starts
            // from a blank state.
            case UIEventCode.COMP_EXIT:
               _pf.Reset();
               _rdp.Reset();
               break;
 
            case UIEventCode.BT_LAMP:
               _selector.IncrementInstrumentLightLevel();
               break;

            default:
               processed = _mf.EventHandler(uiEvent);
               break;

         } // end of switch on event
         return processed;
      }
      #endregion Public Methods and Properties

      #region Private Methods and Properties
      private MainFrame _mf;
      private PipetteFrame _pf;
      private BasicModeData _bmd;
      private RemoteDisplayProxy _rdp;
      private UicActiveSelector _selector;
      private string[] _helpText;
      private HelpPage _helpPage;

      protected override void Setup()
      {
         base.Setup();
         _mf.SetButtonsForAspDsp();
         _mf.Title = "";
         _mf.Subtitle = "";
         // The remote display's subtitle is set from the main frame subtitle just cleared, so it
         // is also empty.
         _rdp.SetSubTitle(_mf.Subtitle);
         _rdp.DisplayPopupIcon("nohead");
         _mf.ClearOptionIcons();
         _mf.ClearSoftKey(SoftKey.LEFT);
         _mf.ClearSoftKey(SoftKey.RIGHT);
         _pf.SelectTip(true);                         // no tip scan bar
         _mf.SetUpDownButtonEnable(false, false);     // disable both
         _mf.EnableFunctionButtons(true);             // enable
         _mf.HelpButtonEnabled = false;                    // disable help
         _mf.TipActionEnabled = false;                     // disable tip action
      }

      private void Entry()
      {
         _pf.ShowFrame();
         _mf.ClearOptionIcons();
         Setup();
         _pf.Reset();
         // Shows an empty tip, with content 0 against a capacity of 200 and the volume display
         // hidden.
         _pf.EnableDisplayVolume = false;
         _pf.DisplayVolumeFX = 0;
         _pf.TipCapacityFX = 200;
         _pf.TipContentFX = 0;
         _rdp.RemoveAllSettingsElements();
       }

      private void Reentry()
      {
         Setup();
      }
      #endregion Private Methods and Properties
   }; // UicNullFunction
}
