/*
 * Sends and receives framed text messages to and from a remote device over a Bluetooth RFCOMM
 * link. The constructor starts a background inquiry that repeats until at least one device
 * answers. The caller then sets an address through PortName, BtAddress or Open(address), and Open
 * connects, wraps the stream in a writer and queues an asynchronous read. Each chunk that is read
 * is fed byte by byte into ProcessByte, a state machine that collects '$'…CR frames and
 * checksummed '%'…;xxxx CR frames and passes complete ones to messageHandler. SendData builds the
 * same two frame shapes for sending, and the monitor delegates echo every byte sent or received.
 */
namespace Jalbevio.Development.RAP
{
    using System;
    using System.IO.Ports;
    using System.Net.NetworkInformation;
    using System.Net.Sockets;
    using System.Text;
    using System.Threading;
    using System.Data;
    using InTheHand.Net;
    using InTheHand.Net.Sockets;
    using InTheHand.Net.Bluetooth;
    using System.IO;


    /// <summary>
    /// Holds one receive buffer and one parser state per instance; ProcessByte, and so the parser
    /// and the message handlers, runs on the thread that completes each asynchronous read, while
    /// sends run on the caller's thread.
    /// </summary>
    public class RFCOMMDataLink : RemoteDataLink
    {

        /// <summary>
        /// A frame starts with SOF_CHAR (no checksum) or SOF_CS_CHAR (checksummed) and ends with
        /// EOF_CHAR; a checksummed frame puts CS_CHAR and four hex digits just before the end.
        /// </summary>
        public const char SOF_CHAR     = '$';
        public const char SOF_CS_CHAR  = '%';
        public const char FS_CHAR      = ',';
        public const char CS_CHAR      = ';';
        public const char SD_CHAR      = '"';
        public const char MN_CHAR      = ':';
        public const char EOF_CHAR     = ASCII_CR;

        public const char ASCII_CR     = '\r';
        public const char ASCII_LF     = '\n';

        /// <summary>
        /// START_FRAME and GET_DATA have the same values as STATE_INIT and STATE_WAIT_SOF, so the
        /// constructor's STATE_INIT is handled as START_FRAME in ProcessByte's switch.
        /// </summary>
        private const int START_FRAME    = 0;
        private const int GET_DATA       = 1;

        /// <summary>
        /// Caps a frame's stored bytes at 1024 and also sets the size of each socket read.
        /// </summary>
        private const int MAX_BUFFER_SIZE    = 1024;
        private const int MAX_REPORT_SIZE_RM = 1024;

        private const int MAX_DEVICES = 32;

        public const int STATE_INIT         = 0;
        public const int STATE_WAIT_SOF     = 1;
        public const int STATE_WAIT_EOF     = 2;
        public const int STATE_WAIT_EOF_CS  = 3;


        /// <summary>
        /// Carry a partly received frame between calls to ProcessByte; inputIndex counts the bytes
        /// stored after the start character, including the final CR.
        /// </summary>
        private int inState;
        private UInt32 inputIndex;
        private byte[] inputBuffer;

        /// <summary>
        /// Multicast delegate: AddMessageHandler combines handlers with +=, so every handler
        /// receives each delivered frame.
        /// </summary>
        public MessageHandler messageHandler;

        /// <summary>
        /// bytesReceived counts every byte fed to ProcessByte, bytesDiscarded counts bytes seen
        /// outside frames plus the stored bytes of an overflowed frame, and checkSumFailures counts
        /// checksummed frames rejected by TestChecksum.
        /// </summary>
        public UInt32 packetsReceived;
        public UInt32 packetsSent;
        public UInt32 checkSumFailures;
        public UInt32 frameOverruns;
        public UInt32 frameUnderruns;
        public UInt32 bytesReceived;
        public UInt32 bytesDiscarded;

        /// <summary>
        /// Histogram of socket read sizes indexed by byte count; it is static, so all instances add
        /// to the same 512 buckets, and reads of 512 bytes or more are not counted.
        /// </summary>
        private static UInt32[] packetSizeCounter = new UInt32[128*4];

        public MonitorInput monitorInput;

        public MonitorOutput monitorOutput;

        SerialPort commPort;

