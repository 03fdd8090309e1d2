/*
 * Lists the terminal's users and lets the operator add a user, delete one or set a password, using
 * the shared TextEdit and Confirm components as child screens. Row 0 of the list is a blank
 * placeholder, so list row n is user n-1 in UserManager. A softkey handler records what was asked
 * for in _newUser or _setPW and then calls a child, and Reentry reads those flags to decide what
 * to do with the child's result. _exitOK makes the first exit after a selection go back to the
 * list rather than leave the screen.
 */
using Jalbevio.Development.UIEngine;
using Jalbevio.Development.UIApplication.Properties;

namespace Jalbevio.Development.UIApplication
{
    public class UicSetupUsers : SetupSelectorBase
    {
        public const string ModuleID = "SetupUsers";

        #region Private_Members
        private UicTextEdit _textEdit;
        private UicConfirm _confirmComp;
        private UserManager _um;
        private bool _newUser;
        private bool _setPW;
        /// <summary>
        /// True while the plain list is showing. HandleSelection clears it so the next exit request
        /// only rebuilds the list.
        /// </summary>
        private bool _exitOK = true;
        private string title = Resources.PID_MT_USER_SETUP;
        #endregion Private_Members

        #region Constructors and Destructors

        public UicSetupUsers() : base(ModuleID, "PID_MT_USER_SETUP")
        {
            this._um = UserManager.Instance;
        }

        #endregion Constructors and Destructors

        #region EventHandler
        #region SoftKeys
        protected override void SKExit()
        {
            // With a user selected, exiting restores the list and softkeys through base.Setup.
            // Only a second exit request, made from the plain list, leaves the screen.
            if (this._exitOK)
            {
                base.Exit();
            }
            else
            {
                base.Setup();
                this._exitOK = true;
            }
        }

        public void SKSetPassword()
        {
            // Selection 0 is the blank placeholder row, and -1 means nothing is selected yet, so
            // neither can have a password set.
            if (this._lastSelection > 0)
            {
                this._slf.CloseOn = false;
                this._newUser = false;
                this._setPW = true;
                // The password is entered with hideInput false, so it shows as typed, with at most
                // 16 characters. Reentry stores it once TextEdit returns.
                this._textEdit.Invoke(Resources.PID_LB_Password, "", 16, false);
                this._exitOK = true;
            }
        }

        public void SKDelete()
        {
            this._confirmComp.Invoke(Resources.PID_LB_USER_DELETE, Resources.PID_MS_Are_you_sure_you_want_to_DELETE_user_ + " " + this._um.GetUsername(this._lastSelection-1) + "?", Resources.PID_SK_DELETE, Resources.PID_SK_CANCEL, true, new ConfirmHandler(this.DeleteConfirm));
            this._exitOK = true;
        }

        public void DeleteConfirm(bool OK)
        {
            if (OK)
            {
                if (this._lastSelection > 0)
                {
                    this._newUser = false;
                    this._setPW = false;
                    // Convert the list row to a user index. For example, row 3 is user 2.
                    string username = this._um.GetUsername(this._lastSelection - 1);
                    this._um.DeleteUser(username, true);
                    base.Setup();
                }
            }
        }

        public void SKAdd()
        {
			// UserManager has the final say on whether a user can be added, even when the Add
			// softkey is showing.
			if (this._um.CanAddUser())
			{
            	this._newUser = true;
            	this._setPW = false;
            	this._textEdit.Invoke(Resources.PID_LB_User_Name, "", 16, false);
			}
        }
        #endregion SoftKeys

