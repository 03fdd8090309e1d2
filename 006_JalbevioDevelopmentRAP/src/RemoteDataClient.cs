using System;
using System.Collections;
using System.Windows.Forms;
using System.Data;
using System.IO;

namespace Jalbevio.Development.RAP
{
    /// <summary>
    /// Loads the device's value definitions and carries out reads, writes, async updates and saving
    /// or restoring settings over one ClientConnection.
    /// </summary>
    public class RemoteDataClient
    {
        /// <summary>
        /// Batch size for ReadDataElements and WriteDataElements; longer lists are sent in chunks
        /// of this many.
        /// </summary>
        private const int MAX_MULTI_READ_WRITE = 10;   // max number of elements for MultiRead and MultiWrite Methods

        private ClientConnection connection;
        private TreeNode rootNode;
        private Hashtable elementTable;
        private ArrayList elementList;

        private String lastVersionStr = "";

        private RemoteDataDef[] asyncDefs;
        private AsyncMsgReceived _asyncMsgReceived;

        private uint elementCount;
        private uint maxMsgLen;
        private uint maxFieldCount;
        private uint majorRev;
        private uint minorRev;
        private uint methodCount;
        private uint elementsProcessed;
        private uint totalElements;
        private bool loadedDefsOK;   // Whether the remote defs were retrieved from target ok
        private String version = "";

        // ***************************************************************
        public RemoteDataClient(ClientConnection connection, TreeNode rootNode) {
            this.connection = connection;
            this.rootNode = rootNode;
            elementTable = new Hashtable();
            elementList = new ArrayList();

            // The handler stays subscribed for the life of the connection; messages are ignored
            // until SetupAsyncMessage succeeds.
            connection.asyncMessageHandler += new AsyncMessageHandler(AsyncMessageHandler);
        }

        // ***************************************************************
        public RemoteDataClient(ClientConnection connection) : this(connection, null) {
        }

        // ***************************************************************
        public ClientConnection GetConnection() {
            return connection;
        }

        // ***************************************************************
        // Handle an incoming Async Message form the target.
        // We need to unpack the message and copy the new values in any RDDs which
        // are defined as Async.  We also call any subscriber to the Async Message
        // which informs the UI that new results have been received.
        public void AsyncMessageHandler(byte[] data, int length) {
            // ignore messages if we don't have the asyncDefs set up
            if (asyncDefs != null) {
                int asyncCount = asyncDefs.Length;
                // The parsed reply starts with the local id and the element count before the
                // values, so two extra slots are needed; for 3 async defs, 5 strings are parsed
                // and values sit at 2..4.
                String[] parsedStrings = new String[asyncCount + 2];  // allow two extra elements beyond those supplied to the target
                // A reply that does not parse leaves every async value unchanged and raises no
                // notification.
                if (connection.ParseResponse(data, ref parsedStrings, (uint)(asyncCount + 2)) == 0) {
                    for (int i = 0; i < asyncCount; i++) {
                        // parsedString is offset past the LocalID and element count from the message
                        // so we need to add two to get to the first data string..
                        asyncDefs[i].stringValue = parsedStrings[i + 2];
                    }
                    // now notify anyone that's interested in this event..
                    if (_asyncMsgReceived != null)
                        _asyncMsgReceived();
                }
            }
        }

