using System;
using System.IO;
using System.IO.Ports;
using System.Text;
using System.Threading;
using InTheHand.Net.Sockets;
using InTheHand.Net.Bluetooth;
using System.Linq;

namespace Jalbevio.Development.RAP
{
    // <Summary>
    // Base Jalbevio Analytical Protocol exception.
    // </Summary>
    [Serializable()]
    public class RapException : Exception
    {
        public const int NO_STATUS_CODE = -1;
        public const string NO_RESP_STRING = "";

        private int _statusCode = NO_STATUS_CODE;
        private string _responseStr = NO_RESP_STRING;

        // <Summary>
        // Default RAP exception constructor.
        // </Summary>
        public RapException()
        { }

        // <Summary>
        // RAP exception constructor.
        // </Summary>
        // <params name="message">The message string.</params>
        public RapException(string message) : base(message)
        { }

        // <Summary>
        // RAP exception constructor.
        // </Summary>
        // <params name="message">The message string.</params>
        // <params name="statusCode">The message exception status code.</params>
        public RapException(string message, uint statusCode) : base(message)
        {
            // The unsigned status is stored as int, so values above int.MaxValue become negative.
            _statusCode = (int)statusCode;
        }

        // <Summary>
        // RAP exception constructor.
        // </Summary>
        // <params name="message">The message string.</params>
        // <params name="statusCode">The message exception status code.</params>
        // <params name="responseStr">The message response string.</params>
        public RapException(string message, uint statusCode, string responseStr) : base(message)
        {
            _statusCode = (int)statusCode;
            _responseStr = responseStr;
        }

        public int StatusCode
        {
            get { return _statusCode; }
        }

        public string ResponseStr
        {
            get { return _responseStr; }
        }
    }

    public class ClientConnection
    {
        /// <summary>
        /// Created signalled, so the first transaction proceeds immediately.
        /// </summary>
        static EventWaitHandle waitAccess = new AutoResetEvent(true);
        /// <summary>
        /// Created unsignalled. It is set by the state machine or CancelWait to end a transaction's
        /// wait.
        /// </summary>
        static EventWaitHandle waitComplete = new AutoResetEvent(false);

        // Event types
        const int TIMER_EVENT = 0;
        const int CONNECT_EVENT = 1;
        const int DISCONNECT_EVENT = 2;
        const int PROCESS_COMMAND_EVENT = 3;
        const int RECV_PACKET_EVENT = 4;
        const int MAX_EVENT = 4;

        // Message IDs
        public const char _COMMAND_ID = 'C';
        public const char _REPLY_ID = 'R';
        public const char _ASYNC_ID = 'A';

        // Command codes
        public const string CMD_PING = "PG";
        public const string CMD_GETMODE = "PM";
        public const string CMD_REMOTE = "XR";
        public const string CMD_SCREENDUMP = "XD";
        public const string CMD_QUERY_ELEMENT_COUNT = "QC";
        public const string CMD_QUERY_ELEMENT_ID = "QI";
        public const string CMD_QUERY_ELEMENT_TYPE = "QT";
        public const string CMD_GET_ELEMENT_DATA = "GD";
        public const string CMD_SET_ELEMENT_DATA = "SD";
        public const string CMD_GET_EXTENDED_ELEMENT_DATA = "GX";
        public const string CMD_SET_EXTENDED_ELEMENT_DATA = "SX";
        public const string CMD_GET_ELEMENT_INDEXED_DATA = "GI";
        public const string CMD_SET_ELEMENT_INDEXED_DATA = "SI";
        public const string CMD_SETUP_ASYNC = "SA";
        public const string CMD_SET_MULTI_DIRECT = "SM";
        public const string CMD_QUERY_METHOD_INFO = "QM";
        public const string CMD_INVOKE_METHOD = "IM";

        // Messages sent by the device (hosts)
        public const string _ASYNC_SYSTEM_LOG = "SL";
        public const string _ASYNC_TRACE_LOG = "TL";
        public const string _ASYNC_DATA_LOG = "AL";

        // Communications states
        const int DISCONNECT_STATE = 0;
        const int FIRST_IDLE_STATE = 1;
        const int FIRST_WAIT_RESPONSE_STATE = 2;
        const int IDLE_STATE = 3;
        const int WAIT_RESPONSE_STATE = 4;

        // RAP command transaction status codes
        public const int ERR_OK = 0;
        public const int ERR_NO_REPLY = 100;
        public const int ERR_OFFLINE = 101;
        public const int ERR_BAD_FIELD_COUNT = 102;
        public const int ERR_BAD_FIELD_FORMAT = 103;
        public const int ERR_INVALID_RESPONSE = 104;
        public const int ERR_TOO_MANY_ITEMS = 200;
        public const int ERR_INVALID_ELEMENT = 201;

        // RAP command return code values
        public const int ERR_BAD_PARM_COUNT = 1;
        public const int ERR_BAD_ID = 2;
        public const int ERR_BAD_PARM = 3;
        public const int ERR_QUERY_FAILED = 4;
        public const int ERR_READ_FAILED = 5;
        public const int ERR_WRITE_FAILED = 6;
        public const int ERR_BAD_INDEX = 7;
        public const int ERR_INVALID_CMD = 8;
        public const int ERR_RET_VAL_FMT = 9;
        public const int ERR_METHOD_FAILED = 10;
        public const int ERR_FILE_NOT_FOUND = 11;
        public const int ERR_INCOMPATIBLE = 12;
        public const int ERR_NOT_IN_REMOTE = 13;
        public const int ERR_BAD_RC_FORMAT = 99;

        // Other constants
        const long TIMER_INTERVAL_MS = 50;      // Periodic wakeup interval in milliseconds
        const int ARRAY_WRITE_FIELDS = 5;       // Fixed fields in a element array write command
        const uint MAX_RETRIES = 1;             // Number of retries on no response
        const uint REPLY_DELAY_MS = 3000;       // Waiting time with no response before declaring lost
        
        int commState;
        public uint majorRev;
        public uint minorRev;
        public uint maxMsgLen = 64;
        public uint maxNumFields = 10;
        public bool enableChecksum = true;

        // Private objects
        RemoteDataLink dataLink;	
        TimerCallback timerCallback;        
        MsgBuilder msgBuilder;
        public AsyncMessageHandler asyncMessageHandler;
        Timer _timer;        
        public uint commandTransactions;    
        int receiveCounter;                 
        int maxReceiveLength;               
        int maxTransmitLength;

        // Processing thread variables
        object _repMsgLocker;
        uint messageNumber;                 
        byte[] currentCommandMsg;           
        uint replyStatus;               
        byte[] currentReplyMsg;             
        long waitDelay;
        uint availRetries;
        // <summary>
        // Event class used for the event queue.
        // </summary>
        class CommEvent
        {
            public uint eventCode;
            public object eventObject;

