using System;
namespace Jalbevio.Development.UIApplication
{
   using Jalbevio.Development.UIEngine;
   using Jalbevio.Development.UIApplication.Properties;

   //=====================================================
   // EditComp
   //-----------------------------------------------------
   // Screen to interface to MainFrame & Edit objects.
   // Used by SetupComp files to set parameters.
   //-----------------------------------------------------
   // When Invoke(editor, itemNumber) is done:
   // Done key & Cancel key appear.
   // When a user edit causes the Done key to appear,
   // an EDIT_DONE event is sent to the invoking program
   // and the EditComp field editorDone is set TRUE.
   // Upon reentry to EditComp, it is set FALSE.
   // When Done key hit, an EDIT_DONE event is sent and
   // editorDone is set TRUE.
   // Upon reentry to EditComp, it is set FALSE.
   // If the event passed to it is a char or edit key,
   // it calls the Editor.
   //-----------------------------------------------------
   // Note: invoking program begins edit by invoking
   // EditComp with array of Editors & data index.
   // Invoking program ends edit by invoking "Exit" of
   // EditComp.
   //   WHEN reentering on a Enter event, or on a BACK key event from
   //      a child comp (EditComp is not peered), you need to reset the keypad state.
   //=====================================================
   internal class EditComp : UIComponent
   {
      public const string ModuleID = "EditComp";

      private MainFrame _mf;
      private EditDefBase _editDef;
      private SetupElementDef _sueDef;
      private TerminalUserData _tud;
      private int _itemNumber;
      private bool _editCanceled = false;

      private EditCompCallback _callback;

      private string _doneKeyLabel;
      private string _cancelKeyLabel;
      private string _clearKeyLabel;
      private SoftKey _cancelKey = SoftKey.RIGHT;
      private SoftKey _doneKey = SoftKey.LEFT;

      private bool _compActive = false;
	   
      private UIEvent _lastEditEvent = null;

      public EditComp() : base(ModuleID)
      {
         _mf = MainFrame.Instance;
         _tud = TerminalUserData.Instance;
      }

      // ------------ private mathods

      private void SKDone()
      {
         EditData(UIEventCode.ED_DONE);
      }

      private void SKCancel()
      {
         if (EditData(UIEventCode.ED_CANCEL))
         {
            _editCanceled = true;
         }
      }

      private void SKClear()
      {
         EditData(UIEventCode.ED_CLEAR);
         _mf.SetSoftKey(_cancelKey, _cancelKeyLabel, SKCancel, true);
      }

      private void Callback(UIEventCode code)
      {
         if(_callback != null)
         { 
            this._callback(this._editDef, code);
         }
      }

      private void Enter()
      {
         this._doneKeyLabel = Properties.Resources.PID_SK_DONE;
         this._cancelKeyLabel = Properties.Resources.PID_SK_CANCEL;
         this._clearKeyLabel = Properties.Resources.PID_SK_CLEAR;
         _lastEditEvent = new UIEvent(UIEventCode.NULL);
         _editCanceled = false;

	      // Bit value 2 of the input sources selects keypad input; any other bits leave the keypad
	      // state as it was.
	      if ((_editDef.GetInputSources() & 2u) != 0)
             this._mf.KeypadOn = true;

          // The callback sees EDIT_BEFORE_SETUP before the editor handles it; EditData then sends
          // the callback the same code again afterwards.
          Callback(UIEventCode.ED_START);
          EditData(UIEventCode.ED_START);

          // Without the keypad the cursor is stepped back once so editing starts on the last
          // position.
          if (this._mf.UseKeypad == false)
             EditData(UIEventCode.ED_COPY);

          if (_doneKeyLabel.Length > 0) 
              this._mf.SetSoftKey(_doneKey, this._doneKeyLabel, SKDone, true);
          else
              this._mf.ClearSoftKey(_doneKey);

          // CC editors put a reset key in the cancel slot; SKClear later swaps the normal cancel
          // key back in.
          if (_editDef._editType == EditType.CC)
              this._mf.SetSoftKey(_cancelKey, Properties.Resources.PID_SK_RESET, SKClear, true);
          else
              this._mf.SetSoftKey(_cancelKey, _cancelKeyLabel, SKCancel, true);
      }

      private void Reenter() //puts keypad back on if it was
      {
	      // Only the keypad is restored on reentry; labels, soft keys and the cancel flag keep
	      // their earlier state.
	      if ((_editDef.GetInputSources() & 2u) != 0)
            this._mf.KeypadOn = true;
      }

      /// <summary>
      /// Always returns true whatever the editor reports, so SKCancel always marks the edit
      /// canceled.
      /// </summary>
      private bool EditData(UIEventCode eventCode) //returns true if editor or comp is done
      {
          bool retVal = true;
          if (_editDef != null)
          {
             EditResult result = _editDef.EditData(eventCode);
               if ((result == EditResult.INVALID) || (result == EditResult.LIMITED))
               {
                   this._mf.PlaySound(TermSound.EDIT_CORRECTION);
               }
               Callback(eventCode);
               
               // _compActive makes sure the component exits only once per Invoke, even when DONE
               // comes back again.
               if ((result == EditResult.DONE) && (_compActive))
               {
               this._mf.EditText = "";
               this._compActive = false;
               this._uie.Exit();
            }
            else
            {
               // The text is refreshed only for setup-element edits; an editor invoked on its own
               // never writes EditText here.
               if ((_editDef.isDispUpdateRequired()) && (_sueDef != null))
               {  
                  // update setup comp
                  _editDef.GetTempValue();
                  string str = _editDef.EditString();
                  this._mf.EditText = str;
               }
            }
          }
          return retVal;
      }