        // ***************************************************************
        // Set up an Async Message to the target with the RemoteDataDefs supplied.
        // Whenever target data matching the RDDs is changed, the client is notified via
        // string packets which are handled by the call back to our local AsyncMessageHandler
        // ***************************************************************
        public bool SetupAsyncMessage(RemoteDataDef[] asyncDefs, AsyncMsgReceived msgReceivedCallback) {
            // We need to clare any data defs we may have set up before hand..
            int i;
            RemoteDataDef rdd;
            // Every definition loses its async mark first, so values from an earlier setup go back
            // to being read remotely.
            for (i = 0; i < elementList.Count; i++) {
                rdd = (RemoteDataDef)elementList[i];
                rdd.isAsync = false;
            }

            // Dropped before the remote call, so async messages received meanwhile, or after a
            // failed setup, are ignored.
            this.asyncDefs = null;
            int asyncCount = asyncDefs.Length;
            uint[] elementIndexes = new uint[asyncCount];
            for (i = 0; i < asyncDefs.Length; i++) {
                elementIndexes[i] = asyncDefs[i].elementIndex;
            }
            uint stat = connection.SetupAsyncMessage(elementIndexes);
            if (stat == 0) {
                // The callback and the async marks are only installed once the target accepts the
                // list; on failure nothing is left marked as async.
                this._asyncMsgReceived = msgReceivedCallback;
                this.asyncDefs = asyncDefs;
                for (int j = 0; j < asyncDefs.Length; j++) {
                    asyncDefs[j].isAsync = true;
                }
            }
            return (stat == 0);
        }

        // ***********************************************************************
        // Clear out any async message
        // ***********************************************************************
        public bool ClearAsyncMessage() {
            // An empty list asks the target to stop async messages and also clears all local async
            // marks.
            RemoteDataDef[] rdd = new RemoteDataDef[0];
            return SetupAsyncMessage(rdd, null);
        }

        // ***********************************************************************
        // Clear the tree display
        // ***********************************************************************
        private void ClearRootNode() {
            if (rootNode != null) {
                // The count result is thrown away; the call is only made before Clear.
                rootNode.GetNodeCount(false);  // iterate through a count just to make sure its ok before clear..
                TreeNodeCollection tnc = rootNode.Nodes;
                tnc.Clear();
            }
        }
        //*************************************************************************
        // Return the last version string retrieved from the server..  Used
        // to skip reloading of RDD elements if supported by the server..
        //*************************************************************************
        public String GetLastVersionStr() {
            return lastVersionStr;
        }

        //*************************************************************************
        // Read the remote version elment and return its string
        //*************************************************************************
        public String GetVersionStr() {
            version = "";
            connection.GetElementValueStringById("ver", ref version);
            return version;
        }
        //**************************************************************************
        // Load all the Remote Data Definitions from the target..
        //**************************************************************************
        public bool LoadRemoteDefs(bool forceReload) {
            bool rStatus = false;

            if (connection.GetElementCount(ref majorRev, ref minorRev, ref maxMsgLen, ref maxFieldCount, ref elementCount, ref methodCount) == 0) {
                // Reloads when forced, after an earlier incomplete load, when no version was
                // recorded, or when the device's "ver" value differs from the one recorded.
                if (forceReload || (!loadedDefsOK) || GetLastVersionStr().Equals("") || !GetLastVersionStr().Equals(GetVersionStr())) {
                    ClearRootNode();
                    elementTable.Clear();
                    elementList.Clear();
                    elementsProcessed = 0;                // for display to the user
                    totalElements = elementCount;
                    // Cleared before the loop and set again only when a "ver" element is met, so a
                    // device without one will always reload.
                    lastVersionStr = "";                  // must load str before proper test
                    loadedDefsOK = false;
                    for (uint fCount = 0; fCount < elementCount; fCount++) {
                        String id = "";
                        uint type = 0;
                        uint flags = 0;
                        uint size = 0;
                        if (connection.GetElementDef(fCount, ref id, ref type, ref flags, ref size) != 0) {
                            // Stopping early leaves elementsProcessed below elementCount, so the
                            // load is reported as failed and the next call reloads.
                            break;             // no need to continue
                        }
                        RemoteDataDef rdd = new RemoteDataDef(id, type, flags, size, fCount, this);
                        // retrieve the current value of the version parameter
                        if (id.Equals("ver")) {
                            ReadDataElement(rdd);
                            lastVersionStr = rdd.stringValue;
                        }
                        // A repeated id keeps its first definition only; because it is not
                        // counted, the load is reported as failed.
                        if (!elementTable.ContainsKey(id)) {
                            elementTable.Add(id, rdd);
                            elementList.Add(rdd);
                            if (rootNode != null) {
                                AddNode(rootNode, id, rdd);
                            }
                            elementsProcessed++;      // for display to user
                        }
                    }
                    // make sure all the defs were loaded and added to the tree..
                    if (elementsProcessed == elementCount) {
                        loadedDefsOK = true;
                        rStatus = true;
                    }
                }
                else {
                    // Definitions already match the device's version, so nothing is reloaded and
                    // this counts as success.
                    rStatus = true;  // It didn't fail, but it was already in the elemementTable..
                }
            }
            return rStatus;
        }