            // <summary>
            // Comm event constructor.
            // </summary>
            // <params name="eventCode">The event code.</params>
            // <params name="eventObject">The event object.</params>
            public CommEvent(uint eventCode, object eventObject)
            {
                if (eventCode > MAX_EVENT)
                {
                    throw new Exception("CommEvent constuctor: Invalid event code: " +
                                         eventCode.ToString());
                }
                this.eventCode = eventCode;
                this.eventObject = eventObject;
            }

            // <summary>
            // Comm event constructor.
            // </summary>
            // <params name="eventCode">The event code.</params>
            public CommEvent(uint eventCode) : this(eventCode, null)
            { }

        }   // end class CommEvent

        #region Constructors

        // <summary>
        // Initializes a new instance of the RemoteDateLink used to communicate with RAP devices
        // </summary>        
        public ClientConnection(RemoteDataLink dataLink)
        {
            // Initialize the communications state machine
            commState = DISCONNECT_STATE;

            // Set up the device connection
            _repMsgLocker = new object();

            // Set up the periodic timer
            timerCallback = new TimerCallback(ProcessTimerEvent);
            // Fires every 50 ms from creation onward, even while disconnected, where ticks are
            // ignored.
            _timer = new Timer(timerCallback, null, TIMER_INTERVAL_MS, TIMER_INTERVAL_MS);

            // Create an message builder for sending messages.
            msgBuilder = new MsgBuilder();

            // Create data link for accessing the device
            this.dataLink = dataLink;            
            // Every message the link receives passes through ReceivedMessageHandler.
            dataLink.AddMessageHandler(new MessageHandler(ReceivedMessageHandler));
        }

        // <Summary>
        // Replaces the data link used by this connection once
        // a serial or bluetooth port has been opened.
        // </Summary>
        // <params name="dataLink">An instance of an open RemoteDataLink class that can communicate with a device.</params>
        // <params name="devName">The name of the device containing the RAP service.</params>
        public void UpdateDataLink(RemoteDataLink dataLink, string devName)
        {
            // Initialize the communications state machine
            commState = DISCONNECT_STATE;

            // Create data link for accessing the device
            this.dataLink = dataLink;
            this.DeviceName = devName;
            // The handler is added to the new link; the previous link is not detached here.
            dataLink.AddMessageHandler(new MessageHandler(ReceivedMessageHandler));
        }

        #endregion

        #region Public Methods


        // <summary>
        // The name of the port where the device resides.  This is the same
        // string accepted by System.IO.Port.SerialPort and
        // TheInHand.Net.Shockets.BluetoothClient.
        // </summary>
        public string DeviceName
        {
            get { return dataLink.PortName; }
            set { dataLink.PortName = value; }
        }

        // <summary>
        // The current baud rate used by the serial connection.
        // </summary>
        public uint BaudRate
        {
            get { return (uint)dataLink.BaudRate; }
            set { dataLink.BaudRate = (int)value; }
        }

        // <summary>
        // The count of the number of messages received.
        // </summary>
        public uint ReceiveCounter
        {
            get { return (uint)receiveCounter; }
        }

        // <summary>
        // Boolean flag that indicates if the object is connected
        // or disconnected from the device.
        // </summary>
        public bool IsOnline
        {
            get
            {
                // The link is online only after at least one command has been answered since
                // connecting. The FIRST_ states count as offline.
                if (commState == DISCONNECT_STATE ||
                    commState == FIRST_IDLE_STATE ||
                    commState == FIRST_WAIT_RESPONSE_STATE)
                {
                    return false;
                }
                return true;
            }
        }

        // <summary>
        // Minimal access to data link.
        // </summary>
        public RemoteDataLink DataLink
        {
            get { return dataLink; }
        }

        // <summary>
        // Connects to the device and enter the connected communications
        // state.
        // </summary>
        public bool Connect()
        {
            bool state = false;

            // Connect does nothing and returns false unless the state is DISCONNECT_STATE.
            if (commState == DISCONNECT_STATE)
            {
                // The link is opened here and the CONNECT_EVENT handler calls Open again. Both
                // calls must tolerate an already open port.
                if (dataLink.Open())
                {
                    QueueEvent(CONNECT_EVENT, null);
                    state = true;
                }
            }
            return (state);
        }

        // <summary>
        // Disconnects from the device and enter the disconnected 
        // communications state.
        // </summary>
        public void Disconnect()
        {
            QueueEvent(DISCONNECT_EVENT, null);
        }

        // <summary>
        // Release the connection and device and free all resources.
        // </summary>
        public void Shutdown()
        {
            // The timer is stopped before disconnecting so that no timer event runs against a
            // closing link, then it is disposed.
            if (_timer != null)
                _timer.Change(-1, -1);
            Disconnect();
            if (_timer != null)
            {
                _timer.Dispose();
                _timer = null;
            }
        }

        // <Summary>
        // Decode the command transaction result status into a message string.
        // </Summary>
        // <param name="status">The transaction status value.
        // <returns>The status message string. /returns>
        public string DecodeTransactionStatus(uint status)
        {
            string sValue = "Cmd status: " + status.ToString();

            switch (status)
            {
                case ERR_OK:
                    sValue += " Command OK";
                    break;
                case ERR_OFFLINE:
                    sValue += " Device is offline";
                    break;
                case ERR_BAD_FIELD_COUNT:
                    sValue += " Invalid field count";
                    break;
                case ERR_BAD_FIELD_FORMAT:
                    sValue += " Invalid field format";
                    break;
                case ERR_TOO_MANY_ITEMS:
                    sValue += " Too many items for this command";
                    break;
                case ERR_INVALID_ELEMENT:
                    sValue += " Element ID is invalid";
                    break;
                case ERR_NO_REPLY:
                    sValue += " Timed out waiting for reply";
                    break;
                default:
                    sValue += " Unknown code";
                    break;
            }
            return sValue;
        }

        // <Summary>
        // Decode the RAP command design return code into a string.
        // </Summary>
        // <param name="codeValue">The RAP return code.
        // <returns>The RAP code as a string. /returns>
        public string ReturnCodeToString(uint codeValue)
        {
            string returnCodeStr = "";

            switch (codeValue)
            {
                case ERR_OK:
                    returnCodeStr = "Reply OK";
                    break;
                case ERR_BAD_PARM_COUNT:
                    returnCodeStr = "Invalid number of parameters";
                    break;
                case ERR_BAD_ID:
                    returnCodeStr = "Identifier does not exist";
                    break;
                case ERR_BAD_PARM:
                    returnCodeStr = "Parameter format is invalid";
                    break;
                case ERR_QUERY_FAILED:
                    returnCodeStr = "Query failed";
                    break;
                case ERR_READ_FAILED:
                    returnCodeStr = "Read failed";
                    break;
                case ERR_WRITE_FAILED:
                    returnCodeStr = "Write failed";
                    break;
                case ERR_BAD_INDEX:
                    returnCodeStr = "Invalid index value";
                    break;
                case ERR_INVALID_CMD:
                    returnCodeStr = "Command not recognized";
                    break;
                case ERR_RET_VAL_FMT:
                    returnCodeStr = "General command failure";
                    break;
                case ERR_METHOD_FAILED:
                    returnCodeStr = "Method call resulted in error";
                    break;
                case ERR_FILE_NOT_FOUND:
                    returnCodeStr = "File was not found";
                    break;
                case ERR_INCOMPATIBLE:
                    returnCodeStr = "File was not found";
                    break;
                case ERR_NOT_IN_REMOTE:
                    returnCodeStr = "Host is not available";
                    break;
                case ERR_BAD_RC_FORMAT:
                    returnCodeStr = "Invalid return code format";
                    break;
                default:
                    returnCodeStr = "Unknown return code: " + codeValue.ToString();
                    break;
            }
            return returnCodeStr;
        }

