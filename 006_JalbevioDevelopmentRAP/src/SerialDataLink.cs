/*
 * Sends and receives framed text messages over a serial port. Open creates or reopens the
 * SerialPort with the stored baud rate and name and hooks DataReceiver to its DataReceived event.
 * DataReceiver reads whatever has arrived and feeds each char to OnRxChar, a state machine that
 * collects '$'…CR frames and checksummed '%'…;xxxx CR frames and passes complete ones to
 * messageHandler. SendData writes the same two frame shapes byte by byte through Send, and both
 * directions echo bytes to the monitor delegates.
 */
namespace Jalbevio.Development.RAP
{
    using System;
    using System.IO.Ports;
    using System.Net.NetworkInformation;
    using System.Net.Sockets;
    using System.Text;
    using System.Timers;
    using System.Data;



    /// <summary>
    /// Each instance has its own parser state, counters and monitors; OnRxChar runs on the thread
    /// SerialPort uses to raise DataReceived, not on the caller's thread.
    /// </summary>
    public class SerialDataLink : RemoteDataLink
    {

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
        /// These share their values with STATE_INIT and STATE_WAIT_SOF, so the initial state is
        /// handled as START_FRAME.
        /// </summary>
        private const int START_FRAME    = 0;
        private const int GET_DATA       = 1;

        private const int MAX_BUFFER_SIZE    = 1024;

        public const int STATE_INIT         = 0;
        public const int STATE_WAIT_SOF     = 1;
        public const int STATE_WAIT_EOF     = 2;
        public const int STATE_WAIT_EOF_CS  = 3;


        /// <summary>
        /// Carry a partly received frame between calls to OnRxChar; inputIndex counts stored bytes,
        /// including the final CR.
        /// </summary>
        private int inState;
        private UInt32 inputIndex;
        private byte[] inputBuffer;

        public MessageHandler messageHandler;

        public UInt32 packetsReceived;
        public UInt32 packetsSent;
        public UInt32 checkSumFailures;
        public UInt32 frameOverruns;
        public UInt32 frameUnderruns;
        /// <summary>
        /// bytesReceived counts every byte entering OnRxChar; bytesDiscarded counts bytes outside
        /// frames plus the stored bytes of an overflowed frame.
        /// </summary>
        public UInt32 bytesReceived;
        public UInt32 bytesDiscarded;


        public MonitorInput monitorInput;

        public MonitorOutput monitorOutput;

        SerialPort commPort;


        private int baudRate = 115200;
        private   String portName = "COM1";


        /// <summary>
        /// Crc16 starts from CRC_INIT with no final XOR, looking up each step's byte by low nibble
        /// in CrcTableA and by high nibble in CrcTableB.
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