        private BluetoothClient _btClient;
        private bool _btDiscovered;
        private BluetoothDeviceInfo[] _btInfoList;
        private BluetoothAddress _btAddress;
        private NetworkStream _btStream;
        /// <summary>
        /// Set by Open and cleared by Close; every send goes through it, so a send before Open or
        /// after Close fails inside Send or at the flush.
        /// </summary>
        private TextWriter _btWriter;
        private bool _authenticated;
        private AsyncCallback _asyncReaderCallback;
        private object _locker;
        private byte[] _inputSocketBuffer;
        private int _inputSocketBufferSize;
        private int messageCount;
        private int packetCount;

        private int baudRate = 115200;
        private   string portName = "COM1";


        /// <summary>
        /// Crc16 starts from CRC_INIT and applies no final XOR; the two 16-entry tables are indexed
        /// by the low and the high nibble of each step's lookup byte.
        /// </summary>
        private const UInt16 CRC_INIT = 0xffff;
        private const UInt16 CRC_PASS = 0xF0B8;  // (~CRC_INIT);

        private static UInt16[] CrcTableA =
	        {
		        0x0000, 0x1189, 0x2312, 0x329B, 0x4624, 0x57AD, 0x6536, 0x74BF,
		        0x8C48, 0x9DC1, 0xAF5A, 0xBED3, 0xCA6C, 0xDBE5, 0xE97E, 0xF8F7
	        };

	        private static UInt16[] CrcTableB =
	        {
		        0x0000, 0x1081, 0x2102, 0x3183,
		        0x4204, 0x5285, 0x6306, 0x7387,
		        0x8408, 0x9489, 0xA50A, 0xB58B,
		        0xC60C, 0xD68D, 0xE70E, 0xF78F
	        };

         public readonly Guid myServiceGuid = new Guid("{9798D148-607F-461e-B765-3A5F598132B6}");


        /// <summary>
        /// Starts device discovery at once, so DevicesAvailable can turn true by itself while the
        /// caller is still setting up; InquiryLength sets how long each inquiry in the discovery
        /// loop runs.
        /// </summary>
        public RFCOMMDataLink()
        {
            inState = STATE_INIT;
            inputBuffer = new byte[MAX_BUFFER_SIZE];
            inputIndex = 0;
            _locker = new object();
            this._btClient = new BluetoothClient();
            _btClient.InquiryLength = TimeSpan.FromSeconds(2);
            _inputSocketBufferSize = MAX_BUFFER_SIZE;
            runDiscoverDevices(true);
        }

        void DebugOutput(byte b)
        {
                char cc = Convert.ToChar(b);
                String ss = cc.ToString();
        }



        /// <summary>
        /// Runs on the thread started by runDiscoverDevices and repeats inquiries while they return
        /// no device; _btInfoList is replaced on every pass, so readers can see an empty array
        /// before the final, non-empty one.
        /// </summary>
        public void DiscoverDevices()
        {
            int maxDevices = 32;
            bool authenticated = true;
            bool remembered = true;
            bool unknown = false;
            this._btDiscovered = false;

            while (_btDiscovered == false)
            {

                // Only the _authenticated flag comes from the caller, through runDiscoverDevices;
                // the other arguments are fixed here.
                _btInfoList = _btClient.DiscoverDevices(maxDevices, _authenticated, authenticated, remembered, unknown);
                if (_btInfoList.Length > 0)
                {
                    _btDiscovered = true;
                }
            }
        }

        /// <summary>
        /// Stores the flag before the thread starts, so DiscoverDevices reads the new value; as a
        /// background thread it does not keep the process alive on exit.
        /// </summary>
        public void runDiscoverDevices(bool auth)
        {
            this._authenticated = auth;


            ThreadStart ts = new ThreadStart(DiscoverDevices);
            Thread t = new Thread(ts);
            t.IsBackground = true;
            t.Start();

        }

        public bool DevicesAvailable { get { return this._btDiscovered; } }

        /// <summary>
        /// Returns 0 until discovery has succeeded, then the size of the last inquiry result.
        /// </summary>
        public int DeviceCount
        {
            get
            {
                if (_btDiscovered == false) return 0;
                return _btInfoList.Length;
            }
        }


