/*
 * A popup editor for time or date text. A caller uses InvokeEditTimeText or InvokeEditDateText,
 * which store the text, label, callback and an edit definition, then Call this component. Entry
 * shows the numeric edit frame and hands the definition to EditComp. The definition gets this
 * object as its IObjectServer, so edits pass through DataObjectValue: the getter reads text and
 * cursor from the frame, and the setter writes them back. When EditComp returns, the callback
 * receives the text unless the edit was cancelled, then the component exits; GetResult and
 * EditCanceled report the outcome afterwards.
 */
using System;

using Jalbevio.Development.RAP;
using Jalbevio.Development.UIEngine;

namespace Jalbevio.Development.UIApplication
{
    internal class UicNumericTextEdit : UIComponent, IObjectServer
   {
      public const string ModuleID = "NumericTextEdit";
      private MainFrame _mf;
      private NumericEditFrame _nef;
      private EditComp _editComp;
      private EditText _editValue;
      private EditDefBase _edt;
      private string _label;
      private bool _editCanceled;
      private EditStringCallback _callback;

      public UicNumericTextEdit() :
         base(ModuleID)
      {
         _mf = MainFrame.Instance;
         _nef = NumericEditFrame.Instance;
         _callback = null;
         // Starts empty with the cursor at 0 until an Invoke method fills it.
         _editValue = new EditText("", 0);
      }
      #region IObjectServer Members

      #region DataObjectValue : with cursor position
      public object DataObjectValue
      {
         get
         {
            // Refreshes the single shared EditText from the frame before returning it, so every
            // read returns the same object with current values.
            _editValue.Text = _nef.EditText;
            _editValue.CursorPos = _nef.CursorPos;
            return _editValue;
         }
         set
         {
            // Replaces the held object with the one given and redraws; a value that is not an
            // EditText makes the cast throw InvalidCastException.
            _editValue = (EditText)value;
            UpdateTextDisp(_editValue.Text, _editValue.CursorPos);
         }
      }
      public void UpdateTextDisp(string text, int cursPos)
      {
         _nef.EditText = text;
         _nef.CursorPos = cursPos;
      }
      #endregion
      #endregion

      public void Entry()
      {
         // The cancel flag is cleared on each entry, so EditCanceled only describes the latest
         // edit.
         _editCanceled = false;
         _editComp = (EditComp)_uie.GetComponentById("EditComp");
         _nef.ShowFrame();
         _nef.Label = _label;
         _nef.EditText = _editValue.Text;
         _nef.CursorPos = _editValue.CursorPos;
         // When EditComp finishes, it comes back here as COMP_REENTER with _editComp as the event
         // reference.
         _editComp.Invoke(_edt, 0);
      }

      public override bool EventHandler(UIEvent uiEvent)
      {
         bool rval = true;

         switch (uiEvent.EventCode)
         {
            case UIEventCode.COMP_ENTER:
               _mf.EnterPopupWindow();
               Entry();
               break;

            case UIEventCode.COMP_REENTER:
               if(uiEvent.EventReference == _editComp)
               {
                  // save data and exit
                  _editCanceled = _editComp.EditCanceled();
                  
                  if((_callback != null) && (!_editCanceled))
                  {
                     // The callback receives the text held in _editValue.
                     _callback(_editValue.Text);
                  }
                  // The callback is dropped after each edit, cancelled or not, so it is never
                  // called twice.
                  _callback = null;
                  _uie.Exit();
               }
               break;

            case UIEventCode.COMP_EXIT:
                  _mf.ExitPopupWindow();
                  break;

            default:
                  rval = _mf.EventHandler(uiEvent);
                  break;
         };
         
         return rval;
      }


      public void InvokeEditTimeText(string label, string timeTextValue,
                                     EditStringCallback callback)
      {
         _editValue.Text = timeTextValue;
         // The cursor always starts at position 0.
         _editValue.CursorPos = 0;
         _label = label;
         _callback = callback;
         _edt = new EditDefTimeText(this, 0);
         // Calling this component's own id delivers COMP_ENTER, which enters the popup and runs
         // Entry.
         _uie.Call( _id );
      }
      public void InvokeEditDateText(string label, string dateTextValue,
                                    int formatCode, EditStringCallback callback)
      {
         _editValue.Text = dateTextValue;
         _editValue.CursorPos = 0;
         _label = label;
         _callback = callback;
         // Unlike the time editor, the date definition also takes the caller's format code.
         _edt = new EditDefDateText(this, 0, formatCode);
         _uie.Call( _id );
      }
      
      public string GetResult()
      {
         return _editValue.Text;
      }

      public bool EditCanceled()
      {
         return _editCanceled;
      }
   }


}