      // ------------ public methods

      public override bool EventHandler(UIEvent uiEvent)
      {
          DebugEvent(uiEvent);
          UIEventCode eventCode = uiEvent.EventCode;

          bool eventDone = true;
          switch (eventCode)
          {
             case UIEventCode.COMP_ENTER :
                this.Enter();
                break;          
              
             case UIEventCode.COMP_EXIT :
                this._mf.KeypadOn = false;
                break;
              
              // child comp events bubbled up or otherwise sent
              // Note: SelectCancel is not implemented.

             case UIEventCode.BT_JK_SELECT :
             case UIEventCode.ED_CANCEL :
                // SELECT is forwarded to the caller as CANCEL, the same as a real cancel.
                eventDone = this._uie.EventToCaller(new UIEvent(UIEventCode.ED_CANCEL));
                Reenter();
                break;
              
             case UIEventCode.BT_SINC:
             case UIEventCode.BT_BINC:
             case UIEventCode.BT_SDEC:
             case UIEventCode.BT_BDEC:
             case UIEventCode.KB_BACK:
             case UIEventCode.KB_FWD:
             case UIEventCode.ED_VALID: 
                _lastEditEvent = uiEvent;
                // A list selector whose min equals max has a single choice, so edit keys are left
                // unhandled and passed back for others to handle.
                if ((_editDef._editType == EditType.LISTSELECTOR) &&
                    (((EditDefInteger)_editDef)._min == ((EditDefInteger)_editDef)._max))
                {
                    eventDone = false;
                    break;
                }
                EditData(uiEvent.EventCode);
                break;
              
             case UIEventCode.ELEMENT_SELECT:
             
              // EventReference must box an int, or the cast throws.
              if ((int)uiEvent.EventReference == this._itemNumber)
              {
                 // Touching the item already being edited steps a selector to its next value; any
                 // other touch ends the edit.
                 if(_editDef._editType == EditType.SELECTOR) // selector caters for touch on same item
                 {
                    EditData(UIEventCode.ED_NEXT);
                 }
                 else
                 {
                    EditData(UIEventCode.ED_DONE);
                    _lastEditEvent = uiEvent;
                 }
              }
              else
              {
                 EditData(UIEventCode.ED_DONE);
                 _lastEditEvent = uiEvent;
              }
              break;

             case UIEventCode.KEY_KEYPAD:

                // Toggles between keypad and cursor editing, and the choice is saved as the user's
                // default editor.
                this._mf.UseKeypad = !this._mf.UseKeypad;
                if (!this._mf.UseKeypad)
                {
                    // A value of "0" has its cursor stepped back before homing, as at setup when
                    // the keypad is off.
                    if(this._editDef.EditString().Equals("0"))
                       EditData(UIEventCode.ED_COPY);
                    EditData(UIEventCode.ED_RANGE_CHK);
                }
                else
                {
                    // Editing is restarted only when the text still equals the stored value, so
                    // changes already typed are kept.
                    if (this._editDef.EditString().Equals(_editDef.ValueString()))
                        EditData(UIEventCode.ED_START);
                }

	      	   _tud.DefaultEditorIsKey = this._mf.UseKeypad;
	      	   _tud.UpdateAll();
                break;

             default:
                if (UIEvent.IsKeyboardChar(uiEvent.EventCode))
                {
                    _lastEditEvent = uiEvent;
                    if ((_editDef._editType == EditType.LISTSELECTOR) &&
                       (((EditDefInteger)_editDef)._min == ((EditDefInteger)_editDef)._max))
                    {
                        eventDone = false;
                    }
                    else
                    {
                        EditData(uiEvent.EventCode);
                    }
                }
                else
                {
                    eventDone = this._mf.EventHandler(uiEvent);
                }
                break;

          }
          
          return eventDone;
      }


      public void SetCallback(EditCompCallback callback)
      { 
         _callback = callback;
      }


      // Invoke code for system with editor & code for done & cancel keys

      public void Invoke(EditDefBase editDef, int dataIndex, string doneKeyID, string cancelKeyID, string clearKeyID)
      {
        // This overload always throws; only the two-argument forms below start an edit.
        throw new Exception("EditComp Invoke NOT IMPLEMENTED");
      }


      // invokes editor

      public void Invoke(EditDefBase editDef, int itemNumber)
      { 
         this._editDef = editDef;
         // Clears any earlier setup element, so EditText is not updated for this plain editor.
         _sueDef = null;
         this._itemNumber = itemNumber;
         this._compActive = true;
         this._uie.Call(_id);
      }

      // invokes SetupElement editor

      public void Invoke(SetupElementDef sueDef, int itemNumber)
      { 
          _sueDef = sueDef;
          _editDef = sueDef._editDef;
          this._itemNumber = itemNumber;
          this._compActive = true;
          this._uie.Call(_id);
      }

      // for systems that need to change itemNumber after invoke
      public void SetItemNumber(int itemNumber)
      {
          this._itemNumber = itemNumber;
      }

      // used for special cases (e.g. special keys)
      public UIEvent LastEditEvent()
      {
          // Never returns null; before any edit a NONE event is created and cached.
          if (_lastEditEvent == null)
              _lastEditEvent = new UIEvent(UIEventCode.NULL);
          return _lastEditEvent;
      }

      public bool EditCanceled()
      {
         return _editCanceled;
      }

   }
}
