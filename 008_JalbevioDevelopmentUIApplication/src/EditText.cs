/*
 * Holds an edit string with a cursor position; replacing Text pulls the cursor back to the end of
 * the text whenever the cursor would fall past it.
 */
namespace Jalbevio.Development.UIApplication
{
	// ------------------------------------------------------------------------
	public class EditText
	{
		private string _text;
		private int _cursorPos;

      public EditText ()
      {
         this._text = "";
         this._cursorPos = 0;
      }

      public EditText (string text, int cursorPos)
      {
         this._text = text;
         this._cursorPos = cursorPos;
      }

      public int CursorPos
      {
         get { return _cursorPos; }
         set { _cursorPos = value; }
      }

      public string Text
      {
         get { return _text; }
         set 
         { 
            _text = value;
            // Example: cursor 5 with new text "abc" becomes 3, while a longer text leaves the
            // cursor alone.
            if (_text.Length < _cursorPos)
            {
               _cursorPos = _text.Length;
            }
         }
      }

      //end 			
	}
}