        public void AddMessageHandler(MessageHandler handler)
        {
            this.messageHandler += handler;
        }

        public void AddInputMonitor(MonitorInput inputMon)
        {
            this.monitorInput += inputMon;
        }

        public void AddOutputMonitor(MonitorOutput outputMon)
        {
            this.monitorOutput += outputMon;
        }

        public BluetoothDeviceInfo[] FoundDevices { get { return _btInfoList; } }

        /// <summary>
        /// Returns null before the first inquiry has finished and an empty array while inquiries
        /// still find nothing, because _btDiscovered is set only once the list is non-empty.
        /// </summary>
        public string[] DeviceListByName()
        {
            if (_btInfoList == null) return null;
            int devCnt = _btInfoList.Length;
            String[] sl = new string[devCnt];

            if (_btDiscovered)
            {
                for (int i = 0; i < devCnt; i++)
                {
                    sl[i] = _btInfoList[i].DeviceName;
                }
            }
            return sl;
        }

        /// <summary>
        /// Has the same null and empty cases as DeviceListByName; each entry is the ToString form
        /// of a device address.
        /// </summary>
        public string[] DeviceListByAddress()
        {
            if (_btInfoList == null) return null;
            int devCnt = _btInfoList.Length;
            String[] sl = new string[devCnt];

            if (_btDiscovered)
            {
                for (int i = 0; i < devCnt; i++)
                {
                    sl[i] = _btInfoList[i].DeviceAddress.ToString();
                }
            }
            return sl;

        }

        /// <summary>
        /// Holds a Bluetooth address in text form rather than a serial port name; the setter also
        /// parses it into _btAddress, which is what Open connects to.
        /// </summary>
        public string PortName
        {
            get
            {
                return portName;
            }
            set
            {
                portName = value;
                _btAddress = BluetoothAddress.Parse(value);
            }
        }

        /// <summary>
        /// The setter writes the address text into portName so both properties name the same
        /// device; a null value throws NullReferenceException at ToString.
        /// </summary>
        public BluetoothAddress BtAddress
        {
             get
            {
                return _btAddress;
            }
             set
            {
                _btAddress = value;
                portName = _btAddress.ToString();
            }
        }



        public int BaudRate
        {
            get
            {
                return baudRate;
            }
            set
            {
                baudRate = value;
            }
        }

        /// <summary>
        /// Reports the Bluetooth client's connection state, and is false after Close, which nulls
        /// the client.
        /// </summary>
        public bool IsOpen
        {
            get
            {
                if (_btClient == null) return false;
                return _btClient.Connected;
            }
        }

        public bool Online
        {
            get
            {
                if (commPort == null) return false;
                return commPort.IsOpen;
            }
        }

        /// <summary>
        /// Returns true at once if already connected; otherwise it connects to _btAddress, which
        /// must already be set. Socket and other errors are caught, so a failure shows only as a
        /// false return.
        /// </summary>
        public bool Open()
        {

            if (_btClient == null)
            {
                // Close sets the client to null, so reopening needs a fresh one.
                _btClient = new BluetoothClient();
            }

            if (_btClient.Connected == false)
                {
                    try
                    {
                        _btClient.Connect(_btAddress, BluetoothService.RFCommProtocol);
                        _btStream = _btClient.GetStream();
                        // ISO-8859-1 maps each char from 0 to 255 to the byte of the same value,
                        // so Send's one-char-per-byte strings reach the stream unchanged; NewLine
                        // matches EOF_CHAR.
                        _btWriter = new StreamWriter(_btStream, Encoding.GetEncoding("iso-8859-1"));
                        _btWriter.NewLine = "\r";



                        // The read loop is started only after _btStream has been assigned, because
                        // StartAsyncReaderNs reads from it.
                        _asyncReaderCallback = new AsyncCallback(this.InputSocketHandlerNs);
                        StartAsyncReaderNs();


                    }
                    catch (SocketException err)
                        {
                            String mf = "";
                            switch (err.ErrorCode)
                            {
                                case 10013:
                                    mf = "Authentication required";
                                    break;
                                case 10048:
                                    mf = "There is an existing connection to the remote Service";
                                    break;
                                case 10049:
                                    mf = "Service not running on remote device";
                                    break;
                                case 10064:
                                    mf = "Service not using RFCOMM (huh!!!)";
                                    break;
                                case 10060:
                                    mf = "Timed-out";
                                    break;
                                default:
                                    mf = null;
                                    break;
                            }
                        mf = mf + " (" + ((err.ErrorCode).ToString()) + ") -- ";
                    }
                    catch (Exception err) { }
            }
            else if (_btClient.Connected)
                return true;

            return _btClient.Connected;
        }
        