        // <Summary>
        // Decode the return code single characters into numeric codes.
        // </Summary>
        // <param name="returnCodeStr">The return code single character string.
        // <returns>The equivalent numeric code or ERR_BAD_RC_FORMAT if bad. /returns>
        public uint DecodeReturnCode(string returnCodeStr)
        {
            uint rc = ERR_BAD_RC_FORMAT;

            // Exactly one character is expected. A longer or empty string gives ERR_BAD_RC_FORMAT.
            if (returnCodeStr.Length == 1)
            {
                char returnCode = (char)returnCodeStr[0];

                if (returnCode >= '0' && returnCode <= '9')
                {
                    // Digits map to 0 to 9 and capital letters to 10 to 35, so '7' gives 7 and 'C'
                    // gives 12. Lowercase letters and other characters give ERR_BAD_RC_FORMAT.
                    rc = (uint)(returnCode - '0');
                }
                else if (returnCode >= 'A' && returnCode <= 'Z')
                {
                    rc = (uint)(returnCode - 'A' + 10);
                }
            }
            return rc;
        }

        // <Summary>
        // Increment and return the next command message number.
        // </Summary>
        // <returns>The next message number. /returns>
        public uint NextMsgNumber()
        {
            // Message numbers cycle 1, 2, ..., 9, 0, 1. The first call after construction returns
            // 1.
            messageNumber++;
            if (messageNumber > 9)
            {
                messageNumber = 0;
            }
            return messageNumber;
        }

        // <Summary>
        // Convert a command string return code and transaction status
        // to a single value that can be used to check error conditions
        // and identify any problems.
        // </Summary>
        // <param name="rcString">The command return code string.
        // <param name="transStatus">The RAP transaction status.
        // <returns> /returns>
        public uint CompileReturnCode(string rcString, uint transStatus)
        {
            uint rc;

            // A transport failure takes precedence. Only when the transaction succeeded is the
            // device's own return code in rcString decoded.
            if (transStatus == ERR_OK)
            {
                rc = DecodeReturnCode(rcString);
            }
            else
            {
                rc = transStatus;
            }
            return rc;
        }
        #endregion

        #region RAP Library Methods

        // <Summary>
        // Send a ping command to the device.
        // </Summary>
        // <param name="deviceName">The returned device name.
        // <returns>The RAP command status code. /returns>
        public uint PingDevice(ref string deviceName)
        {
            string[] respStrings = new string[3];

            this.msgBuilder.StartCommandMsg(CMD_PING, NextMsgNumber());
            uint rc = ProcessCommandTransaction(this.msgBuilder.GetBytes(), 
                                                ref respStrings, 3);
            if (rc == ERR_OK)
            {
                deviceName = respStrings[2];
            }

            return rc;
        }

        // <Summary>
        // Ping the device mode.
        // </Summary>
        // <param name="mode">The returned device mode.
        // <returns>The RAP command status code. /returns>
        public uint PingMode(ref string mode)
        {
            string[] respStrings = new string[3];

            this.msgBuilder.StartCommandMsg(CMD_GETMODE, NextMsgNumber());
            uint rc = this.ProcessCommandTransaction(msgBuilder.GetBytes(), 
                                              ref respStrings, 3);
            if (rc == ERR_OK)
                mode = respStrings[2];
            return rc;
        }

        // <Summary>
        // Put the device into remote mode.
        // </Summary>
        // <returns>The RAP command status code. /returns>
        public uint RemoteModeDevice()
        {
            string[] respStrings = new string[3];

            this.msgBuilder.StartCommandMsg(CMD_REMOTE, NextMsgNumber());
            uint rc = this.ProcessCommandTransaction(msgBuilder.GetBytes(),
                                              ref respStrings, 3);
            return rc;
        }

        // <Summary>
        // Request a screen dump from the device.
        // </Summary>
        // <returns>The RAP command status code. /returns>
        public uint ScreenDump()
        {
            string[] respStrings = new string[3];

            this.msgBuilder.StartCommandMsg(CMD_SCREENDUMP, NextMsgNumber());
            uint rc = this.ProcessCommandTransaction(msgBuilder.GetBytes(),
                                              ref respStrings, 3);
            return rc;
        }

        // <Summary>
        // Get the number of data elements in a device and the RAP version.
        // </Summary>
        // <params name="majorRev">Return major RAP device version number.</params>
        // <params name="minorRev">Return minor RAP device version number.</params>
        // <params name="maxMsgLen">Return maximum RAP message length.</params>
        // <params name="maxFieldCount">Return maxiumum RAP element index in a single element packet.</params>
        // <params name="elementCount">Return the number of user data elements.</params>
        // <params name="methodCount">Return the number of RAP methods.</params>
        // returns>The RAP command status code. /returns>
        public uint GetElementCount(ref uint majorRev,
                                    ref uint minorRev,
                                    ref uint maxMsgLen, ref uint maxFieldCount,
                                    ref uint elementCount,
                                    ref uint methodCount)
        {
            string[] respStrings = new string[8];

            this.msgBuilder.StartCommandMsg(CMD_QUERY_ELEMENT_COUNT, NextMsgNumber());
            uint rc = this.ProcessCommandTransaction(msgBuilder.GetBytes(),
                                               ref respStrings, 8);
            // Process the command only if no communications errors have occurred
            if (rc == ERR_OK)
            {
                try
                {
                    majorRev = Convert.ToUInt32(respStrings[2]);
                    minorRev = Convert.ToUInt32(respStrings[3]);
                    maxMsgLen = Convert.ToUInt32(respStrings[4]);
                    // The negotiated message length and field limit are stored on the connection.
                    // maxNumFields then sizes array writes through MaxArrayItemsPerReadWrite.
                    this.maxMsgLen = maxMsgLen;
                    maxFieldCount = Convert.ToUInt32(respStrings[5]);
                    this.maxNumFields = maxFieldCount;
                    elementCount = Convert.ToUInt32(respStrings[6]);
                    methodCount = Convert.ToUInt32(respStrings[7]);
                }
                catch (Exception)
                {
                    // Any non-numeric or out-of-range field turns a successful transaction into
                    // ERR_BAD_FIELD_FORMAT. Out parameters already assigned keep their new values.
                    rc = ERR_BAD_FIELD_FORMAT;
                 }
            }

            return rc;
        }

