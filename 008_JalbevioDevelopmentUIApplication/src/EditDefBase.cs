/*
 * Defines the shared base for value editors that react to UI event codes one at a time, plus an
 * array holder. Each subclass reads its value from Server.DataObjectValue on ED_START, updates it
 * as events arrive, and returns ACTIVE, DONE, INVALID or LIMITED. The editors that keep state need
 * ED_START first, because later events use what it loads. Static flags record a committed edit
 * across all editors and are cleared when read. GetIntegerObject and SetIntegerObject let integer
 * editors work in int while the server keeps its own boxed integer type.
 */
using System;
using System.Linq;

using Jalbevio.Development.RAP;
using Jalbevio.Development.UIEngine;

namespace Jalbevio.Development.UIApplication
{
    public abstract class EditDefBase
    {
        /// <summary>
        /// Input source bits, combined with |; for example JOYSTICK_INPUT | NUMERIC_INPUT is 3.
        /// </summary>
        public const UInt32 JOYSTICK_INPUT = 1;
        public const UInt32 NUMERIC_INPUT = 2;
        public const UInt32 ALPHANUMERIC_INPUT = 4;
        /// <summary>
        /// Number of repeated calls for which WrapHold keeps returning true before it lets a value
        /// wrap once.
        /// </summary>
        private const int WRAP_HOLD_REPEATS = 10;

        public EditType _editType;

        private int _wrapHoldCount;
        private bool _repeatEvent;

        /// <summary>
        /// Static, so a committed edit in any editor sets both flags. Each flag has its own
        /// read-and-clear getter, so two consumers each see the edit once.
        /// </summary>
        protected static bool _editMade;
        protected static bool _sysEditMade;

        public IObjectServer Server { get; set; }

        protected bool _dispUpdate;
        protected bool _notifyServer;

        public abstract EditResult EditData(UIEventCode eventCode);

        public abstract object GetTempValue();

        /// <summary>
        /// Returns whether an edit was made since the last call and clears the flag, so a second
        /// call returns false until SetEditMade runs again.
        /// </summary>
        public static Boolean GetEditMade()
        {
            Boolean ret = _editMade;
            _editMade = false;
            return ret;
        }

        public static Boolean GetSysEditMade()
        {
            Boolean ret = _sysEditMade;
            _sysEditMade = false;
            return ret;
        }

        public virtual string EditString()
        {
            return "";
        }

        public virtual string ValueString()
        {
            return "";
        }

        public virtual UInt32 GetInputSources()
        {
            return JOYSTICK_INPUT;
        }

        /// <summary>
        /// With _repeatEvent set, returns true for the first 10 calls and false on the 11th,
        /// resetting the count so the cycle repeats; without it, it returns false. EditDefInteger
        /// uses true to hold a value at its limit and false to wrap it.
        /// </summary>
        protected Boolean WrapHold()
        {
            Boolean wrap = false;
            if (_repeatEvent)
            {
                _wrapHoldCount++;
                if (_wrapHoldCount <= WRAP_HOLD_REPEATS)
                {
                    wrap = true;
                }
                else
                {
                    _wrapHoldCount = 0;
                }
            }
            return wrap;
        }

        protected void EditEntry()
        {
            _dispUpdate = false;
        }

        public void SetNotifyServer(Boolean notify)
        {
            _notifyServer = notify;
        }

        public Boolean isDispUpdateRequired()
        {
            return _dispUpdate;
        }

        protected void SetEditMade()
        {
            _editMade = true;
            _sysEditMade = true;
        }

        /// <summary>
        /// Unboxes by exact runtime type, since a boxed Int16 or byte cannot be unboxed straight to
        /// int. A null argument throws from GetType, and any other type, such as Int64, throws the
        /// exception below.
        /// </summary>
        public static int GetIntegerObject(object intObj)
        {
            int result = 0;
            Type tp = intObj.GetType();
            if (tp == typeof(Int32))
            {
                result = (Int32)intObj;
            }
            else if (tp == typeof(Int16))
            {
                result = (Int16)intObj;
            }
            else if (tp == typeof(sbyte))
            {
                result = (sbyte)intObj;
            }
            else if (tp == typeof(byte))
            {
                result = (byte)intObj;
            }
            else if (tp == typeof(UInt16))
            {
                result = (UInt16)intObj;
            }
            else if (tp == typeof(UInt32))
            {
                // In the default unchecked context, a UInt32 above Int32.MaxValue comes back
                // negative; for example 4294967295 gives -1.
                result = (Int32)(UInt32)intObj;
            }
            else
            {
                throw new Exception("EditDefInteger:EditData object is not a valid integer type");
            }
            return result;
        }

        /// <summary>
        /// Boxes value as the same integer type as intObj, so the server gets back the type it
        /// handed out; for a type not listed the result is null.
        /// </summary>
        public static object SetIntegerObject(object intObj, int value)
        {
            object result = null;
            Type tp = intObj.GetType();
            if (tp == typeof(Int32))
            {
                result = value;
            }
            else if (tp == typeof(Int16))
            {
                // Narrowing keeps only the low bits in the unchecked context, so 300 stored as
                // sbyte becomes 44.
                result = (Int16)value;
            }
            else if (tp == typeof(sbyte))
            {
                result = (sbyte)value;
            }
            else if (tp == typeof(byte))
            {
                // Unsigned targets clamp negatives to 0, so -1 doesn't become 255 or 4294967295.
                if (value < 0)
                {
                    value = 0;
                }
                result = (byte)value;
            }
            else if (tp == typeof(UInt16))
            {
                if (value < 0)
                {
                    value = 0;
                }
                result = (UInt16)value;
            }
            else if (tp == typeof(UInt32))
            {
                if (value < 0)
                {
                    value = 0;
                }
                result = (UInt32)value;
            }
            return result;
        }
    }

    /// <summary>
    /// Holds nested edit definitions with a title and the active entry; its own EditData finishes
    /// at once with DONE and it has no temporary value.
    /// </summary>
    public class EditDefArray : EditDefBase
    {
        public const Int32 NO_INVALID = -1;

        public object[] _editDefinitions;
        public Int32 _arraySize;
        public Int32 _validCount;   // If there are N executable elements in an array, plus two spacers, then N is _validCount
        public Int32 _activeElement;    // Contains index to the element in the array that is currently active.
        //                              // Values range from 0 to N-1, so when _activeElement == _validCount-1 the
        //                              // last element in the array is selected.
        public string _editTitle;

        public EditDefArray(object[] editDefinitions, string editTitle, Int32 validCount, Int32 activeElement)
        {
            _editType = EditType.ARRAY;
            Server = null;
            _editDefinitions = editDefinitions;
            _arraySize = _editDefinitions.Length;
            _editTitle = editTitle;
            _validCount = validCount;
            _activeElement = activeElement;
        }

        public override EditResult EditData(UIEventCode eventCode)
        {
            EditResult result = EditResult.DONE;
            return result;
        }

        public override object GetTempValue()
        {
            return null;
        }
    }
}