        /// <summary>
        /// Goes through the BtAddress setter, so portName is updated as well.
        /// </summary>
        public bool Open(BluetoothAddress btAddr)
        {
            BtAddress = btAddr;
            return Open();

        }


        /// <summary>
        /// Detaches the writer first, so later sends fail inside Send. The client is closed,
        /// disposed and dropped only if a writer existed. The pending read then stops, because its
        /// callback finds _btClient null or its read fails, and it does not queue another.
        /// </summary>
        public void Close()
        {
            TextWriter tw = _btWriter;
            _btWriter = null;

            if (tw != null)
            {
                try
                {
                    tw.Close();        // close StreamWriter wrapping Client stream
                }
                catch (Exception thrown)
                {
                    // noop
                }
                this._btClient.Close(); // close underlying stream
                this._btClient.Dispose();

                this._btClient = null;
            }

        }

        /// <summary>
        /// Queues one read of up to MAX_BUFFER_SIZE bytes into a newly allocated buffer and passes
        /// the stream as the state object for InputSocketHandlerNs; it queues nothing and returns
        /// false when the client is gone or not connected.
        /// </summary>
        private bool StartAsyncReaderNs()
        {
	        bool retVal = false;
            // Reads _btClient once, so a Close on another thread cannot null it between the null
            // check and Connected.
            BluetoothClient client = _btClient;
            if (client != null && client.Connected)
            {
                this._inputSocketBuffer = new byte[_inputSocketBufferSize];
                _btStream.BeginRead(
                   _inputSocketBuffer,
                   0,
                   MAX_BUFFER_SIZE,
                   _asyncReaderCallback,
                   _btStream);
                retVal = true;
            }

	        return retVal;
        }

        /// <summary>
        /// Completes one read, feeds its bytes through ProcessByte on this callback thread, records
        /// the read size and queues the next read. Disposal, socket and IO errors end the loop
        /// without queuing another read.
        /// </summary>
        private void InputSocketHandlerNs(IAsyncResult iar)
        {
            NetworkStream ns = (NetworkStream) iar.AsyncState;

            try
            {
                int bytesRead = ns.EndRead(iar);

		        if (iar.IsCompleted)
		        {
			        for (int i = 0; i < bytesRead; i++)
			        {
                        // Bytes go through the parser in arrival order, so one frame can span
                        // several reads and one read can hold several frames.
                        ProcessByte(_inputSocketBuffer[i]);

			        }

                    // A read of 0 bytes means the peer has closed the link. It is counted in
                    // bucket 0, and no further read is queued after it.
                    if (bytesRead < packetSizeCounter.Length)
                    {
                        packetSizeCounter[bytesRead]++;
                    }
                    this.packetCount++;
		        }

                // Reads _btClient once for the same reason as in StartAsyncReaderNs.
                BluetoothClient client = _btClient;
                if (bytesRead > 0 && client != null && client.Connected)
                {
                    StartAsyncReaderNs();
                }

	        }

	        catch(System.ObjectDisposedException)
	        {
	        }
            catch (System.Net.Sockets.SocketException e)
	        {
	        }
            catch (System.IO.IOException e)
            {
                Type xType = e.InnerException.GetType();
                if (typeof(System.ObjectDisposedException) == xType)
                {
                }
            }
        }



        /// <summary>
        /// Clears five counters; bytesReceived and bytesDiscarded keep counting across resets.
        /// </summary>
        public void ResetStatistics()
        {
            this.packetsReceived = 0;
            this.packetsSent = 0;
            this.checkSumFailures = 0;
            this.frameOverruns = 0;
            this.frameUnderruns = 0;
        }

        /// <summary>
        /// This is the top level send routine so that all other Send functions
        /// use this function.
        /// </summary>
        /// 
        /// <param name="data">
        ///    Data to be sent
        /// </param>