        //**************************************************************************
        // Return the number of remote data elements currently defined 
        //**************************************************************************
        public uint FlaggedElementCount(uint flags) {
            uint count = 0;
            for (int i = 0; i < DataDefCount; i++) {
                RemoteDataDef rdd = GetDataDefByIndex(i);
                // Counts definitions having any of the given bits; a zero mask counts none.
                if ((rdd.flags & flags) != 0)
                    count++;
            }
            return count;
        }

        // ************************************************************************
        // Save the persistent RemoteDataElements to the file system
        // ************************************************************************
        public bool SaveConfiguration(String filePath, uint flags) {
            bool retVal = false;
            // Opened outside the try, so a bad path throws out of the method instead of returning
            // false.
            StreamWriter sw = new StreamWriter(filePath);
            // Get the total number of persistent RemoteDataElements
            totalElements = FlaggedElementCount(flags);
            elementsProcessed = 0;
            try {
                for (int i = 0; i < DataDefCount; i++) {
                    RemoteDataDef rdd = GetDataDefByIndex(i);
                    // A zero mask saves every definition.
                    if (((rdd.flags & flags) != 0)||(flags == 0)) {
                        if (rdd.IsArray) {
                            for (uint index = 0; index < rdd.Size; index++) {
                                // Each element is read from the remote in turn; one line per
                                // element, e.g. "gain[2]=5".
                                rdd.ArrayIndex = index;
                                string line = rdd.id + "[" + index.ToString() + "]=" + rdd.StringValue;
                                sw.WriteLine(line);
                            }
                        }
                        else {
                            string line = rdd.id + "=" + rdd.StringValue;
                            sw.WriteLine(line);
                        }
                        elementsProcessed++;
                    }
                }
                retVal = true;
            }
            catch (Exception) {
            }
            // Not reached if WriteLine or Close throws outside the catch; the writer is only
            // closed on the paths shown.
            sw.Close();
            return retVal;
        }

        // ************************************************************************
        // Restore the persistent RemoteDataElements from the file system
        // ************************************************************************
        public bool RestoreConfiguration(String filePath) {
            bool retVal = false;
            StreamReader sr = new StreamReader(filePath);
            // Get the total number of persistent RemoteDataElements
            totalElements = FlaggedElementCount(RemoteDataDef.DE_FLAGS_PERSIST);
            elementsProcessed = 0;
            try {
                while (!sr.EndOfStream) {
                    string line = sr.ReadLine();
                    // Lines with no '=' or more than one are skipped, so a value that itself
                    // contains '=' is never restored.
                    string[] vals = line.Split(new char[] { '=' });
                    if (vals.Length == 2) {
                        if (vals[0].Contains("[")) {
                            // we have an array..
                            int n = vals[0].IndexOf("[");
                            string idStr = vals[0].Substring(0, n);
                            // Takes the text between '[' and the last character, assuming the name
                            // ends in ']'; "gain[12]" gives "12".
                            string indexStr = vals[0].Substring(n + 1,(vals[0].Length - (n + 2)));
                            RemoteDataDef rdd = GetDataDef(idStr);
                            // Unknown ids and read-only definitions are skipped silently.
                            if ((rdd != null) && (!rdd.IsReadOnly)) {
                                rdd.ArrayIndex = Convert.ToUInt32(indexStr);
                                rdd.StringValue = vals[1];
                                // Progress counts each array once, on its element 0, to match the
                                // per-definition total from FlaggedElementCount.
                                if (rdd.ArrayIndex == 0) {
                                    elementsProcessed++;
                                }
                        }
                        }
                        else {
                            RemoteDataDef rdd = GetDataDef(vals[0]);
                            if ((rdd != null) && (!rdd.IsReadOnly)) {
                                rdd.StringValue = vals[1];
                                elementsProcessed++;
                            }
                        }
                    }
                }
                retVal = true;
            }
            catch (Exception) {
            }
            sr.Close();
            return retVal;
        }


