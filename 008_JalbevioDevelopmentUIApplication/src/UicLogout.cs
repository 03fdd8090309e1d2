/*
 * Shows a popup asking whether to log out the active user. Entry opens the popup window and
 * message frame, and Setup fills in the active user's name and two soft keys. LOG OUT tells the
 * active selector to log out and then exits; CANCEL or the close button only exits. COMP_EXIT
 * closes the popup window and clears its icon, and events not handled here go to the main frame.
 */
using System;

using Jalbevio.Development.UIEngine;
using Jalbevio.Development.RAP;
using Jalbevio.Development.UIApplication.Properties;

namespace Jalbevio.Development.UIApplication
{
    public class UicLogout : UIComponent
    {
       #region Public methods and Properties

       public const string ModuleID = "Logout";

       public UicLogout() :
          base(ModuleID)
       {
          _mf = MainFrame.Instance;
          _msgf = MessageFrame.Instance;
          _rdp = RemoteDisplayProxy.Instance;
       }

       public override bool EventHandler(UIEvent uiEvent)
       {
          // Stays false for the handled cases; only the default branch returns the main frame's
          // result.
          bool rval = false;
          switch (uiEvent.EventCode)
          {
            case UIEventCode.COMP_ENTER:
             Entry();
             break;

            case UIEventCode.COMP_REENTER:
               Reentry();
               break;

            case UIEventCode.BT_CLOSE:
               SKCancel();
               break;

            // Undoes Entry: leaves the popup window and removes the logout icon.
            case UIEventCode.COMP_EXIT:
               _mf.ExitPopupWindow();
               _rdp.ClearPopupIcon();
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
       private RemoteDisplayProxy _rdp;
       #endregion Private

       #region Private Methods

       private void SKLogout()
       {
          UicActiveSelector activeSelector =
             (UicActiveSelector)_uie.GetComponentById("ActiveSelector");
          // Logout is requested from the active selector before this component exits.
          activeSelector.Logout(false);
          _uie.Exit();
       }

       private void SKCancel()
       {
          _uie.Exit();
       }

       protected override void Setup()
       {
          base.Setup();

          _mf.SetPopupMode(PopupMode.NONE);
          _msgf.Reset();
          _msgf.SetHead(Resources.PID_MT_USER_LOGOUT);
          _msgf.CloseOn = false;
          // The user name is read at Setup time, so each reentry shows the current active user.
          _msgf.SetBody(Resources.PID_MS_User + ": " +
                   UserManager.Instance.GetActiveUsername() + "\n" +
                   Resources.PID_MS_Press_LOG_OUT_to_log_out_user + "\n" +
                   Resources.PID_MS_or_press_CANCEL_to_continue, 1);
          _mf.SetSoftKey(SoftKey.LEFT, Resources.PID_SK_LOG_OUT,
                new SoftKeyHandler(SKLogout), true);
          _mf.SetSoftKey(SoftKey.RIGHT, Resources.PID_SK_CANCEL,
                new SoftKeyHandler(SKCancel), true);
       }

       private void Entry()
       {
          _mf.EnterPopupWindow();
          _rdp.DisplayPopupIcon("logout");
          _msgf.ShowFrame();
          Setup();
       }

       /// <summary>
       /// A returning child may have changed the frame, so the full Setup runs again to restore the
       /// text and both soft keys.
       /// </summary>
       private void Reentry()
       {
          Setup();
       }
       #endregion Private Methods

   }; // UicLogout

}; // namespace