        public void Send(byte data)
        {
            // Wraps the byte as a one-char string so the ISO-8859-1 writer emits exactly that
            // byte. The writer buffers, so nothing leaves until SendData or SendRawBytes flushes,
            // and any error, such as a null writer, is swallowed here.
            String sendString = "";
            sendString = sendString + ((char)data);
            try
            {
                _btWriter.Write(sendString);
            }
            catch(Exception thrown)
            {
            }
        }

        /// <summary>
        /// Sends first, then echoes to monitorOutput; CR and LF are shown as a tag followed by the
        /// raw byte, so a CR gives '&lt;','C','R','&gt;' and then 13.
        /// </summary>
        public void SendByte(byte data)
        {
            Send(data);

            if (monitorOutput != null)
            {
                if (data == ASCII_CR)
                {
                    monitorOutput((byte)'<');
                    monitorOutput((byte)'C');
                    monitorOutput((byte)'R');
                    monitorOutput((byte)'>');
                }
                else if (data == ASCII_LF)
                {
                    monitorOutput((byte)'<');
                    monitorOutput((byte)'L');
                    monitorOutput((byte)'F');
                    monitorOutput((byte)'>');
                }
                monitorOutput(data);
            }
        }

        /// <summary>
        /// A null array throws NullReferenceException here, which the public callers catch.
        /// </summary>
        private void SendBytes(byte[] data)
        {
            for (int i = 0; i < data.Length; i++)
            {
                SendByte(data[i]);
            }
        }

        /// <summary>
        /// Sends the bytes with no framing. Send swallows write errors, so this returns false only
        /// if toSend is null or the flush fails.
        /// </summary>
        public bool SendRawBytes(byte[] toSend)
        {
            bool retVal = false;

            try
            {
                SendBytes(toSend);
                // Without this flush the bytes would stay in the writer's buffer.
                _btWriter.Flush();
                retVal = true;
            }
            catch (Exception thrown)
            {
            }

            return retVal;
        }

        /// <summary>
        /// Sends data to the remote RAP device with the proper framing around the sent data.
        /// </summary>
        /// <param name="toSend">
        /// The data to be sent.
        /// </param>
        /// <param name="addChecksum">
        /// true to add the checksum
        /// </param>
        /// <returns>
        /// true is success, false if an exception occured.
        /// </returns>


        public bool SendData(byte[] toSend, bool addChecksum)
        {


            // For payload "AB" with a checksum, the output is '%','A','B',';', four lowercase hex
            // digits of Crc16 over "AB", and then CR; without a checksum it is '$','A','B',CR. The
            // payload must not contain CR, since the receiver ends a frame at the first CR.
            bool retVal = false;

            try
            {
                if (addChecksum)
                {
                    // The CRC covers only the payload, which matches TestChecksum checking the
                    // bytes before CS_CHAR.
                    UInt16 crc = Crc16(toSend, 0, (uint)toSend.Length);
                    SendByte((byte)SOF_CS_CHAR);
                    SendBytes(toSend);
                    SendByte((byte)CS_CHAR);

                    // x4 gives exactly four lowercase hex digits with leading zeros, so 0x0A3F
                    // becomes "0a3f", the fixed width TestChecksum expects.
                    byte[] str = Encoding.ASCII.GetBytes(String.Format("{0:x4}", crc));

                    SendBytes(str);
                    SendByte((byte)EOF_CHAR);
                }
                else
                {
                    SendByte((byte)SOF_CHAR);
                    SendBytes(toSend);
                    SendByte((byte)EOF_CHAR);
                }
                // One flush per frame pushes the whole frame out together.
                _btWriter.Flush();
                retVal = true;
            }
            catch (Exception thrown)
            {

            }

            return retVal;

        }

        private void CheckChar(byte[] buffer, char c)
        {
            for (int j = 0; j < buffer.Length; j++)
            {
                if (Convert.ToChar(buffer[j]) == c)
                {
                    return;
                }
            }
        }