        public double PercentProcessed() {
            double retVal = 0;
            if (totalElements > 0)
                retVal = ((((double)elementsProcessed) / ((double)totalElements)) * 100.0);
            return retVal;
        }

        //**************************************************************************
        // Read the current value of a Remote Data Element..
        //**************************************************************************
        public uint ReadDataElement(RemoteDataDef rdd) {
            // 201 is returned for a null definition; any other value comes from the connection.
            uint status = 201;
            if (rdd != null) {
                String valueString = "";
                if (rdd.IsArray) {
                    status = connection.GetArrayValueStringByIndex(rdd.ElementIndex, rdd.ArrayIndex, ref valueString);
                }
                else {
                    status = connection.GetElementValueStringByIndex(rdd.elementIndex, ref valueString);
                }
                if (status == 0) {
                    rdd.stringValue = valueString;
                }
            }
            return status;
        }

        // ***************************************************************
        // Optimized read of multiple elements at once
        public uint ReadDataElements(RemoteDataDef[] rdds, int count) {
            uint[] elements = new uint[MAX_MULTI_READ_WRITE];
            String[] valueStrings = new String[MAX_MULTI_READ_WRITE];
            uint elementIndex = 0;
            int i, j;
            uint status = 0;
            for (i = 0, j = 0; i < count; i++) {
                elements[elementIndex] = rdds[i].ElementIndex;
                elementIndex++;
                if (elementIndex == MAX_MULTI_READ_WRITE) {
                    status = connection.GetExtendedValueStringsByIndex(elementIndex, elements, ref valueStrings);
                    elementIndex = 0;
                    if (status != 0)
                        break;
                    for (int k = 0; k < MAX_MULTI_READ_WRITE; k++) {
                        // j runs separately from i so each reply lands on the definition it was
                        // requested for.
                        rdds[j++].LocalStringValue = valueStrings[k];
                    }
                }
            }
            // get the left overs.. >= 1 done outside the loop
            if (elementIndex > 0) {
                status = connection.GetExtendedValueStringsByIndex(elementIndex, elements, ref valueStrings);
                if (status == 0) {
                    for (int k = 0; k < elementIndex; k++) {
                        rdds[j++].LocalStringValue = valueStrings[k];
                    }
                }
            }
            return status;
        }

        //**************************************************************************
        // Write a Remote Data Element..
        //**************************************************************************
        public uint WriteDataElement(RemoteDataDef rdd) {
            uint status = 201;  // invalid parameter by default..
            if (rdd != null) {
                String valueString = rdd.stringValue;
                String newString = "";
                if (rdd.IsArray) {
                    // The connection may hand back a normalised value in newString, and only that
                    // is stored locally on success.
                    status = connection.SetArrayValueStringByIndex(rdd.ElementIndex, rdd.ArrayIndex, ref valueString, ref newString, rdd.IsString);
                }
                else {
                    status = connection.SetElementValueStringByIndex(rdd.elementIndex, ref valueString, ref newString, rdd.IsString);
                }
                if (status == 0) {
                    rdd.stringValue = newString;
                }
            }
            return status;
        }

