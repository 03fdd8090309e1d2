/*
 * Toggles a boolean server value: ED_START reads it, inverts it, writes it back, flags the edit
 * and returns DONE at once, while every other event returns ACTIVE with no change.
 */
using Jalbevio.Development.UIEngine;

namespace Jalbevio.Development.UIApplication
{
    public class EditDefBoolean : EditDefBase
    {
        private bool _editValue;

        public EditDefBoolean(RAP.IObjectServer server)
        {
            _editType = EditType.BOOLEAN;
            Server = server;
        }

        public EditDefBoolean()
            : this(null)
        {
        }

        public override EditResult EditData(UIEventCode eventCode)
        {
            EditResult result = EditResult.ACTIVE;
            if (eventCode == UIEventCode.ED_START)
            {
                _editValue = (bool)Server.DataObjectValue;
                _editValue = !_editValue;
                Server.DataObjectValue = _editValue;
                result = EditResult.DONE;
                SetEditMade();
            }
            return result;
        }

        /// <summary>
        /// Returns the last toggled value, or false before the first ED_START.
        /// </summary>
        public override object GetTempValue()
        {
            return _editValue;
        }
    }
}