        // <Summary>
        // Get the definition of a single device element.
        // </Summary>
        // <params name="number">The element number of the desired element.</params>
        // <params name="id">The return element ID string.</params>
        // <params name="type">The returned element data type value.</params>
        // <params name="flags">The returned element flags value.</params>
        // <params name="size">The return element size in bytes.</params>
        // <returns>The RAP command status code. /returns>
        public uint GetElementDef(uint number, ref string id, ref uint type,
                                  ref uint flags, ref uint size)
        {
            string[] respStrings = new string[7];

            this.msgBuilder.StartCommandMsg(CMD_QUERY_ELEMENT_ID, NextMsgNumber());
            this.msgBuilder.AddStringParameter(number.ToString());
            uint rc = this.ProcessCommandTransaction(msgBuilder.GetBytes(), 
                                              ref respStrings, 7);

            // Process the command only if no communications errors have occurred
            if (rc == ERR_OK)
            {
                try
                {
                    id = respStrings[3];
                    type = Convert.ToUInt32(respStrings[4]);
                    flags = Convert.ToUInt32(respStrings[5]);
                    size = Convert.ToUInt32(respStrings[6]);
                }
                catch (Exception)
                {
                    rc = ERR_BAD_FIELD_FORMAT;
                }
            }

            return (rc);
        }

        // <Summary>
        // Get a device element value as an ASCII hex string.
        // </Summary>
        // <params name="id">The element ID string.</params>
        // <params name="valueString">The returned value string.</params>
        // <returns>The RAP command status code. /returns>
        public uint GetElementValueStringById(string id, ref string valueString)
        {
            string[] respStrings = new string[4];

            this.msgBuilder.StartCommandMsg(CMD_GET_ELEMENT_DATA, NextMsgNumber());
            this.msgBuilder.AddStringParameter(id);
            uint rc = this.ProcessCommandTransaction(
                                        this.msgBuilder.GetBytes(),
                                        ref respStrings, 4);
            // Process the command only if no communications errors have occurred
            if (rc == ERR_OK)
            {
                // The reply must echo the requested ID. On a mismatch the status is
                // ERR_INVALID_RESPONSE, but valueString is still assigned.
                if (!id.Equals(respStrings[2]))
                {
                    rc = ERR_INVALID_RESPONSE;
                }
                valueString = respStrings[3];
            }

            return (rc);
        }

        // <Summary>
        // Get a device element value as a ASCII hex string.
        // </Summary>
        // <params name="index">The element index.</params>
        // <params name="valueString">The returned value string.</params>
        // <returns>The RAP command status code. /returns>
        public uint GetElementValueStringByIndex(uint index, ref string valueString)
        {
            // Elements can be addressed by number through an ID of the form "#" followed by the
            // index, for example "#12".
            string id = "#" + index.ToString();

            return (GetElementValueStringById(id, ref valueString));
        }

        // <Summary>
        // Get the extended value of multiple elements.
        // </Summary>
        // <param name="parmCount">Element count.
        // <param name="indexes">Array of element indexes.
        // <param name="valueStrings">Array that will receive the element data from the device./param>
        // <returns>The RAP comand status code. /returns>
        public uint GetExtendedValueStringsByIndex(uint parmCount, uint[] indexes, ref string[] valueStrings)
        {
            // Each element uses two reply fields after a three-field header. For example,
            // parmCount 2 gives 7 fields, with values at indexes 4 and 6.
            uint fieldNum = (uint)(parmCount * 2 + 3);
            string[] respStrings = new string[fieldNum];

            msgBuilder.StartCommandMsg(CMD_GET_EXTENDED_ELEMENT_DATA, NextMsgNumber());
            msgBuilder.AddStringParameter(parmCount.ToString());
            for (int xx = 0; xx < (int)parmCount; xx++)
            {
                string sid = "#" + indexes[xx].ToString();
                msgBuilder.AddStringParameter(sid);
            }

            uint rc = ProcessCommandTransaction(msgBuilder.GetBytes(), ref respStrings, fieldNum);
            // respStrings[1] holds the device return code. A transport error such as ERR_NO_REPLY
            // is kept as is.
            rc = CompileReturnCode(respStrings[1], rc);

            // Process the command only if no communications errors have occurred
            if (rc == ERR_OK)
            {
                for (int xx = 0; xx < (int)parmCount; xx++)
                {
                    // Element xx's value is the second field of its pair, at 4 + 2·xx.
                    valueStrings[xx] = respStrings[4 + (xx * 2)];
                }
            }

            return (rc);
        }

        // <Summary>
        // Get an indexed element value as a ASCII hex string.
        // </Summary>
        // <params name="id">The element ID string.</params>
        // <params name="arrayIndex">The index of the array element to return.</params>
        // <params name="valueString">The returned value string.</params>
        // <returns>The RAP command status code. /returns>
        public uint GetArrayValueStringById(string id, uint arrayIndex,
                                            ref string valueString)
        {
            string[] respStrings = new string[6];

            this.msgBuilder.StartCommandMsg(CMD_GET_ELEMENT_INDEXED_DATA, NextMsgNumber());
            this.msgBuilder.AddStringParameter(id);
            this.msgBuilder.AddStringParameter(arrayIndex.ToString());
            // The final "1" is the item count: exactly one array item is read.
            this.msgBuilder.AddStringParameter("1");
            uint rc = this.ProcessCommandTransaction(
                                        this.msgBuilder.GetBytes(),
                                        ref respStrings, 6);
            if (rc == ERR_OK)
            {
                valueString = respStrings[5];
            }

            return (rc);
        }

        // <Summary>
        // Get an indexed device element value as a ASCII hex string.
        // </Summary>
        // <params name="index">The element index.</params>
        // <params name="arrayIndex">The index of the array element to return.</params>
        // <params name="valueString">The returned value string.</params>
        // <returns>The RAP command status code. /returns>
        public uint GetArrayValueStringByIndex(uint index, uint arrayIndex,
                                               ref string valueString)
        {
            string id = "#" + index.ToString();

            return (GetArrayValueStringById(id, arrayIndex, ref valueString));
        }

