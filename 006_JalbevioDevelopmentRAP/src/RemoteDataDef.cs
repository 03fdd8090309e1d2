/*
 * Describes one element of the remote target's data table and, being a TreeNode, can sit as a leaf
 * in the client's tree view. RemoteDataClient.LoadRemoteDefs builds one for each element
 * definition it reads and keeps the element's position in elementIndex for later indexed reads and
 * writes. The stringValue field caches the element's text. StringValue reads and writes that cache
 * through the owning RemoteDataClient, while LocalStringValue touches only the cache so batched
 * reads and writes can fill or drain it. The typed properties convert to and from that text.
 */
using System;
using System.Windows.Forms;

namespace Jalbevio.Development.RAP
{
    public class RemoteDataDef : TreeNode
    {
        /// <summary>
        /// Bit flags tested against the flags field; several can be set together, so flags of 6
        /// mean a persistent array.
        /// </summary>
        public const int DE_FLAGS_READ_ONLY = 1;
        public const int DE_FLAGS_PERSIST = 2;   // Tagged as persistent
        public const int DE_FLAGS_ARRAY = 4;   // Is an array

        /// <summary>
        /// IsInteger relies on INT8 through UINT32 being the contiguous codes 2 to 7, and IsReal
        /// relies on REAL and DOUBLE being 8 and 9.
        /// </summary>
        public const int DE_TYPE_BOOL = 1;
        public const int DE_TYPE_INT8 = 2;
        public const int DE_TYPE_UINT8 = 3;
        public const int DE_TYPE_INT16 = 4;
        public const int DE_TYPE_UINT16 = 5;
        public const int DE_TYPE_INT32 = 6;
        public const int DE_TYPE_UINT32 = 7;
        public const int DE_TYPE_REAL = 8;
        public const int DE_TYPE_DOUBLE = 9;
        public const int DE_TYPE_STRING = 10;
        public const int DE_TYPE_STRING_PTR = 11;
        public const int DE_TYPE_VOID_PTR = 12;

        public String id;
        public uint type;
        public uint flags;
        /// <summary>
        /// The constructor overwrites this default with the size reported by the target, and
        /// ArrayIndex clamps against it.
        /// </summary>
        public uint size = 1;
        /// <summary>
        /// This cache is filled by reads and by successful writes, where it is replaced with the
        /// text the target sends back. For elements in the async set,
        /// RemoteDataClient.AsyncMessageHandler also writes it.
        /// </summary>
        public String stringValue;
        public uint elementIndex;
        public uint arrayIndex;
        /// <summary>
        /// RemoteDataClient.SetupAsyncMessage sets and clears this flag; while it is true,
        /// StringValue serves the cache instead of reading the target.
        /// </summary>
        public bool isAsync;

        private RemoteDataClient dc;

        // ****************************************************************
        public RemoteDataDef(String id, uint type, uint flags, uint size, uint elementIndex, RemoteDataClient dc) : base(id) {
            this.id = id;
            this.type = type;
            this.flags = flags;
            this.elementIndex = elementIndex;
            this.size = size;
            this.dc = dc;
            this.stringValue = "";
            this.isAsync = false;
        }

        // ****************************************************************
        public String TypeString {
            get {
                switch (type) {
                    case DE_TYPE_BOOL: return "BOOL";
                    case DE_TYPE_INT8: return "INT8";
                    case DE_TYPE_UINT8: return "UINT8";
                    case DE_TYPE_INT16: return "INT16";
                    case DE_TYPE_UINT16: return "UINT16";
                    case DE_TYPE_INT32: return "INT32";
                    case DE_TYPE_UINT32: return "UINT32";
                    case DE_TYPE_REAL: return "REAL";
                    case DE_TYPE_DOUBLE: return "DOUBLE";
                    case DE_TYPE_STRING: return "TEXT";
                    case DE_TYPE_STRING_PTR: return "TPTR";
                    case DE_TYPE_VOID_PTR: return "VPTR";
                }
                // Unknown codes still get a label; type 42, for example, gives "42:UNKNOWN".
                return type.ToString() + ":UNKNOWN";
            }
        }
        // ****************************************************************
        public bool IsPersistent {
            get {
                return ((flags & DE_FLAGS_PERSIST) != 0);
            }
        }
        // ****************************************************************
        public bool IsReadOnly {
            get {
                return ((flags & DE_FLAGS_READ_ONLY) != 0);
            }
        }
        // ****************************************************************
        public bool IsArray {
            get {
                return ((flags & DE_FLAGS_ARRAY) != 0);
            }
        }
        // ****************************************************************
        public bool IsAsync {
            get {
                return isAsync;
            }
        }
        // ****************************************************************
        public String Id {
            get {
                return id;
            }
        }
        public uint Size {
            get {
                return size;
            }
        }

