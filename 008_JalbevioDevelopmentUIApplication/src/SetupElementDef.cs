/*
 * Describes one row of a setup screen: two labels, a value, a format code, an optional edit
 * definition and a display option. The value is kept locally, or it is delegated to another
 * IObjectServer passed in as dataRef. _server points back to this element when the value is stored
 * locally. DataObjectValue reads through that server and, on every set, notifies the change
 * listener. ToString reads the value through the same path and formats it with Formatter.
 */
using Jalbevio.Development.RAP;

namespace Jalbevio.Development.UIApplication
{
    public class SetupElementDef : IObjectServer
    {
        public object _dataRef;
        public int _index;
        public string _label1;
        public string _label2;
        public string _valueStr;
        public SetupDispOption _option;
        public FormatCode _format;
        public EditDefBase _editDef;
        public IObjectServer _server;
        public SetupElementChangeListener _changeListener;

        //------------------------------------------------------------------------
        // Default Constructor
        //------------------------------------------------------------------------
        public SetupElementDef()
        {
            _label1 = "";
            // The default second label is two spaces, not an empty string.
            _label2 = "  ";
            _valueStr = "";
            _dataRef = null;
            _editDef = null;
            _changeListener = null;
            _option = SetupDispOption.NORMAL;
            _server = null;
            _format = FormatCode.NONE;
        }

        //------------------------------------------------------------------------
        // Constructor w/ option
        //------------------------------------------------------------------------
        public SetupElementDef(string label1, string label2, object dataRef,
                               FormatCode format, EditDefBase editDef, SetupDispOption option)
        {
            _label1 = label1;
            _label2 = label2;

            // When dataRef can serve data itself, this element becomes a proxy. The current value
            // is pulled once here and pulled again on every DataObjectValue read.
            if (dataRef is IObjectServer)
            {
                _server = (IObjectServer)dataRef;
                _dataRef = _server.DataObjectValue;
            }
            else
            {
                _dataRef = dataRef;
                // The self-reference marks local storage; DataObjectValue compares _server with
                // this to choose the read and write path.
                _server = this; // point back to self
            }

            _format = format;
            _editDef = editDef;
            _option = option;

            // link server if this has an editDef:
            if (_editDef != null)
            {
                // The edit definition is given this element as its server, not the outer server.
                // Edits therefore pass through DataObjectValue and reach the change listener.
                _editDef.Server = this;
            }
        }

        //------------------------------------------------------------------------
        // Constructor w/o option
        //------------------------------------------------------------------------
        public SetupElementDef(string label1, string label2, object dataRef,
                               FormatCode format, EditDefBase editDef) :
            this(label1, label2, dataRef, format, editDef, SetupDispOption.NORMAL)
        {
        }

        //------------------------------------------------------------------------
        // SetChangeListener
        //------------------------------------------------------------------------
        public void SetChangeListener(SetupElementChangeListener changeListener)
        {
            _changeListener = changeListener;
        }

        //------------------------------------------------------------------------
        // SetOnOffOption
        //------------------------------------------------------------------------
        public bool SetOnOffOption(bool newState)
        {
            // Returns the previous on/off state, and any option other than SW_ON counts as off,
            // including NORMAL. Afterwards the option is always SW_ON or SW_OFF.
            bool oldState = (_option == SetupDispOption.SW_ON);
            if (newState)
            {
                _option = SetupDispOption.SW_ON;
            }
            else
            {
                _option = SetupDispOption.SW_OFF;
            }

            return oldState;
        }

        //------------------------------------------------------------------------
        // SetupElement Data Object Accessors:
        //------------------------------------------------------------------------
        public object DataObjectValue
        {
            get
            {
                if (_server == this)
                {
                    return _dataRef;
                }
                else
                {
                    // The cached _dataRef is refreshed from the external server on every read, so
                    // it never lags behind the server's value after a get.
                    _dataRef = _server.DataObjectValue;
                    return _dataRef;
                }
            }

            set
            {
                if (_server == this)
                {
                    // For local storage this is a reference comparison; assigning the same object
                    // leaves the field as it is, but the listener below still fires.
                    if (_dataRef != value)
                    {
                        _dataRef = value;
                    }
                }
                else
                {
                    _dataRef = value;
                    _server.DataObjectValue = _dataRef;
                }

                // The listener runs after every set, whether the value changed or not, and
                // receives this element.
                if (_changeListener != null)
                {
                    _changeListener.Invoke(this);
                }
            }
        }

        //------------------------------------------------------------------------
        // ToString
        //------------------------------------------------------------------------
        public override string ToString()
        {
            // Reads through the DataObjectValue getter, which does not fire the listener, so a
            // value held by an external server is formatted fresh; _valueStr keeps the last text
            // produced.
            _dataRef = DataObjectValue; // get local reference from data server
            _valueStr = Formatter.FormatData(_dataRef, _format);
            return _valueStr;
        }
    }
}