        // <Summary>
        // Set a device element value.
        // </Summary>
        // <params name="id">The element ID string.</params>
        // <params name="valueString">The value string to send to the device.</params>
        // <params name="retValueString">The realized value string returned from the device.</params>
        // <returns>The RAP command status code. /returns>
        public uint SetElementValueStringById(string id,
                                              ref string valueString,
                                              ref string retValueString,
                                              bool packString)
        {
            string[] respStrings = new string[4];

            this.msgBuilder.StartCommandMsg(CMD_SET_ELEMENT_DATA, NextMsgNumber());
            this.msgBuilder.AddStringParameter(id);
            if (packString)
            {
                this.msgBuilder.AddPackedStringParameter(valueString);
            }
            else
            {
                this.msgBuilder.AddStringParameter(valueString);
            }
            uint rc = this.ProcessCommandTransaction(
                                        this.msgBuilder.GetBytes(),
                                        ref respStrings, 4);
            if (rc == ERR_OK)
            {
                retValueString = respStrings[3];
            }

            return (rc);
        }

        // <Summary>
        // Set a device element value.
        // </Summary>
        // <params name="index">The element index.</params>
        // <params name="valueString">The value string to send to the device.</params>
        // <params name="retValueString">The realized value string returned from the device.</params>
        // <returns>The RAP command status code. /returns>
        public uint SetElementValueStringByIndex(uint index, ref string valueString,
                                                 ref string retValueString,
                                                 bool packString)
        {
            string id = "#" + index.ToString();

            return (SetElementValueStringById(id, ref valueString,
                                              ref retValueString,
                                              packString));
        }

        // <Summary>
        // Set an indexed device element value.
        // </Summary>
        // <params name="id">The element ID string.</params>
        // <params name="arrayIndex">The element array index.</params>
        // <params name="valueString">The value string to send to the device.</params>
        // <params name="retValueString">The realized value string returned from the device.</params>
        // <returns>The RAP command status code. /returns>
        public uint SetArrayValueStringById(string id, uint arrayIndex,
                                           ref string valueString,
                                           ref string retValueString,
                                           bool packString)
        {
            string[] respStrings = new string[6];

            this.msgBuilder.StartCommandMsg(CMD_SET_ELEMENT_INDEXED_DATA, NextMsgNumber());
            this.msgBuilder.AddStringParameter(id);
            this.msgBuilder.AddStringParameter(arrayIndex.ToString());
            // Item count 1: a single array item is written.
            this.msgBuilder.AddStringParameter("1");
            if (packString)
            {
                this.msgBuilder.AddPackedStringParameter(valueString);
            }
            else
            {
                this.msgBuilder.AddStringParameter(valueString);
            }
            uint rc = this.ProcessCommandTransaction(
                                        this.msgBuilder.GetBytes(),
                                        ref respStrings, 6);
            if (rc == ERR_OK)
            {
                retValueString = respStrings[5];
            }

            return (rc);
        }

        // <Summary>
        // Set an indexed device element value.
        // </Summary>
        // <params name="index">The element index.</params>
        // <params name="arrayIndex">The element array index.</params>
        // <params name="valueString">The value string to send to the device.</params>
        // <params name="retValueString">The realized value string returned from the device.</params>
        // <returns>The RAP command status code. /returns>
        public uint SetArrayValueStringByIndex(uint index, uint arrayIndex,
                                              ref string valueString,
                                              ref string retValueString,
                                              bool packString)
        {
            string id = "#" + index.ToString();

            return (SetArrayValueStringById(id, arrayIndex, ref valueString,
                                           ref retValueString, packString));
        }

        // <Summary>
        // The maximum number of array items that can be read or written on
        // a single transaction.
        // </Summary>
        public uint MaxArrayItemsPerReadWrite
        {
            // ARRAY_WRITE_FIELDS fixed fields are reserved in each message. With the default
            // maxNumFields of 10, this allows 5 items per write. maxNumFields must be at least 5,
            // otherwise the unsigned subtraction wraps.
            get { return (maxNumFields - ARRAY_WRITE_FIELDS); }
        }

        // <Summary>
        // Set multiple indexed device element values.
        // </Summary>
        // <params name="id">The element ID string.</params>
        // <params name="arrayIndex">The zero-based array index.</params>
        // <params name="valueStrings">An array of value strings to send to the device.</params>
        // <params name="packString">string handling</params>
        // <returns>The RAP command status code. /returns>
        public uint SetMultiArrayValueStringById(string id, uint arrayIndex,
                                           string[] valueStrings,
                                           bool packString)
        {
            string[] respStrings = new string[maxNumFields];
            // An empty valueStrings array sends nothing and returns ERR_OK.
            int count = valueStrings.Count();
            uint status = ERR_OK;


            uint elementIndex = 0;

            // Values are sent in chunks of at most MaxArrayItemsPerReadWrite. For example, 12
            // values at the default limit go as 5, 5 and 2 items. The loop stops at the first
            // failed chunk.
            while ((count > 0) && (status == ERR_OK))
            {
                uint transmitCount = (uint)count;
                if (transmitCount > MaxArrayItemsPerReadWrite)
                {
                    transmitCount = MaxArrayItemsPerReadWrite;
                }
                count -= (int)transmitCount;

                this.msgBuilder.StartCommandMsg(CMD_SET_ELEMENT_INDEXED_DATA, NextMsgNumber());
                this.msgBuilder.AddStringParameter(id);
                this.msgBuilder.AddStringParameter(arrayIndex.ToString());
                this.msgBuilder.AddStringParameter(transmitCount.ToString());
                for (int xx = 0; xx < (int)transmitCount; xx++)
                {
                    if (packString)
                    {
                        this.msgBuilder.AddPackedStringParameter(valueStrings[elementIndex]);
                    }
                    else
                    {
                        this.msgBuilder.AddStringParameter(valueStrings[elementIndex]);
                    }
                    elementIndex++;
                }

                status = ProcessCommandTransaction(this.msgBuilder.GetBytes(),
                                            ref respStrings, 6);
                // The next chunk starts at the array position right after the items just written.
                arrayIndex += transmitCount;
            }

            return (status);
        }

        // <Summary>
        // Set multiple indexed device element values.
        // </Summary>
        // <params name="index">The zero-based element index.</params>
        // <params name="arrayIndex">The zero-based array index.</params>
        // <params name="valueStrings">An array of value strings to send to the device.</params>
        // <returns>The RAP command status code. /returns>
        public uint SetMultiArrayValueStringByIndex(uint index, uint arrayIndex,
                                   string[] valueStrings, bool packString)
        {
            string id = "#" + index.ToString();

            return (SetMultiArrayValueStringById(id, arrayIndex, valueStrings, packString));
        }

        // <Summary>
        // Set multiple element values directly.
        // </Summary>
        // <params name="index">The element index.</params>
        // <params name="valueStrings">The value strings to send to the device.</params>
        // <returns>The RAP command status code. /returns>
        public uint SetElementMultiStringDirect(uint index, string[] valueStrings, bool packString)
        {
            string[] respStrings = new string[3];

            this.msgBuilder.StartCommandMsg(CMD_SET_MULTI_DIRECT, NextMsgNumber());
            this.msgBuilder.AddStringParameter("#" + index.ToString());
            this.msgBuilder.AddStringParameter(valueStrings.Length.ToString());
            for (int xx = 0; xx < (int)valueStrings.Length; xx++)
            {
                if (packString)
                {
                    this.msgBuilder.AddPackedStringParameter(valueStrings[xx]);
                }
                else
                {
                    this.msgBuilder.AddStringParameter(valueStrings[xx]);
                }
            }
            uint rc = this.ProcessCommandTransaction(
                                        this.msgBuilder.GetBytes(),
                                        ref respStrings, 4);

            return (rc);
        }

