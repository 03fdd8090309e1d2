/*
 * Runs the user-login menu. It lists every user from the user manager under a blank label row, and
 * picking one either logs in at once or opens the text editor for a password. Reentry works as a
 * state machine: it checks which child component returned (the text editor or the confirm dialog),
 * then reads _editorState or _confirmState, which must be set right after each Invoke so the next
 * return is read correctly. Every successful path ends in LoginComplete. A cancelled edit, three
 * bad passwords or an unrecognised return rebuild the menu through Setup. A required password
 * change leads to a two-entry change dialog, and one specific user and password pair leads to a
 * factory-reset confirmation.
 */
using System;

using Jalbevio.Development.RAP;
using Jalbevio.Development.UIEngine;
using Jalbevio.Development.E4Remote;
using Jalbevio.Development.UIApplication.Properties;

namespace Jalbevio.Development.UIApplication
{
public class UicLogin : SetupSelectorBase
{
   public const string ModuleID = "Login";
   /// <summary>
   /// Values of _editorState, telling Reentry which password prompt the text editor was opened for.
   /// </summary>
   private const int LOGIN_PASSWORD = 0;
   private const int CHANGE_PASSWORD1 = 1;
   private const int CHANGE_PASSWORD2 = 2;
   /// <summary>
   /// Values of _confirmState; they reuse the numbers 0 to 2 of the editor states but live in a
   /// separate field and are only read when the confirm dialog returns.
   /// </summary>
   private const int CONFIRM_NEW_PASSWORD = 0;
   private const int CONFIRM_PASSWORD_OK = 1;
   private const int CONFIRM_PASSWORD_FAIL = 2;
   private const int CONFIRM_ADMIN_RESET = 3;
   private UicTextEdit _textEdit;
   private UicShutdown _shutdownComp;
   private TerminalSystemData _tsd;
   private RemoteDisplayProxy _rdp;
   private UserManager _um;
   private string _userName;
   /// <summary>
   /// Failed password count for the current user; set to 0 when a user is chosen and after a
   /// password change, and the third failure sends the user back to the menu.
   /// </summary>
   private int _passwordAttempts;
   private UicConfirm _confirmComp;
   private UicActiveSelector _activeSelector;
   private int _editorState;
   /// <summary>
   /// First entry of a new password, held until the second entry is compared with it.
   /// </summary>
   private string _newPassword1;
   private int _confirmState;

   private string title = Resources.PID_MT_USER_LOGIN;

   /// <summary>
   /// Only singletons are fetched here; child components are resolved in Entry.
   /// </summary>
   public UicLogin() :
      base ("Login", "PID_MT_USER_LOGIN")
   {
      _tsd = TerminalSystemData.Instance;
      _um = UserManager.Instance;
      _rdp = RemoteDisplayProxy.Instance;
   }


   #region Private Methods
   /// <summary>
   /// Hides the splash, tells the active selector which user logged in, then leaves this component;
   /// the CONTINUE choices of the password dialogs also end here.
   /// </summary>
   private void LoginComplete(string userName)
   {
      _mf.HideSplash();
      _activeSelector.LoginOK(userName);
      Exit();
   }

   /// <summary>
   /// The exit soft key does not leave the login; it calls the Shutdown component, whose return
   /// Reentry detects through IsShutdown.
   /// </summary>
   protected override void SKExit()
   {
      _uie.Call("Shutdown");
   }

   private void ConfirmPasswordChange()
   {
      // CHANGE gives a true result and CONTINUE a false one; CONFIRM_NEW_PASSWORD makes Reentry
      // branch on that result.
      _confirmComp.Invoke(Resources.PID_MT_FIRST_LOGIN,
            Resources.PID_MS_At_this_time_you_may_change + "\n" +
            Resources.PID_MS_Press_CHANGE_to_enter_a_new_password,
            Resources.PID_SK_CHANGE, Resources.PID_SK_CONTINUE, false, null);
      _confirmState = CONFIRM_NEW_PASSWORD;
   }

   private void ConfirmNewPasswordCanceled()
   {
      _mf.PlaySound(TermSound.EDIT_CORRECTION);
      _confirmComp.Invoke(Resources.PID_MT_PASSWORD_CHANGE_CANCELED,
            Resources.PID_MS_Your_current_password_remains_valid + "\n" +
            Resources.PID_MS_Press_CONTINUE_to_proceed_login,
            "", Resources.PID_SK_CONTINUE, false, null);
      // This dialog has only CONTINUE, and its Reentry branch completes the login with the old
      // password.
      _confirmState = CONFIRM_PASSWORD_FAIL;
   }