        /// <summary>
        /// This routine processes each character coming from the front-end 
        /// UART. It looks for the SOF/EOF pair and runs the checksum routine
        /// after EOF is detected to process complete packets. Bad checksums 
        /// are discarded as are bytes received outside the SOF/EOF pair. 
        /// </summary>
        /// <param name="data"></param>
        private void ProcessByte(Byte data)
        {
            // Count the number of bytes which have entered processByte(Byte data)

            this.bytesReceived++;

            // If an input monitor has been defined, pass all bytes received 
            // to the monitor for displays.

            if (monitorInput != null)
            {
                // A CR is shown as <CR> and then passed on itself; an LF or a NUL is replaced by
                // <LF> or <0>, and every other byte is passed on unchanged.
                if (data == ASCII_CR)
                {
                    monitorInput((byte)'<');
                    monitorInput((byte)'C');
                    monitorInput((byte)'R');
                    monitorInput((byte)'>');
                    monitorInput(data);
                }
                else if (data == ASCII_LF)
                {
                    monitorInput((byte)'<');
                    monitorInput((byte)'L');
                    monitorInput((byte)'F');
                    monitorInput((byte)'>');
                }
                else if (data == 0)
                {
                    monitorInput((byte)'<');
                    monitorInput((byte)'0');
                    monitorInput((byte)'>');
                }
                else
                {
                    monitorInput(data);
                }
            }

            // START_FRAME, and GET_DATA with a byte that is not a start character, break to the
            // code after the switch, which resets the frame and looks for a start character; every
            // state inside a frame returns instead.
            switch (inState)
            {
                case START_FRAME:
                    break;


                case GET_DATA:
                {
                    // Reset before a start character is recognized, so each frame fills
                    // inputBuffer from index 0.
                    inputIndex = 0;

                    if ((data == SOF_CHAR))
                    {
                        this.inState = STATE_WAIT_EOF;
                        return;
                    }

                    if ((data == SOF_CS_CHAR))
                    {
                        this.inState = STATE_WAIT_EOF_CS;
                        return;
                    }
                   
                    break;
                }

                case STATE_WAIT_EOF:
                {
                    // When 1024 bytes are already held, this byte is dropped, the held count is
                    // added to bytesDiscarded and the parser falls back to START_FRAME, so the
                    // next byte starts a new search for a start character.
                    if (inputIndex < MAX_BUFFER_SIZE)
                    {
                        inputBuffer[inputIndex++] = data;
                    }
                    else
                    {
                        bytesDiscarded += inputIndex;
                        inState = START_FRAME;
                    }

                    if (data == EOF_CHAR)
                    {
                        // The CR has already been stored, so it is overwritten with a 0 terminator
                        // and the length passed on still counts it: "$AB\r" yields A, B, 0 with
                        // length 3.
                        inputBuffer[inputIndex-1] = 0x00;

                        // The handler gets the shared inputBuffer, which the next frame
                        // overwrites, so a handler that keeps the data has to copy it.
                        if (messageHandler != null) messageHandler(inputBuffer, (int)inputIndex);
                        inState = START_FRAME;
                        return;
                    }

                    
                    return;
                }

                case STATE_WAIT_EOF_CS:
                {

                    // Uses the same overflow rule as an unchecked frame.
                    if (inputIndex < MAX_BUFFER_SIZE)
                    {
                        inputBuffer[inputIndex++] = data;
                    }
                    else
                    {
                        bytesDiscarded += inputIndex;
                        inState = START_FRAME;
                    }

                    if (data == EOF_CHAR)
                    {
                        // For "%AB;1a2b\r" the buffer holds A, B, ';', '1', 'a', '2', 'b', CR with
                        // inputIndex 8; TestChecksum finds ';' at index 2 and compares against the
                        // CRC of the two bytes before it.
                        if (TestChecksum(inputBuffer, inputIndex) == true)
                        {
                            String iss = Encoding.ASCII.GetString(inputBuffer);
                            // Replaces CS_CHAR with 0 so the payload ends as a terminated string;
                            // the length passed on still counts the separator, the four digits and
                            // the CR.
                            inputBuffer[inputIndex - 6] = 0x00;
                            if (messageHandler != null) 
                            { 
                                messageHandler(inputBuffer, (int)inputIndex);
                                // Counts only frames that reached a handler.
                                messageCount++;
                            }
                            
                        }

                        else
                        {
                            // A frame that fails the check is dropped whole, without any call to
                            // messageHandler.
                            this.checkSumFailures++;
                        }
                        

                        // Any CR ends the frame, whether it passed the check or not.
                        inState = START_FRAME;
                        return;

                    }

                    return;
                }

                default:
                {
	                // Reached only if inState holds a value that no case handles.
	                throw new Exception("Invalid state in Serial.OnRxChar");
                }
            }


            // If not handled by function, then start looking for SOF or SOF_CS character
            // This should only happen when in START_FRAME state.

            inputIndex = 0;
            // Any byte seen outside a frame moves the parser to GET_DATA; a start character opens
            // a frame at once, and any other byte is counted in bytesDiscarded.
            inState = GET_DATA;

            if (data == SOF_CHAR)
            {
                inState = STATE_WAIT_EOF;
                return;
            }

            if (data == SOF_CS_CHAR)
            {
                inState = STATE_WAIT_EOF_CS;
                return;
            }




            this.bytesDiscarded++;




        }