        #region Setup Methods
        protected override bool HandleSelection(int selection)
        {
            this._slf.CurrentIndex = selection;
            string user = this._um.GetUsername(selection-1);
            // The user named ADMIN gets no Delete softkey, so it cannot be removed from this
            // screen.
            if (user.Equals("ADMIN"))
            {
                this._mf.ClearSoftKey(SoftKey.LEFT);
            }
            else
            {
                this._mf.SetSoftKey(SoftKey.LEFT, Resources.PID_SK_DELETE, new SoftKeyHandler(this.SKDelete), true);
            }
            this._mf.SetSoftKey(SoftKey.RIGHT, Resources.PID_SK_SET_PASSWORD, new SoftKeyHandler(this.SKSetPassword), true);
            this._slf.CloseOn = true;
            this._exitOK = false;
            return true;
        }

        protected override void LoadSetupElements()
        {
            // Placeholder row that shifts every user down by one, which is why other methods
            // subtract 1 from the selection.
            this._slf.AddElement(new SetupElementDef("", "", "", FormatCode.TEXT, null));
            this._slf.SetTitle2(Resources.PID_MS_Select_user_and_action);
            int users = this._um.UserCount();
            for (int i = 0; i < users; i++)
            {
                this._slf.AddElement(new SetupElementDef("", "", this._um.GetUsername(i), FormatCode.TEXT, null));
            }

            // Add is offered only while there are at most 20 users, and SKAdd checks CanAddUser
            // again.
            if (this._um.UserCount() <= 20)
            {
                this._mf.SetSoftKey(SoftKey.RIGHT, Resources.PID_SK_ADD, new SoftKeyHandler(this.SKAdd), true);
            }
            this._mf.SetSoftKey(SoftKey.LEFT, Resources.PID_SK_DONE, new SoftKeyHandler(this.SKExit), true);
            // No user is selected after a rebuild, so SKSetPassword and DeleteConfirm do nothing
            // until HandleSelection runs.
            this._lastSelection = -1;
        }


        protected override void Entry()
        {
            base.Entry();
            // The child components are looked up on each Entry. The softkey handlers and Reentry
            // rely on them being set before they run.
            this._confirmComp = (UicConfirm)this._uie.GetComponentById("Confirm");
            this._textEdit = (UicTextEdit)this._uie.GetComponentById("TextEdit");
        }

        protected override void Reentry(UIEvent uiEvent)
        {
            if (uiEvent.EventReference == this._textEdit)
            {
                if (this._newUser)
                {
                    this._newUser = false;
                    // A cancelled edit adds nothing and clears _newUser, so a later Confirm return
                    // does not reopen the editor.
                    if (!this._textEdit.EditCanceled())
                    {
                        string username = this._textEdit.GetResult();
                        // An empty name or a nonzero AddUser result shows a message and keeps
                        // _newUser set. When the Confirm returns, the branch below reopens the
                        // name editor.
                        if (username.Length == 0)
                        {
                            this._confirmComp.Invoke(Resources.PID_LB_USER_ADD, Resources.PID_MS_User_name_is_invalid, "", Resources.PID_SK_CONTINUE, true, null);
                            this._newUser = true;
                        }
                        else if (this._um.AddUser(username) != 0)                      
                        {
                            this._confirmComp.Invoke(Resources.PID_LB_USER_ADD, Resources.PID_MS_The_user_name + " " + username + " " + Resources.PID_MS_already_exists + "\n" + Resources.PID_MS_Please_enter_a_different_name, "", Resources.PID_SK_CONTINUE, true, null);
                            this._newUser = true;
                        }
                    }
                }
                else if (this._setPW)
                {
                    if (!this._textEdit.EditCanceled())
                    {
                        string pw = this._textEdit.GetResult();
                        string user = this._um.GetUsername(this._lastSelection - 1);                       
                        this._um.SetUserPassword(user, pw, true);
                    }
                }
            }
            else if (uiEvent.EventReference == this._confirmComp)
            {
                // from the new user invalid name message,
                if (this._newUser)
                {
                    // go back to TextEdit
                    this._textEdit.Invoke(Resources.PID_LB_User_Name, "", 16, false);
                }
            }
            // Always passed on so the base class can refresh the list after any child returns.
            base.Reentry(uiEvent);
        }

        #endregion

        #endregion
    }
}