   private void ConfirmAdminReset()
   {
      _mf.PlaySound(TermSound.EDIT_CORRECTION);
      _confirmComp.Invoke(Resources.PID_MT_ADMIN_RESET,
            Resources.PID_MS_The_Admin_Reset_function_has + "\n" +
            Resources.PID_MS_All_system_configuration_files_will_be + "\n" +
            Resources.PID_MS_Press_RESET_to_restore_the_system,
            Resources.PID_SK_RESET, Resources.PID_SK_CANCEL, true, null);
      // RESET gives a true result, which runs the factory reset in Reentry; CANCEL rebuilds the
      // user menu.
      _confirmState = CONFIRM_ADMIN_RESET;
   }
   #endregion Private Methods

   #region Protected Overrides
   protected override bool HandleSelection(int selection)
   {
      base.HandleSelection(selection);
      // Row 0 is the blank label element that LoadSetupElements adds first, so selection 3 maps to
      // user index 2.
      _selection = selection - 1;     // subtract off label item
      _userName = _um.GetUsername(_selection);
      if (_um.PasswordRequired(_userName))
      {
         _passwordAttempts = 0;
         string title = Resources.PID_MT_LOGIN + " " + _userName;
         _slf.SetTitle(title);
         string message = Resources.PID_MS_Enter_Password;
         // Menu closing is turned off while a password is being entered; LoadSetupElements turns
         // it on again when the menu is rebuilt.
         _slf.CloseOn = false;
         _textEdit.Invoke(message, "", 16, true);
         _editorState = LOGIN_PASSWORD;
      }
      else
      {
         // Users without a password log in with an empty string; if that Login fails, nothing
         // further happens here and the menu stays up.
         bool passwordChangeRequired = false;
         if (_um.Login(_userName, "", ref passwordChangeRequired))
         {
            if (passwordChangeRequired)
            {
               ConfirmPasswordChange();
            }
            else
            {
               LoginComplete(_userName);
            }
         }
      }
      return true;
   }

   protected override void LoadSetupElements()
   {
      _rdp.Reset();
      _rdp.SetTitle(Resources.PID_MT_USER_LOGIN);
      _slf.CloseOn = true;
      _mf.ClearSoftKey(SoftKey.LEFT);
      // Blank first element serving as the label row that HandleSelection subtracts.
      _slf.AddElement(new SetupElementDef("", "", "", FormatCode.TEXT, null));
      _slf.SetTitle2(Resources.PID_MS_Select_user);
      // Add user names to menu
      int userCount = _um.UserCount();
      // Rows follow the user manager's index order, which HandleSelection relies on to turn a row
      // back into a name.
      for (int index = 0; index < userCount; ++index)
      {
         _slf.AddElement(new SetupElementDef("", "", _um.GetUsername(index),
               FormatCode.TEXT, null));
      }
   }

   protected override void Entry()
   {
      base.Entry();

      _rdp.DisplayPopupIcon("login");

      // Resolved on each entry; Reentry compares the returning component against these references.
      _confirmComp = (UicConfirm)_uie.GetComponentById("Confirm");
      _textEdit = (UicTextEdit)_uie.GetComponentById("TextEdit");
      _shutdownComp = (UicShutdown)_uie.GetComponentById("Shutdown");
      _activeSelector = (UicActiveSelector)_uie.GetComponentById("ActiveSelector");
      }