        // <Summary>
        // Set the extended values of multiple elements.
        // </Summary>
        // <param name="parmCount">Element count.
        // <param name="indexes">Array containing the element indexes.
        // <param name="valuesStrings">Array containing the strings containingt he element data.
        // <param name="packString">Pack the element string field or not.
        // <returns>The RAP comand status code. /returns>
        public uint SetExtendedValueStringsByIndex(uint parmCount, uint[] indexes,
                                                  string[] valueStrings,
                                                  bool packString)
        {
            // Same layout as the extended get: 3 header fields plus 2 per element.
            uint fieldNum = (uint)(3 + parmCount * 2);
            string[] respStrings = new string[fieldNum];

            msgBuilder.StartCommandMsg(CMD_SET_EXTENDED_ELEMENT_DATA, NextMsgNumber());

            msgBuilder.AddStringParameter(parmCount.ToString());
            for (int xx = 0; xx < (int)parmCount; xx++)
            {
                string sid = "#" + indexes[xx].ToString();
                this.msgBuilder.AddStringParameter(sid);
                if (packString) msgBuilder.AddPackedStringParameter(valueStrings[xx]);
                else msgBuilder.AddStringParameter(valueStrings[xx]);
            }

            uint rc = ProcessCommandTransaction(msgBuilder.GetBytes(),
                                                ref respStrings, fieldNum);
            rc = CompileReturnCode(respStrings[1], rc);

            return (rc);
        }

        // <Summary>
        // Configure the device for the required asynchronous messages.
        // </Summary>
        // <params name="idList">Array of ids identifying the groups on the device to be sent asynchronously.
        // <returns>The RAP command status code. /returns>
        public uint SetupAsyncMessage(uint[] idList)
        {
            string[] respStrings = new string[2];

            this.msgBuilder.StartCommandMsg(CMD_SETUP_ASYNC, NextMsgNumber());
            // Each group ID becomes one parameter. An empty list sends the command with no
            // parameters.
            for (int xx = 0; xx < (int)idList.Length; xx++)
            {
                this.msgBuilder.AddStringParameter(idList[xx].ToString());
            }
            uint status = this.ProcessCommandTransaction(
                                            this.msgBuilder.GetBytes(),
                                            ref respStrings, 2);

            return status;
        }

        // <Summary>
        // The RemoteDevice received message handler called from the RemoteDataLink 
        // receive message processor.
        // </Summary>
        // <param name="data">Pointer to the received message data in byte format.
        // <param name="length">Length of the received message data./param>
        public void ReceivedMessageHandler(byte[] data, int length)
        {
            int lo;

            receiveCounter++;
            if (length > maxReceiveLength)
            {
                maxReceiveLength = length;
            }

            // Copy the data to a nul terminated byte array.
            byte[] replyMsg = new byte[length + 1];
            for (lo = 0; lo < length; lo++)
                replyMsg[lo] = data[lo];
            replyMsg[lo] = 0;

            // Only command replies are flagged for delivery.
            if (replyMsg[0] == _REPLY_ID)
            {
                QueueEvent(RECV_PACKET_EVENT, replyMsg);
            }
            else
            {
                // Send the message to any registered async message handler object.
                if (asyncMessageHandler != null)
                    asyncMessageHandler(data, length);
            }
        }

        #endregion

        #region Hidden Library Methods

        // <Summary>
        // Process the 50 msec periodic timer interrupts from the processor thread.
        // </Summary>
        // <params name="obj">The timer call back object.</params>
        void ProcessTimerEvent(object obj)
        {
            // The timer is stopped while the tick is processed, so a slow state machine pass
            // cannot cause overlapping timer callbacks. It is restarted afterwards.
            if (_timer != null)
                _timer.Change(-1, -1);
            QueueEvent(TIMER_EVENT, null);
            if (_timer != null)
                _timer.Change(TIMER_INTERVAL_MS, TIMER_INTERVAL_MS);
        }

        // <Summary>
        // Decode packed string field.
        // </Summary>
        // <param name="packedString">Packed string field.
        // <returns>unpacked string. /returns>
        string UnpackStringField(string packedString)
        {
            // Only fields starting with '"' are unpacked. Inside them, each '"' is dropped and the
            // next character is taken literally. For example, "ab""c (quote, a, b, quote, quote,
            // c) becomes ab"c.
            if (packedString.Length > 0 && packedString[0] == '"')
            {
                StringBuilder unpackedString = new StringBuilder();
                for (int idx = 0; idx < packedString.Length; idx++)
                {
                    if (packedString[idx] == '"')
                    {
                        // A lone '"' as the last character is dropped.
                        if ((idx + 1) < packedString.Length)
                        {
                            idx++;
                            unpackedString.Append(packedString[idx]);
                        }
                    }
                    else
                    {
                        unpackedString.Append(packedString[idx]);
                    }
                }
                return unpackedString.ToString();
            }
            else
            {
                return packedString;
            }
        }

        // <Summary>
        // Parse a text reply message into separate fields.
        // </Summary>
        // <params name="respBytes">The byte buffer containing the reply message.
        // <params name="respStrings">The array of output reply message fields.
        // <params name="fieldsExpected">The expected number of reply message fields.
        // <returns>0 if successful, ERR_BAD_FIELD_COUNT otherwise. /returns>
        public uint ParseResponse(byte[]respBytes, ref string[] respStrings, uint fieldsExpected)
        {
            char[] respChars = Encoding.Default.GetChars(respBytes);
            int rbLen = respChars.Length;
            StringBuilder curField = new StringBuilder();
            uint fieldCount = 0;

            // Fields are split on ',' and the last field ends at the 0 terminator. Parsing stops
            // once fieldsExpected fields are collected, so extra fields are never stored.
            for (int xx = 0; (fieldCount < fieldsExpected && xx < rbLen); xx++)
            {
                if (respBytes[xx] == 0)
                {
                    respStrings[fieldCount] = UnpackStringField(curField.ToString());
                    fieldCount++;
                    xx = rbLen;
                }
                else if (respBytes[xx] == ',')
                {
                    respStrings[fieldCount] = UnpackStringField(curField.ToString());
                    fieldCount++;
                    curField = new StringBuilder();
                }
                else
                {
                    curField.Append(respChars[xx]);
                }
            }
            // Fewer fields than expected, for example when the terminator comes early, gives
            // ERR_BAD_FIELD_COUNT, even though the fields already read remain in respStrings.
            if (fieldsExpected != fieldCount)
            {
                return ERR_BAD_FIELD_COUNT;
            }
            return ERR_OK;
        }