        /// <summary>
        /// Accepts 0–9, a–f and A–F, so a peer may send the checksum in either case even though
        /// SendData writes lowercase.
        /// </summary>
        private bool IsASCIIHexDigit(byte value)
        {
            if ((value >= '0') && (value <= '9')) return true;
            if ((value >= 'a') && (value <= 'f')) return true;
            if ((value >= 'A') && (value <= 'F')) return true;

            return false;
        }

        private void DebugWrite(byte[] inputBuffer)
        {
            String iss = Encoding.ASCII.GetString(inputBuffer);
        }



        /// <summary>
        /// Expects length to count the payload, CS_CHAR, four hex digits and the CR. Length must be
        /// more than 6, so a frame needs at least one payload byte and "%;1234\r" fails. The digits
        /// are read as a 16-bit value and compared with Crc16 over the length - 6 payload bytes.
        /// </summary>
        private bool TestChecksum(byte[] inputBuffer, uint length)
        {

            bool retVal = false;
            
                if ((length > 6) && 
                    (inputBuffer[length-6] == CS_CHAR) &&
                    IsASCIIHexDigit(inputBuffer[length-5]) &&
                    IsASCIIHexDigit(inputBuffer[length-4]) &&
                    IsASCIIHexDigit(inputBuffer[length-3]) &&
                    IsASCIIHexDigit(inputBuffer[length-2])
                    )
                {
                    // Convert the checksum value into an in-memory string

                    StringBuilder tempStrBuilder = new StringBuilder();
                    tempStrBuilder = tempStrBuilder.Append((char)inputBuffer[length-5]);
                    tempStrBuilder = tempStrBuilder.Append((char)inputBuffer[length-4]);
                    tempStrBuilder = tempStrBuilder.Append((char)inputBuffer[length-3]);
                    tempStrBuilder = tempStrBuilder.Append((char)inputBuffer[length-2]);
                    String testChecksumString = tempStrBuilder.ToString();

                    // Convert the checksum to the UInt16 value.

                    try
                    {
                        UInt16 testChecksumValue = Convert.ToUInt16(testChecksumString, 16);

                        // Calculate the checksum from the data between the SOF_CS and CS_CHAR.

                        UInt16 calcChecksum = Crc16(inputBuffer, 0, length - 6);

                        if (testChecksumValue == calcChecksum)
                        {
                            retVal = true;
                        }
                    }
                    catch (Exception thrown)
                    {
                    }
                }
            
            return retVal;
        }


        /// <summary>
        /// Each step XORs the next data byte into the low byte of crc, shifts crc right by 8, and
        /// XORs in CrcTableA at that mixed byte's low nibble and CrcTableB at its high nibble.
        /// Start is an offset into buffer, and start + length must not pass its end.
        /// </summary>
        public UInt16 Crc16(byte[] buffer, uint start, uint length)
        {
            UInt16 crc = CRC_INIT;

            for (uint i = 0; i < length; i++)
            {
                byte temp = (byte)(crc ^ buffer[i + start]);
                crc = (UInt16)(((crc >> 8) ^ CrcTableA[temp & 0x0F] ^ CrcTableB[(temp >> 4) & 0x0F]));
            }
            return crc;
        }

    }


}