   protected override void Reentry(UIEvent uiEvent)
   {
      // Collects every case that returns to the user menu, so Setup runs once at the end.
      bool doSetup = false;
      if (uiEvent.EventReference == _textEdit)
      {
         if (_editorState == LOGIN_PASSWORD)
         {
            if (_textEdit.EditCanceled())
            {
               doSetup = true;
            }
            else
            {
               bool passwordChangeRequired = false;
               string password = _textEdit.GetResult();
               // This user and password pair is caught before Login and opens the admin-reset
               // confirmation instead.
               if (_userName.Equals("ADMIN") && password.Equals("ADMINRESET"))
               {
                  ConfirmAdminReset();
               }
               else if (_um.Login(_userName, password, ref
                        passwordChangeRequired))
               {
                  if (passwordChangeRequired)
                  {
                     ConfirmPasswordChange();
                  }
                  else
                  {
                     LoginComplete(_userName);
                  }
               }
               else
               {   // not a valid login
                  _mf.PlaySound(TermSound.EDIT_CORRECTION);
                  ++_passwordAttempts;
                  // Failures 1 and 2 re-prompt under an invalid-login title; failure 3 returns to
                  // the menu.
                  if (_passwordAttempts >= 3)
                  {
                     doSetup = true;
                  }
                  else
                  {
                     string title = Resources.PID_MS_INVALID_LOGIN;
                     _slf.SetTitle(title);
                     string message = Resources.PID_MS_Enter_Password;
                     _textEdit.Invoke(message, "",
                           16, true);
                     _editorState = LOGIN_PASSWORD;
                  } // not third attempt
               } // not valid login
            }  // not edit cancelled
         }  // end if login_password
         else if (_editorState == CHANGE_PASSWORD1)
         {
            if (_textEdit.EditCanceled())
            {
               ConfirmNewPasswordCanceled();
            }
            else
            {
               // Keeps the first entry and asks for the same password again.
               _newPassword1 = _textEdit.GetResult();
               string title =
                     Resources.PID_MT_ENTER_NEW_PASSWORD_AGAIN;
               _slf.SetTitle(title);
               string message = Resources.PID_MS_Enter_Password;
               _textEdit.Invoke(message, "",
                  16, true);
               _editorState = CHANGE_PASSWORD2;
            }  // not edit cancelled
         }  // end if change_password1
         else if (_editorState == CHANGE_PASSWORD2)
         {
            if (_textEdit.EditCanceled())
            {
               ConfirmNewPasswordCanceled();
            }
            else
            {
               string newPassword2 = _textEdit.GetResult();
               // If the entries match, the password is saved and a completion dialog follows; if
               // not, the user starts over from the first entry, which overwrites _newPassword1.
               if (newPassword2 == _newPassword1)
               {
                  _mf.PlaySound(TermSound.SUCCESS);
                  _um.SetUserPassword(_userName, _newPassword1, false);
                  _confirmComp.Invoke(Resources.PID_MS_PASSWORD_CHANGE_COMPLETE,
                        Resources.PID_MS_Please_use_new_password + "\n" +
                        Resources.PID_MS_Press_CONTINUE_to_proceed_login,
                        "", Resources.PID_SK_CONTINUE, false, null);
                  // After this dialog, the user logs in again with the new password and a fresh
                  // attempt count.
                  _confirmState = CONFIRM_PASSWORD_OK;
               }
               else
               {
                  string title =
                     Resources.PID_MT_CONFIRM_FAILED_ENTER_NEW;
                  _mf.PlaySound(TermSound.EDIT_CORRECTION);
                  _slf.SetTitle(title);
                  string message = Resources.PID_MS_Enter_Password;
                  _textEdit.Invoke(message, "",
                     16, true);
                  _editorState = CHANGE_PASSWORD1;
               }
            }  // not edit cancelled
         }
      }  // event from editor
      else if (uiEvent.EventReference == _confirmComp)
      {
         if (_confirmState == CONFIRM_NEW_PASSWORD)
         {
            // True means CHANGE was pressed: the change starts at the first of its two entries.
            if (_confirmComp.GetResult()) // change pressed
            {
               string title = Resources.PID_MT_ENTER_NEW_PASSWORD;
               _slf.SetTitle(title);
               string message = Resources.PID_MS_Enter_Password;
               _textEdit.Invoke(message, "",
                  16, true);
               _editorState = CHANGE_PASSWORD1;
            }
            else  // continue pressed -- CONTINUE LOGIN
            {
               LoginComplete(_userName);
            }
         } // end if CONFIRM_NEW_PASSWORD
         else if (_confirmState == CONFIRM_PASSWORD_OK)
         {
            _passwordAttempts = 0;
            string title = Resources.PID_MT_LOGIN + " " + _userName;
            _slf.SetTitle(title);
            string message = Resources.PID_MS_Enter_Password;
            _textEdit.Invoke(message, "",
               16, true);
            _slf.CloseOn = false;
            _editorState = LOGIN_PASSWORD;
         }
         else if (_confirmState == CONFIRM_PASSWORD_FAIL)
         {
            LoginComplete(_userName);
         }
         else if (_confirmState == CONFIRM_ADMIN_RESET)
         {
            if (_confirmComp.GetResult()) // reset pressed
            {
               // After the factory reset, the active selector is asked to exit the program and
               // this component leaves; the selector is looked up again here by the same id held
               // in _activeSelector.
               _um.FactoryReset();
               UicActiveSelector _selectorComp =
                     (UicActiveSelector)_uie.GetComponentById("ActiveSelector");
               _selectorComp.SetupProgramExit(true, false);
               base.Exit();
            }
            else  // exit
            {
               // Cancelling the reset rebuilds the menu directly rather than through doSetup.
               Setup();
            }
         } // end if confirm admin reset
      } // event from confirm
      else if (_shutdownComp.IsShutdown())
      {
         base.Exit();      // shutdown; exit login
      }
      else
      {
         doSetup = true;
      }

      if (doSetup)
      {
         Setup();
      }
      // The login popup icon is shown again after every return, as in Entry.
      _rdp.DisplayPopupIcon("login");
   }

   protected override void ExitHandler()
   {
      // The popup icon is cleared before the base exit handling runs.
      _rdp.ClearPopupIcon();
      base.ExitHandler();
   }
   #endregion Protected Overrides
   }; // UicLogin
}