        // <Summary>
        // The point at which transactions with the device are created and initiated.
        // This method will block for 3 seconds or until a response has been returned,
        // whichever comes first.
        // </Summary>
        // <params name="cmdBytes">The message to send to the device.</params>
        // <params name="respStrings">The array that will receive the reply message fields.</params>
        // <params name="fieldsExpected">The expected number of reply message fields.</params>
        // <returns>The status of the command transaction. /returns>
        public uint ProcessCommandTransaction(byte[] cmdBytes,
                                              ref string[] respStrings,
                                              uint fieldsExpected)
        {
            return ProcessCommandTransaction(cmdBytes, ref respStrings,
                                             fieldsExpected, false);
        }

        // <Summary>
        // The point at which transactions with the device are created and initiated.
        // This method will block for 3 seconds or until a response has been returned,
        // whichever comes first.
        // </Summary>
        // <params name="cmdBytes">The message to send to the device.</params>
        // <params name="respStrings">The array that will receive the reply message fields.</params>
        // <params name="fieldsExpected">The expected number of reply message fields.</params>
        // <params name="disconnect">Disconnect after sending instead of waiting for a reply.</params>
        // <returns>The status of the command transaction. /returns>
        public uint ProcessCommandTransaction(byte[] cmdBytes,
                                              ref string[] respStrings,
                                              uint fieldsExpected,
                                              bool disconnect)
        {
            uint status = ERR_OK;

            // The caller's array is always replaced by a new one of fieldsExpected entries.
            // Unparsed fields stay null.
            respStrings = new string[fieldsExpected];

            // The 5 extra bytes are the framing added by the data link: STX, two length bytes,
            // checksum and ETX. For example, a 10-byte command counts as 15.
            int xmitSize = cmdBytes.Length+5; // This is important for packet overhead calculation on connect command!!! +5 is for STX,Len1,Len2,Chkm,ETX
            if (xmitSize > maxTransmitLength)
            {
                maxTransmitLength = xmitSize;	// This is important for packet overhead calculation on connect command!!! +5 is for STX,Len1,Len2,Chkm,ETX
            }
            // waitAccess is a static AutoResetEvent, so only one command transaction at a time can
            // be in flight across every ClientConnection in the process. Callers block here until
            // the previous transaction releases it.
            waitAccess.WaitOne();

            // Send the command.
            replyStatus = ERR_NO_REPLY;

            // This lock is the same one QueueEvent takes. The counter increment, the reset and the
            // queued command therefore happen together, with no state machine event in between.
            lock (this)
            {
                commandTransactions++;	// Statistics
                // Reset before the command is queued. The state machine may set waitComplete
                // during QueueEvent itself, for example on an offline or send failure, and
                // resetting afterwards would lose that signal.
                waitComplete.Reset();	// Sync with reply message received in "state machine"
                QueueEvent(PROCESS_COMMAND_EVENT, cmdBytes);
            }

            // Wait for a reply or error condition to occur
            if ((status == ERR_OK) && (disconnect == false))
            {
                // Released by the state machine on a matching reply, a timeout, a disconnect or a
                // send failure, or by CancelWait. replyStatus was preset to ERR_NO_REPLY, so a
                // cancelled wait reports no reply.
                waitComplete.WaitOne();
                if (replyStatus == ERR_OK)
                {
                    // currentReplyMsg holds the reply that matched this command. ParseResponse
                    // fails with ERR_BAD_FIELD_COUNT unless the field count is exactly
                    // fieldsExpected.
                    status = ParseResponse(currentReplyMsg,
                                                     ref respStrings, fieldsExpected);
                }
                else
                {
                    status = replyStatus;
                }
                waitAccess.Set();
            }
            else
            {
                // Nothing is awaited in the disconnect path, so fields 0 and 1 are filled with "0"
                // to give callers a success-shaped reply.
                respStrings[0] = respStrings[1] = "0";
                status = 0;
                Disconnect();
                waitAccess.Set();
            }
            return (status);
        }

        // <Summary>
        // Pass an event to the state machine for execution.
        // </Summary>
        // <params name="eventCode">The event code to execute.
        // <params name="eventObject">The object to associate with the event code./param>
        void QueueEvent(uint eventCode, object eventObject)
        {
            CommEvent et;
            // Every event runs the state machine synchronously under this lock. Timer ticks,
            // received packets and user commands from different threads therefore never interleave
            // inside StateMachine.
            lock (this)
            {	// Added so that state machine events are done syncronously
                //		   as intended.  One user thread cannot execute the state machine
                //		   at the same time another is attempting to exit
                try
                {
                    et = new CommEvent(eventCode, eventObject);

                    // Any exception from StateMachine is swallowed below and never reaches the
                    // caller. This includes the RapException for a command arriving while a reply
                    // is still awaited.
                    StateMachine(et);	// Execute immediately.
                }
                catch (Exception)
                {
                }
            }
        }

        // <Summary>
        // This mechanism is provided for cancel command functionality.  An application
        // message thread calls this function if it needs to terminate a waiting transaction
        // early.
        // </Summary>
        public void CancelWait()
        {
            // Releases a waiting ProcessCommandTransaction early. Because replyStatus stays
            // ERR_NO_REPLY, the transaction reports a timeout.
            lock (this)
            {
                if (commState == WAIT_RESPONSE_STATE)
                    commState = IDLE_STATE;
                else if (commState == FIRST_WAIT_RESPONSE_STATE)
                    commState = FIRST_IDLE_STATE;
            }
            waitComplete.Set();
        }