        //**************************************************************************
        // Optimized write of multiple elements at once..
        //**************************************************************************
        public uint WriteDataElements(RemoteDataDef[] rdds, int count) {
            uint[] elements = new uint[MAX_MULTI_READ_WRITE];
            String[] valueStrings = new String[MAX_MULTI_READ_WRITE];
            uint elementIndex = 0;
            uint status = 0;
            for (int i = 0; i < count; i++) {
                elements[elementIndex] = rdds[i].ElementIndex;
                if (rdds[i].IsBoolean) {
                    // target expects TRUE or FALSE
                    if (rdds[i].LocalStringValue.Equals("True")) {
                        valueStrings[elementIndex] = "TRUE";
                    }
                    else {
                        valueStrings[elementIndex] = "FALSE";
                    }
                }
                else {
                    valueStrings[elementIndex] = rdds[i].LocalStringValue;
                }
                elementIndex++;
                if (elementIndex == MAX_MULTI_READ_WRITE) {
                    // A failed batch stops the loop, and the leftover check below then sees
                    // elementIndex 0, so the failed status is returned.
                    status = connection.SetExtendedValueStringsByIndex(elementIndex, elements, valueStrings, false);
                    elementIndex = 0;
                    if (status != 0)
                        break;
                }
            }
            if (elementIndex > 0) {
                status = connection.SetExtendedValueStringsByIndex(elementIndex, elements, valueStrings, false);
            }
            return status;
        }

        //**************************************************************************
        // Write up to a byte boundry worth of remote data items into an array value
        // starting at the supplied arrayIndex..
        //**************************************************************************
        public uint WriteMultipleArrayElementValues(RemoteDataDef rdd, uint arrayIndex, String[] values) {
            if (rdd == null) {
                return 201;  // error invalid parameters..
            }
            return connection.SetMultiArrayValueStringByIndex(rdd.ElementIndex, arrayIndex, values, false);
        }

        //**************************************************************************
        // Retrieves a RemoteDataDef by id..
        //**************************************************************************
        public RemoteDataDef GetDataDef(String id) {
            RemoteDataDef rdd = (RemoteDataDef)elementTable[id];
            return rdd;
        }
        // ****************************************************************
        public int DataDefCount {
            get {
                return elementTable.Count;
            }
        }
        // ****************************************************************
        public RemoteDataDef GetDataDefByIndex(int index) {
            RemoteDataDef rp = null;
            if ((index >= 0) && (index < DataDefCount)) {
                rp = (RemoteDataDef)elementList[index];
            }
            return rp;
        }
        // ****************************************************************
        public void AddNode(TreeNode root, String id, RemoteDataDef rdd) {
            int index;
            bool foundIt = false;
            // Each dot starts a new level, for example "motor.speed" goes under a "motor" node. A
            // leading dot gives index 0 and the whole id is kept as a leaf.
            if ((index = id.IndexOf(".")) > 0) {
                // there's more tree to follow..
                String subId = id.Substring(0, index);
                String tailId = id.Substring(index + 1);
                // An existing branch with the same text is reused, so ids sharing a prefix are put
                // under one node.
                foreach (TreeNode child in root.Nodes) {
                    if (child.Text.Equals(subId)) {
                        AddNode(child, tailId, rdd);
                        foundIt = true;
                        break;
                    }
                }

                if (!foundIt) {
                    TreeNode newNode = new TreeNode(subId);
                    root.Nodes.Add(newNode);
                    AddNode(newNode, tailId, rdd);
                }
            }
            else {
                // add the leaf RemoteData object..
                rdd.Text = id;
                root.Nodes.Add(rdd);
            }
        }

        //*************************************************************************
        // Lookup a remote data element by id and retrieve its string representation..
        //*************************************************************************
        public String GetElementValueString(String id) {
            String retVal = "";
            RemoteDataDef rdd = GetDataDef(id);
            // Checks id, not rdd, so an unknown id reaches ReadDataElement with null, gets 201 and
            // yields an empty string.
            if ((id != null) && (ReadDataElement(rdd) == 0)) {
                retVal = rdd.stringValue;
            }
            return retVal;
        }

        //**************************************************************************
        // Sets a remote data element by id and updates the local GUI display..
        // note:  Doesn't directly modify any visual elements so the GUI should handle
        //        any updating of the display..
        //***************************************************************************
        public uint SetElementValueString(String id, String valueString) {
            uint retVal = 201;
            RemoteDataDef rdd = GetDataDef(id);
            if (rdd != null) {
                // The new text is placed locally before the write and stays there even when the
                // write fails.
                rdd.stringValue = valueString;
                retVal = WriteDataElement(rdd);
            }
            return retVal;
        }

