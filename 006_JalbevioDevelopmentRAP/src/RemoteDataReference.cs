/*
 * Holds one typed value bound by id to a remote data definition and tracks whether a local change
 * is pending. The constructor that takes a group registers the reference with it, and
 * RelinkToRemoteDef looks up the definition through the group's client and loads its current
 * value. WriteValue stores a value and marks it pending. The group then calls UpdateLocal to copy
 * the value into the definition's local string as text, writes it, and calls RefreshLocal to parse
 * that string back and clear the flag. StringValue and DataObjectValue expose the same value as
 * text or as an object.
 */
using System;

namespace Jalbevio.Development.RAP
{
    /// <summary>
    /// Every transfer to and from the definition goes through text, so T must parse from a string
    /// with Convert.ChangeType and format back with ToString.
    /// </summary>
    public class RemoteDataReference<T> : IObjectServer, IRemoteDataInterface where T : IComparable, IConvertible  {
        private String _dataId;
        private RemoteDataGroup _rdg;
        private RemoteDataDef _rdd;
        private bool _needsUpdate;
        /// <summary>
        /// Starts as default(T), which is null when T is string.
        /// </summary>
        private T _workingCopy = default(T);

        // ***************************************
        public RemoteDataReference() {
            // Leaves the group and id unset and adds the reference to no group.
            _rdd = null;
        }

        // ***************************************
        // The constructor which gets used most frequently - called by
        // the set-up designated initializer..
        // ***************************************
        public RemoteDataReference(RemoteDataGroup dataGroup, String dataId) {
            _dataId = dataId;
            _rdg = dataGroup;
            // Registering here puts the reference into the group's batches; its definition stays
            // null until the group relinks.
            dataGroup.AddDataReference(this);
        }
        // ***************************************
        public String DataID {
            get { return _dataId; }
        }

        // ***************************************
        public uint DataIndex {
            // Reads from the linked definition, so it needs a successful relink first.
            get { return _rdd.ElementIndex; }
        }

        // ***************************************
        public bool RelinkToRemoteDef() {
            // A null result leaves the reference unlinked and makes the group's Relink throw.
            _rdd = _rdg._rdc.GetDataDef(_dataId);
            if (_rdd != null)
                Refresh();  // initialize with the latest value..
            return (_rdd != null);
        }

        // ***************************************
        public RemoteDataDef DataDefinition {
            get { return _rdd; }
        }

        // ***************************************
        public bool NeedsUpdate {
            get { return _needsUpdate; }
        }

        // ***************************************
        // retrieve the value for this data id from the remote data definition..
        public void Refresh() {
            String stringValue = _rdd.StringValue;
            // Parses the text into T, e.g. "42" becomes 42 for int; this also discards any pending
            // local change.
            _workingCopy = (T)Convert.ChangeType(stringValue,typeof(T));
            _needsUpdate = false;
        }

        // ***************************************
        // retrieve the value from the REF's rdd, but don't reload its contents
        // to update it..
        public void RefreshLocal() {
            String stringValue = _rdd.LocalStringValue;
            _workingCopy = (T)Convert.ChangeType(stringValue, typeof(T));
            _needsUpdate = false;
        }

        // ***************************************
        public void Update() {
            // Unlike UpdateLocal, this writes through the definition's StringValue and clears the
            // pending flag at once.
            if ((_rdd != null) && (_needsUpdate)) {
                String stringValue = _workingCopy.ToString();
                _rdd.StringValue = stringValue;
                _needsUpdate = false;
            }
        }

        // ***************************************
        public void UpdateLocal() {
            // The change stays pending until the group's write of it succeeds.
            if ((_rdd != null) && (_needsUpdate)) {
                String stringValue = _workingCopy.ToString();
                _rdd.LocalStringValue = stringValue;
            }
        }

        // ***************************************
        public void WriteValue(T value) {
            // Only marks the value pending; nothing reaches the definition until Update or the
            // group's UpdateAll runs.
            _workingCopy = value;
            _needsUpdate = true;
        }

        // ***************************************
        public T ReadValue() {
            return _workingCopy;
        }

        // ***************************************
        public string StringValue {
            get {
                return _workingCopy.ToString();
            }
            set {
                try {
                    // The runtime type of the current value chooses the parser; a null working
                    // copy, which is possible for reference types such as string, falls back to
                    // string.
                    Type objectType = typeof(string);
                    if (_workingCopy != null) {
                        objectType = _workingCopy.GetType();
                    }
                    if (objectType == typeof(string)) {
                        DataObjectValue = value;
                    }
                    else if (objectType == typeof(int)) {
                        // Example: with T int, "42" becomes 42 and is stored through
                        // DataObjectValue, which marks it pending.
                        int val = Convert.ToInt32(value);
                        DataObjectValue = val;
                    }
                    else if (objectType == typeof(short)) {
                        short val = Convert.ToInt16(value);
                        DataObjectValue = val;
                    }
                    else if (objectType == typeof(byte)) {
                        byte val = Convert.ToByte(value);
                        DataObjectValue = val;
                    }
                    else if (objectType == typeof(uint)) {
                        uint val = Convert.ToUInt32(value);
                        DataObjectValue = val;
                    }
                    else if (objectType == typeof(ushort)) {
                        ushort val = Convert.ToUInt16(value);
                        DataObjectValue = val;
                    }
                    else if (objectType == typeof(double)) {
                        double val = Convert.ToDouble(value);
                        DataObjectValue = val;
                    }
                    else if (objectType == typeof(bool)) {
                        bool val = Convert.ToBoolean(value);
                        DataObjectValue = val;
                    }
                    else {
                        // This exception and any parse failure are caught below, so an unsupported
                        // type, or text such as "abc" for int, leaves the value and the pending
                        // flag unchanged.
                        throw new Exception("RemoteDataGroup.StringValue does not support data type: " + objectType.ToString());
                    }
                }
                catch (Exception) {
                    // we didn't parse the value properly, so just give up..
                }
            }
        }
        public object DataObjectValue {
            get {
                T dataValue = this.ReadValue();
                return dataValue;
            }
            set {
                // The unboxing cast succeeds only for a boxed T, which is why StringValue converts
                // the text to that exact type first.
                T dataValue = (T)value;
                this.WriteValue(dataValue);
            }
        }
    }
}