        /// <summary>
        /// Opens nothing; the port is created in Open.
        /// </summary>
        public SerialDataLink()
        {
            inState = STATE_INIT;
            inputBuffer = new byte[MAX_BUFFER_SIZE];
            inputIndex = 0;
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


        /// <summary>
        /// Reads commPort once so a concurrent Close, which nulls the field, cannot change it
        /// mid-call; if the port closes after the check, ReadExisting throws
        /// InvalidOperationException and the call ends quietly.
        /// </summary>
        public void DataReceiver(object sender, SerialDataReceivedEventArgs e)
        {
            SerialPort port = commPort;
            if (port == null || !port.IsOpen) return;
            String str;
            try
            {
                str = port.ReadExisting();
            }
            catch (InvalidOperationException)
            {
                return;
            }
            // Each char is cut to its low 8 bits, so the bytes OnRxChar sees depend on how the
            // port's Encoding decoded the incoming data.
            for (int i = 0; i < str.Length; i++)
             OnRxChar((byte)str[i]);
        }

        /// <summary>
        /// Stored only, like BaudRate; a new value takes effect at the next Open of a closed port.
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
        /// IsOpen and Online report the same thing, and both are false after Close has nulled the
        /// port.
        /// </summary>
        public bool IsOpen
        {
            get
            {
                if (commPort == null) return false;
                return commPort.IsOpen;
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
        /// The first call builds a port with placeholder settings and replaces the baud rate and
        /// name before opening; a later call on a closed port reapplies both and reopens it. An
        /// open port returns true without applying changed settings, and errors from
        /// SerialPort.Open reach the caller.
        /// </summary>
        public bool Open()
        {
            if (commPort == null)
            {
                commPort = new SerialPort("COM1",  // initial portname
                    9600,                          // initial baudrate
                    Parity.None,                   // initial parity
                    8,                             // initial databits
                    StopBits.One                   // initial stop bits
                    );  

                // Register our DataReceiver interupt

                commPort.DataReceived += new SerialDataReceivedEventHandler(DataReceiver);
                // A write that takes longer than 20 ms throws, which makes SendData or
                // SendRawBytes return false.
                commPort.WriteTimeout = 20;
                commPort.ReadTimeout = 10;
                commPort.BaudRate = baudRate;
                commPort.PortName = portName;
                commPort.Open();
            }
            else
            {
                if (commPort.IsOpen) return true;
                commPort.BaudRate = baudRate;
                commPort.PortName = portName;
                commPort.Open();
            }

            return commPort.IsOpen;
        }

        /// <summary>
        /// Stores both values before calling Open, so they apply unless the port is already open.
        /// </summary>
        public bool Open(int bdRate, string ptName)
        {
            baudRate = bdRate;
            portName = ptName;

            return Open();
        }

        /// <summary>
        /// Must follow an Open, because a null commPort throws NullReferenceException; nulling the
        /// field makes DataReceiver ignore late events.
        /// </summary>
        public void Close()
        {
            commPort.Close();
            commPort.Dispose();
            commPort = null;
        }



        /// <summary>
        /// Clears five counters; bytesReceived and bytesDiscarded are left as they are.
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
            // Sends one char per byte; the port's Encoding turns the char back into the byte
            // actually written.
            String sendString = "";
            sendString = sendString + ((Char)data);
            // A failed write throws, so SendData and SendRawBytes report it.
            commPort.Write(sendString);
        }

        /// <summary>
        /// Echoes after sending, showing CR and LF as a &lt;CR&gt; or &lt;LF&gt; tag followed by
        /// the raw byte.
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

        private void SendBytes(byte[] data)
        {
            for (int i = 0; i < data.Length; i++)
            {
                SendByte(data[i]);
            }
        }

        /// <summary>
        /// Sends with no framing and no flush step; false means toSend was null or a write threw,
        /// which can happen after part of the data has already gone out.
        /// </summary>
        public bool SendRawBytes(byte[] toSend)
        {
            bool retVal = false;

            try
            {
                SendBytes(toSend);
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
            // Payload "AB" goes out as '%','A','B',';', four lowercase hex digits, CR when
            // checksummed, or as '$','A','B',CR when not; a CR inside the payload would end the
            // receiver's frame early.
            bool retVal = false;

            try
            {
                if (addChecksum)
                {
                    // The CRC covers only the payload bytes, which is what TestChecksum
                    // recomputes.
                    UInt16 crc = Crc16(toSend, 0, (uint)toSend.Length);
                    SendByte((byte)SOF_CS_CHAR);
                    SendBytes(toSend);
                    SendByte((byte)CS_CHAR);

                    // Always four lowercase hex digits with leading zeros, for example "0a3f".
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
                retVal = true;
            }
            catch (Exception thrown)
            {

            }

            return retVal;

        }

        /// <summary>
        /// This routine processes each character coming from the front-end 
        /// UART. It looks for the SOF/EOF pair and runs the checksum routine
        /// after EOF is detected to process complete packets. Bad checksums 
        /// are discarded as are bytes received outside the SOF/EOF pair. 
        /// </summary>
        /// <param name="data"></param>
        private void OnRxChar(byte data)
        {
            // Count the number of bytes which have entered OnRxChar(Byte data)

            this.bytesReceived++;

            // If an input monitor has been defined, pass all bytes received 
            // to the monitor for displays.

            if (monitorInput != null)
            {
                // A CR is shown as <CR> and then passed on; an LF or a NUL is replaced by its tag,
                // and other bytes pass unchanged.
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

            // Non-frame states break to the code below, which resets and looks for a start
            // character; states inside a frame return.
            switch (inState)
            {
                case START_FRAME:
                    break;


                case GET_DATA:
                {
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


                    // With 1024 bytes already held, this byte is dropped, the held count is added
                    // to bytesDiscarded and the parser returns to START_FRAME.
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
                        // The stored CR becomes a 0 terminator and the length still counts it:
                        // "$AB\r" gives A, B, 0 with length 3.
                        inputBuffer[inputIndex-1] = 0x00;
                        // Runs on the DataReceived thread and gets the shared inputBuffer, which
                        // the next frame overwrites.
                        if (messageHandler != null) messageHandler(inputBuffer, (int)inputIndex);
                        inState = START_FRAME;
                        return;
                    }

                    
                    return;
                }

                case STATE_WAIT_EOF_CS:
                {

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
                        // For "%AB;1a2b\r", inputIndex is 8 and the ';' sits at index 2, so the
                        // CRC is checked over the 2 payload bytes.
                        if (TestChecksum(inputBuffer, inputIndex) == true)
                        {
                            // Ends the payload at the separator; the length passed on still
                            // includes the separator, the digits and the CR.
                            inputBuffer[inputIndex - 6] = 0x00;
                            if (messageHandler != null) messageHandler(inputBuffer, (int)inputIndex);
                        }
                        else
                        {
                            // A rejected frame is dropped with no handler call.
                            this.checkSumFailures++;

                        }

                        inState = START_FRAME;
                        return;

                    }
                    return;
                }

                default:
                {
	                // Reached only when inState holds a value no case handles.
	                throw new Exception("Invalid state in Serial.OnRxChar");
                }
            }


            // If not handled by function, then start looking for SOF or SOF_CS character
            // This should only happen when in START_FRAME state.

            inputIndex = 0;
            // A start character opens a frame at once; any other byte outside a frame counts as
            // discarded.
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
        /// Accepts either case, so a checksum in uppercase also passes.
        /// </summary>
        private bool IsASCIIHexDigit(byte value)
        {
            if ((value >= '0') && (value <= '9')) return true;
            if ((value >= 'a') && (value <= 'f')) return true;
            if ((value >= 'A') && (value <= 'F')) return true;

            return false;
        }

        /// <summary>
        /// Requires length over 6, CS_CHAR at length - 6 and four hex digits before the CR; the
        /// digits are compared with Crc16 over the first length - 6 bytes, so a frame with an empty
        /// payload always fails.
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
        /// XORs each byte into crc's low byte, shifts crc right by 8 and XORs in the two
        /// nibble-table entries; start + length must stay within buffer.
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