        //***************************************************************************
        // count all the remote data elements beginning with the supplied string
        //***************************************************************************
        public uint GetNumberOfElementsWithPrefix(String prefix) {
            uint foundCount = 0;
            for (int i = 0; i < DataDefCount; i++) {
                RemoteDataDef rdd = (RemoteDataDef)elementList[i];
                // Counting keeps the load order, matching how GetNth... functions walk the list.
                if (rdd.Id.StartsWith(prefix))
                    foundCount++;
            }
            return foundCount;
        }

        //***************************************************************************
        // Retrieve the nth RemoteDataElement begining with the supplied string..
        //***************************************************************************
        public String GetNthElementIdWithPrefix(String prefix, uint number) {
            uint foundCount = 0;
            for (int i = 0; i < DataDefCount; i++) {
                RemoteDataDef rdd = (RemoteDataDef)elementList[i];
                if (rdd.Id.StartsWith(prefix)) {
                    foundCount++;
                    if (foundCount == number)
                        return rdd.Id;
                }
            }
            return "";
        }
        //***************************************************************************
        // Retrieve the nth RemoteDataElement begining with the supplied string..
        //***************************************************************************
        public RemoteDataDef GetNthElementDefWithPrefix(String prefix, uint number) {
            uint foundCount = 0;
            for (int i = 0; i < DataDefCount; i++) {
                RemoteDataDef rdd = (RemoteDataDef)elementList[i];
                if (rdd.Id.StartsWith(prefix)) {
                    if (foundCount == number) {
                        return rdd;
                    }
                    foundCount++;
                }
            }
            return null;
        }

        // ************************************************************************
        // Create a data table which contains parameters from the Remote
        // Data Table beginning with a specific prefix..
        // Useful for bundling up a number of parameters for a specific method
        // into a dataTable for the user to update and then pass to the 
        // method update proceedure..
        // ************************************************************************
        public DataTable BuildParmsTable(String prefix) {
            DataTable dt = new DataTable();
            DataColumn dc;
            dc = dt.Columns.Add("ID", typeof(String));
            dc.ReadOnly = true;
            dc = dt.Columns.Add("Type", typeof(String));
            dc.ReadOnly = true;
            dc = dt.Columns.Add("Cur Value", typeof(String));
            dc = dt.Columns.Add("New Value", typeof(String));
            uint count = GetNumberOfElementsWithPrefix(prefix);
            for (uint elementIndex = 0; elementIndex < count; elementIndex++) {
                RemoteDataDef rdd = GetNthElementDefWithPrefix(prefix, elementIndex);
                if ((rdd != null) && (ReadDataElement(rdd) == 0)) {
                    String id = rdd.id;
                    String type = rdd.TypeString;
                    String curValueString = rdd.StringValue;
                    dt.Rows.Add(new Object[] { id, type, curValueString, "" });
                }
            }
            return dt;
        }

        // ************************************************************************
        // Update any rows in the data table that have updated values..
        // retrieve the actual state back and them update the row that was blank..
        // ************************************************************************
        public void WriteDataTable(DataTable table) {
            String id;
            String Value;
            foreach (DataRow dr in table.Rows) {
                id = dr["ID"].ToString();
                Value = dr["New Value"].ToString();
                // Only rows where New Value has text are written; after writing, the value is read
                // back so Cur Value shows what the device holds.
                if (Value.Length > 0) {
                    SetElementValueString(id, Value);
                    dr["Cur Value"] = GetElementValueString(id);
                    dr["New Value"] = "";
                }
            }
        }

        // ************************************************************************
        // Refresh the current values of all rows in the data table..
        // ************************************************************************
        public void RefreshDataTable(DataTable table) {
            String id;
            foreach (DataRow dr in table.Rows) {
                id = dr["ID"].ToString();
                dr["Cur Value"] = GetElementValueString(id);
            }
        }

    }
}