        // ****************************************************************
        public uint ElementIndex {
            get {
                return elementIndex;
            }
        }
        // ****************************************************************
        public uint ArrayIndex {
            set {
                // Out-of-range indexes are clamped rather than rejected; with size 8, setting 12
                // stores 7.
                if (value < size) {
                    arrayIndex = value;
                }
                else {
                    arrayIndex = size - 1;
                }
            }
            get {
                return arrayIndex;
            }
        }
        // ****************************************************************
        public void Refresh() {
            // force a refresh from the remote..
            if (isAsync) {
                // An empty cache counts as unread even for async elements, so the next StringValue
                // get fetches from the target. Non-async elements are read on every get anyway.
                stringValue = "";
            }
        }

        // ****************************************************************
        public String StringValue {
            get {
                // don't bother querying the remote system if we're being updated Asynchronously..
                if ((!isAsync) || (stringValue.Equals(""))) {
                    uint status;
                    // ReadDataElement stores the fetched text in stringValue on success; any
                    // nonzero status becomes a RapException.
                    if ((status = dc.ReadDataElement(this)) != 0) {
                        throw new RapException("RemoteData.StringValue failed to read error: " + status + " Data id: " + Id);
                    }
                }
                return stringValue;
            }
            set {
                // set the local copy
                stringValue = value;

                // Update the remote system
                uint status;
                // The cache is set first because WriteDataElement sends stringValue. On success
                // the cache is replaced with the text the target reports back. A failed write
                // leaves the unsent text in the cache and throws.
                if ((status = dc.WriteDataElement(this)) != 0) {
                    throw new RapException("RemoteData.StringValue failed to write error: " + status + " Data id: " + Id);
                }
            }
        }

        // ****************************************************************
        public String LocalStringValue {
            // Used by batched reads and writes, which move many elements in one message and then
            // fill or drain this cache.
            set {
                // update ONLY the local copy if the pValue, with no updates to the remote..
                stringValue = value;
            }
            get {
                return stringValue;
            }
        }

        // ****************************************************************
        // returns true if this is an integer type..
        public bool IsInteger {
            get {
                // True for codes 2 through 7; BOOL and the real, string and pointer types are
                // excluded.
                return ((type >= DE_TYPE_INT8) && (type <= DE_TYPE_UINT32));
            }

        }

        // ****************************************************************
        public bool IsReal {
            get {
                return ((type == DE_TYPE_REAL) || (type == DE_TYPE_DOUBLE));
            }
        }
        // ****************************************************************
        public bool IsBoolean {
            get {
                return (type == DE_TYPE_BOOL);
            }
        }

        // ****************************************************************
        public bool IsString {
            get {
                // Only TEXT counts, so TPTR elements return false; WriteDataElement passes this
                // flag to the client's set calls.
                return (type == DE_TYPE_STRING);
            }
        }
        // ****************************************************************
        public int IntegerValue {
            get {
                // The typed getters read through StringValue, so each can hit the target, and
                // Convert throws on text that is not a number in range.
                return System.Convert.ToInt32(StringValue);
            }
            set {
                StringValue = value.ToString();
            }
        }

        // ****************************************************************
        public uint UnsignedValue {
            get {
                return System.Convert.ToUInt32(StringValue);
            }
            set {
                StringValue = value.ToString();
            }
        }

        // ****************************************************************
        public double RealValue {
            get {
                return System.Convert.ToDouble(StringValue);
            }
            set {
                StringValue = value.ToString();
            }
        }
        // ****************************************************************
        public bool BooleanValue {
            get {
                // This is a case-sensitive match against the target's "TRUE", so any other text,
                // including "True", yields false.
                return (StringValue.Equals("TRUE"));
            }
            set {
                // Sends the uppercase words the target expects, going through StringValue so the
                // write happens immediately.
                if (value)
                    StringValue = "TRUE";
                else
                    StringValue = "FALSE";
            }
        }
    }
}
