using Jalbevio.Development.RAP;
using System;
using System.Reflection;
using log4net;
using log4net.Config;

namespace Jalbevio.Development.UIApplication
{
    /// <summary>
    /// Generic parameter which can be used for input or output.
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public class LocalDataReference<T> : IObjectServer,ILocalDataInterface where T : IComparable, IConvertible
    {
        /// <summary>
        /// Key used to read and write this value through the local data server.
        /// </summary>
        private string _dataId;
        private ILocalDataServer _lds;
        private LocalDataGroup _ldg;
        private bool _needsUpdate;
        private string _defaultValue;
        private T _workingCopy;

        private static readonly ILog log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        public LocalDataReference()
        {
            this._lds = null;

            // This form has no server, so Refresh and Update do nothing and only the in-memory
            // working copy is used.
            this._workingCopy = default(T);
        }

        public LocalDataReference(LocalDataGroup dataGroup, string dataId, string defaultValue)
        {
            this._dataId = dataId;
            this._ldg = dataGroup;
            this._lds = dataGroup._lds;
            this._defaultValue = defaultValue;

            // Add reference for update and/or shutdown write-out.
            dataGroup.AddDataReference(this);

            // Get current hardware value
            this._lds.ReadDataElement(this);

            // Use it if it's valid String, else write configured default value to hw
            if (this.StringValue.Equals(this._defaultValue))
            {
                this._lds.WriteDataElement(this);
            }
        }

        public string DataID
        {
            get
            {
                return this._dataId;
            }
        }

        public string DefaultValue
        {
            get
            {
                return this._defaultValue;
            }
        }

        public bool NeedsUpdate
        {
            get
            {
                return this._needsUpdate;
            }
        }

        /// <summary>
        /// update local running point from value in dispenser
        /// </summary>
        public void Refresh()
        {
            if (this._lds != null)
            {
                this._lds.ReadDataElement(this);
                this._needsUpdate = false;
            }
        }

        /// <summary>
        /// update dispenser value from working copy
        /// </summary>
        /// <param name="forceUpdate">force update</param>
        public void Update(bool forceUpdate)
        {
            if (this._lds != null)
            {
                // Writes only after a WriteValue since the last sync, unless forced; a forced
                // write sends the working copy even if it is unchanged.
                if (this._needsUpdate || forceUpdate)
                {
                    this._lds.WriteDataElement(this);
                    this._needsUpdate = false;
                }
            }
        }
        public void Update()
        {
            this.Update(false);
        }

        /// <summary>
        /// Our interface to external consumers.
        /// </summary>
        /// <param name="value">value to be written</param>
        public void WriteValue(T value)
        {
            // Only the working copy changes here; hardware is untouched until Update.
            this._workingCopy = value;
            this._needsUpdate = true;
        }

        /// <summary>
        /// Our interface to external consumers.
        /// </summary>
        /// <returns value=""data value"></returns>
        public T ReadValue()
        {
            return this._workingCopy;
        }

        /// <summary>
        /// Read/write of the data as a string. Consumer of this stuff better know what their doing.
        /// </summary>
        public string StringValue
        {
            set
            {
                try
                {
                    Type t = typeof(string);
                    // A null working copy, which is the default for reference types, is treated as
                    // string.
                    if (_workingCopy != null) t = _workingCopy.GetType();

                    if (t == typeof(string))
                    {
                        this.DataObjectValue = value;
                    }
                    else if (t == typeof(int))
                    {
                        int v = Convert.ToInt32(value);
                        this.DataObjectValue = v;
                    }
                    else if (t == typeof(UInt32))
                    {
                        UInt32 v = Convert.ToUInt32(value);
                        this.DataObjectValue = v;
                    }
                    else if (t == typeof(Int16))
                    {
                        Int16 v = Convert.ToInt16(value);
                        this.DataObjectValue = v;
                    }
                    else if (t == typeof(UInt16))
                    {
                        UInt16 v = Convert.ToUInt16(value);
                        this.DataObjectValue = v;
                    }
                    else if (t == typeof(double))
                    {
                        double v = Convert.ToDouble(value);
                        this.DataObjectValue = v;
                    }
                    else if (t == typeof(bool))
                    {
                        bool v = Convert.ToBoolean(value);
                        this.DataObjectValue = v;
                    }
                    else
                    {
                        // Unsupported types and conversion failures are both logged and swallowed,
                        // so the working copy stays unchanged and no exception reaches the caller.
                        throw new Exception("LocalDataReference.StringValue does not support data type: " + t.ToString());
                    }
                }
                catch (Exception)
                {
                    log.Error("StringValue set failed (format issue?) dataID: " + DataID + " Value = '" + value + "'");
                }
                return;
            }

            get
            {
                // Throws NullReferenceException when the working copy is null.
                return this._workingCopy.ToString();
            }

        }

        /// <summary>
        /// Interface required by IObjectServer to support TaskQueue or RapInterface indirect writes.
        /// </summary>
        public object DataObjectValue
        {
            set
            {
                // The unbox cast requires the exact type T; for example, a boxed Int32 into a
                // UInt16 reference throws.
                T obj = (T)value;
                WriteValue(obj);
            }

            get
            {
                T obj = ReadValue();
                return obj;
            }
        }
    }
}