        // <Summary>
        // The communications state machine.  All communications threads are 
        // synchronized in this module.
        // </Summary>
        void StateMachine(CommEvent wce)
        {
            switch (commState)
            {
                case DISCONNECT_STATE:
                    switch (wce.eventCode)
                    {
                        // Timer events are ignored in the disconnected state.
                        case TIMER_EVENT:
                            break;

                        // Disconnecting while in disconnected state does nothing.
                        case DISCONNECT_EVENT:
                            break;

                        // Open the Data link connection and transition to the
                        // first idle state.
                        case CONNECT_EVENT:

                            try
                            {
                                dataLink.Open();
                            }
                            catch (Exception) // Trying to open a closed port
                            {
                                break;  // Remain in this state, port cannot be opened
                            }

                            // The port opened successfully, but the link only counts as online
                            // once a command has been answered.
                            commState = FIRST_IDLE_STATE;
                            break;

                        // Cannot process a command in the disconnected state.
                        case PROCESS_COMMAND_EVENT:
                            // Commands while disconnected fail at once with ERR_OFFLINE instead of
                            // waiting for the timeout.
                            replyStatus = ERR_OFFLINE;
                            lock (_repMsgLocker)
                            {
                                currentReplyMsg = null;
                            }
                            waitComplete.Set();
                            break;

                        // Only async messages are passed on in the disconnected state.
                        case RECV_PACKET_EVENT:
                            if (currentReplyMsg[0] == _ASYNC_ID)
                            {
                                if (asyncMessageHandler != null)
                                {
                                    asyncMessageHandler(currentReplyMsg, currentReplyMsg.Length);
                                }
                            }
                            break;

                        default:
                            throw new RapException("Comm.StateMachine: Invalid event code");
                    }
                    break;

                case FIRST_IDLE_STATE:
                case IDLE_STATE:
                    switch (wce.eventCode)
                    {
                        // Time operations while in the idle state are ignored.
                        case TIMER_EVENT:
                            break;

                        // Connecting while in the idle state does nothing.
                        case CONNECT_EVENT:
                            break;

                        // Close the Data link connection and transition to
                        // the disconnect state.
                        case DISCONNECT_EVENT:
                            dataLink.Close();
                            commState = DISCONNECT_STATE;
                            break;

                        // Send the command to the device via the serial port and
                        // transition to the first wait for response state.
                        case PROCESS_COMMAND_EVENT:
                            // The reply timeout and retry budget are re-armed for every command.
                            waitDelay = REPLY_DELAY_MS;
                            availRetries = MAX_RETRIES;
                            // The FIRST_ states mark a connection that has not yet had any command
                            // answered. A command from FIRST_IDLE waits in FIRST_WAIT_RESPONSE.
                            if (commState == FIRST_IDLE_STATE)
                                commState = FIRST_WAIT_RESPONSE_STATE;
                            else
                                commState = WAIT_RESPONSE_STATE;
                            currentCommandMsg = (byte[])(wce.eventObject);
                            // If the send fails, the link is closed and the waiter is released.
                            // replyStatus keeps the ERR_NO_REPLY set by ProcessCommandTransaction.
                            if (!(dataLink.SendData((byte[])(currentCommandMsg), enableChecksum)))
                            {
                                dataLink.Close();
                                commState = DISCONNECT_STATE;
                                // Kick the processCommandTransaction out of its wait
                                waitComplete.Set();
                            }
                            break;

                        case RECV_PACKET_EVENT:	// Send the async message to any attached message handlers
                            if (currentReplyMsg[0] == _ASYNC_ID)
                            {
                                if (asyncMessageHandler != null)
                                {
                                    asyncMessageHandler(currentReplyMsg, currentReplyMsg.Length);
                                }
                            }
                            break;

                        default:
                            throw new RapException("Comm.StateMachine: Invalid event code");
                    }
                    break;

                case FIRST_WAIT_RESPONSE_STATE:
                case WAIT_RESPONSE_STATE:
                    switch (wce.eventCode)
                    {
                        // The connect event in the wait response state has no effect.
                        case CONNECT_EVENT:
                            break;

                        // Disconnect event shuts down the data link and sets the
                        // response status to OFFLINE.
                        case DISCONNECT_EVENT:

                            // A disconnect during a wait completes the pending transaction with
                            // ERR_OFFLINE and clears the reply buffer before releasing the waiter.
                            replyStatus = ERR_OFFLINE;
                            lock (_repMsgLocker)
                            {
                                currentReplyMsg = null;
                            }
                            dataLink.Close();
                            commState = DISCONNECT_STATE;
                            // Kick the processCommandTransaction out of its wait
                            waitComplete.Set();
                            break;

                        // This timer event triggers a command retry if required.
                        // If not retries remain, a command failure message is sent
                        // to the main application thread for reply processing.
                        case TIMER_EVENT:
                            // Each tick takes 50 ms off the 3000 ms budget. The value first drops
                            // below zero on the 61st tick, about 3050 ms after sending.
                            if ((waitDelay -= TIMER_INTERVAL_MS) < 0)
                            {
                                // MAX_RETRIES is 1, so this decrement reaches 0 on the first
                                // expiry. The else branch then ends the transaction with
                                // ERR_NO_REPLY without a resend.
                                availRetries--;
                                if (availRetries > 0)
                                {
                                    waitDelay = REPLY_DELAY_MS;
                                    if (!(dataLink.SendData((byte[])(currentCommandMsg), enableChecksum)))
                                    {
                                        dataLink.Close();
                                        commState = DISCONNECT_STATE;
                                        waitComplete.Set();
                                    }
                                }
                                else
                                {
                                    replyStatus = ERR_NO_REPLY;
                                    lock (_repMsgLocker)
                                    {
                                        currentReplyMsg = null;
                                    }
                                    // A reply timeout closes the link and drops to
                                    // DISCONNECT_STATE. A new Connect is needed before further
                                    // commands succeed; until then they get ERR_OFFLINE.
                                    dataLink.Close();
                                    commState = DISCONNECT_STATE;
                                    waitComplete.Set();
                                }
                            }
                            break;

                        // This state should not receive process command events. Throw
                        // an exception if one is received.
                        case PROCESS_COMMAND_EVENT:
                            // Cannot normally happen, because waitAccess admits only one
                            // transaction at a time.
                            throw new RapException("StateMachine: Process command event in wait response state");

                        // Match the reply message with the outstanding command to
                        // determine if the message should be the terminating response
                        // or an async receive message.
                        case RECV_PACKET_EVENT:
                            lock (_repMsgLocker)
                            {
                                currentReplyMsg = (byte[])(wce.eventObject);

                                // Hunt for a match or receipt of an async message
                                if (currentReplyMsg[0] == _REPLY_ID &&  // Has to be a reply
                                     (currentReplyMsg[1] == currentCommandMsg[1]) &&
                                     (currentReplyMsg[2] == currentCommandMsg[2]))
                                {
                                    // Extra check for extended sets
                                    if (currentCommandMsg[3] == ':')
                                    {
                                        if (currentCommandMsg[4] != currentReplyMsg[4])
                                        {
                                            break;
                                        }
                                    }
                                    replyStatus = ERR_OK;	// Got it.
                                    // After the first successful reply the state becomes
                                    // IDLE_STATE rather than FIRST_IDLE_STATE, which is what makes
                                    // IsOnline return true.
                                    commState = IDLE_STATE;
                                    waitComplete.Set();
                                }
                                else
                                {
                                    if (currentReplyMsg[0] == _ASYNC_ID)
                                    {
                                        if (asyncMessageHandler != null)
                                        {
                                            asyncMessageHandler(currentReplyMsg, currentReplyMsg.Length);
                                        }
                                    }
                                }
                            }
                            break;

                        default:
                            throw new RapException("StateMachine: Invalid event code");
                    }
                    break;

                default:
                    throw new RapException("StateMachine: Invalid event code");
            }
        }
        // End Hidden Library Methods

        #endregion
    }   // end class ClientConnect
}       // end namespace Jalbevio.Development.RAP
