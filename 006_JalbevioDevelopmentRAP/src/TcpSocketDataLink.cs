using System;
using System.Net;
using System.Net.Sockets;
using System.Diagnostics;
using System.Security.Permissions;
using System.Text;

namespace Jalbevio.Development.RAP
{
	/// <summary>
	/// SocketDataLink implements a TCP/IP socket based
	/// data link for the SimpleDataServer.
	/// </summary>
	public class TcpSocketDataLink: RemoteDataLink
	{
		/// <summary>
		/// A frame starting with '$' carries no checksum; one starting with '%' ends with ';' and
		/// four hex digits of CRC before the carriage return.
		/// </summary>
		public const char SOF_CHAR = '$';
		public const char SOF_CS_CHAR = '%';
		public const char FS_CHAR = ',';
		public const char CS_CHAR = ';';
		public const char SD_CHAR = '"';
		public const char MN_CHAR = ':';
		public const char EOF_CHAR = '\r';
		public const char ASCII_CR = '\r';
		public const char ASCII_LF = '\n';

		const int START_FRAME = 0;
		const int GET_DATA = 1;

		const int MAX_REPORT_SIZE_RM = 33;
		const int MAX_BUFFER_SIZE = 512;

		public const int STATE_INIT = 0;
		public const int STATE_WAIT_SOF = 1;
		public const int STATE_WAIT_EOF = 2;
		public const int STATE_WAIT_EOF_CS = 3;

		/// <summary>
		/// Two 16-entry nibble tables let the CRC step handle the low and high nibble of each byte
		/// separately instead of using a 256-entry table.
		/// </summary>
		static ushort[] CrcTableA = new ushort[16] {0x0000, 0x1189, 0x2312, 0x329B, 0x4624, 0x57AD, 0x6536, 0x74BF,
												  0x8C48, 0x9DC1, 0xAF5A, 0xBED3, 0xCA6C, 0xDBE5, 0xE97E, 0xF8F7};
		static ushort[] CrcTableB = new ushort[16]{0x0000, 0x1081, 0x2102, 0x3183, 0x4204, 0x5285, 0x6306, 0x7387,
									            0x8408, 0x9489, 0xA50A, 0xB58B, 0xC60C, 0xD68D, 0xE70E, 0xF78F};
		const ushort CRC_INIT = 0xFFFF;
		/// <summary>
		/// Running the CRC over the payload plus its own transmitted CRC gives this value when the
		/// frame is intact.
		/// </summary>
		const ushort CRC_PASS = 0xF0B8;	// polynomial 0x8408

		private string             devicePath = null;
		private int                baudRate = 0;
		private EndPoint           _epServer;
		private IPAddress          _ipServerAddress;
		private int                _ipServerPort;
		private Socket             _socket;
		private bool               isOpen = false;
		private TcpClient          _tcpClient;
		private string             _ipAddrStr;
		private NetworkStream      _ns;

		private MessageHandler     messageHandler   = null;
		private MonitorOutput      monitorOutput    = null;
		private MonitorInput       monitorInput     = null;
		private DeviceManagement   deviceManagement;

		// Data for the threaded reader
		private int inState;
		private int msgsReceived;
		private int bytesReceived;
		private int bytesDiscarded;
		private int checkSumFailures;

		private uint inputIndex;
		private byte[] _inputSocketBuffer;
		private int _iputSocketBufferSize;
		private byte[] inputBuffer;

		private AsyncCallback _asyncReaderCallback;

		// variable for interpreting incoming messages
		private int reportCount;		// count of reports sent for debug/logging

		/// <summary>
		/// Create a socket data link object. The portName is
		/// the IP address and the baud rate is the port number
		/// </summary>
		/// <param name="serverIpAddressString">the IP address of the server to connect with</param>
		/// <param name="serverPort">the port of the server on the server system</param>
		public TcpSocketDataLink(string serverIpAddressString, int serverPort)
		{
			_ipServerAddress = IPAddress.Parse(serverIpAddressString);
			_ipServerPort = serverPort;
			_ipAddrStr = serverIpAddressString;
			_epServer = new IPEndPoint(_ipServerAddress, serverPort);
			// The read buffer holds at most one chunk of this many bytes; a frame may span several
			// reads and is assembled in inputBuffer.
			_iputSocketBufferSize = MAX_REPORT_SIZE_RM;
			inputBuffer = new byte[MAX_BUFFER_SIZE];
			inState = STATE_INIT;
			deviceManagement = new DeviceManagement();
			
			// Open replaces this callback with the NetworkStream version, so this one only serves
			// the raw socket path.
			_asyncReaderCallback = new AsyncCallback(InputSocketHandler);
			inputIndex = 0;
		}

		/// <summary>
		/// Create a socket data link object. The portName is
		/// the IP address and the baud rate is the port number
		/// </summary>
		/// <param name="serverIpAddressString">the IP address of the server to connect with</param>
		/// <param name="serverPort">the port of the server on the server system</param>
		/// <param name="max_report_size">the maximum report size expected</param>
		public TcpSocketDataLink(string serverIpAddressString, int serverPort, int max_report_size)
		{
			_ipServerAddress = IPAddress.Parse(serverIpAddressString);
			_ipAddrStr = serverIpAddressString;
			_epServer = new IPEndPoint(_ipServerAddress, serverPort);
			_ipServerPort = serverPort;
			_iputSocketBufferSize = max_report_size;
			inputBuffer = new byte[MAX_BUFFER_SIZE];
			inState = STATE_INIT;
			deviceManagement = new DeviceManagement();
			
			_asyncReaderCallback = new AsyncCallback(InputSocketHandler);
			inputIndex = 0;
		}

		/// <summary>
		/// For a derived link that carries the same frames over another transport: it writes
		/// through SendNs and feeds what it reads to ProcessByte.
		/// </summary>
		/// <param name="max_report_size">the maximum report size expected</param>
		protected TcpSocketDataLink(int max_report_size)
		{
			_iputSocketBufferSize = max_report_size;
			inputBuffer = new byte[MAX_BUFFER_SIZE];
			inState = STATE_INIT;
			deviceManagement = new DeviceManagement();
			inputIndex = 0;
		}

		// Change the IP address and connect to a new remote unit
		public void SetIPAddress(string addr)
		{
			_ipServerAddress = IPAddress.Parse(addr);
			_ipAddrStr = addr;
			// The endpoint and address string are rebuilt; an existing connection stays on the old address until
			// Close and Open are called again.
			_epServer = new IPEndPoint(_ipServerAddress, _ipServerPort);		
		}

		//
		// get the threaded input reader going
		private bool StartAsyncReader()
		{
			bool bRtn = false;
			if (_socket.Connected)
			{
		        _inputSocketBuffer = new byte[_iputSocketBufferSize];
				// The socket itself is passed as state so the callback can finish the receive on
				// the same object.
				_socket.BeginReceive(_inputSocketBuffer, 0, _iputSocketBufferSize, SocketFlags.None, _asyncReaderCallback, (Object)_socket);
		
				bRtn = true;
			}
			return bRtn;
		}

		// 
		// get the threaded input reader going
		private bool StartAsyncReaderNs()
		{
			bool bRtn = false;
			if(  _tcpClient.Connected )
			{
				_inputSocketBuffer = new byte[_iputSocketBufferSize];
				// Each completed read calls this again, so only one read is outstanding at a time
				// and the shared buffer is not overwritten mid-parse.
				_ns.BeginRead( _inputSocketBuffer, 0, _iputSocketBufferSize, _asyncReaderCallback, (Object)_ns);
				bRtn = true;
			}
			return bRtn;
		}

		/// <summary>
		/// Connect the data socket for this data link.
		/// This is called when RemoteDataLink.Open is called
		/// </summary>
		public bool connectSocket()
		{
			bool rtn = true;
			try
			{
				_socket = new Socket(AddressFamily.InterNetwork,
									 SocketType.Stream,
									 ProtocolType.Tcp);
				_socket.SetSocketOption(SocketOptionLevel.Tcp, SocketOptionName.AcceptConnection, true);
				_socket.SetSocketOption(SocketOptionLevel.Tcp, SocketOptionName.AcceptConnection, true);
				_socket.SetSocketOption(SocketOptionLevel.Tcp, SocketOptionName.Debug, true);
				_socket.NoDelay = true;

				_socket.Connect(_epServer);
				
				_asyncReaderCallback = new AsyncCallback(InputSocketHandler);
			}
			catch(SocketException)
			{
				rtn = false;
			}
			return rtn;
		}

		/// <summary>
		/// Connect the data socket for this data link using the NetworkStream handler callback.
		/// This is called when RemoteDataLink.Open is called
		/// </summary>
		public bool connectNetworkStream()
		{
			bool rtn = true;
			try
			{
				_tcpClient = new TcpClient(_ipAddrStr, _ipServerPort);
				_tcpClient.NoDelay = true;
				_ns = _tcpClient.GetStream();
				Socket s = _tcpClient.Client;
				s.SetSocketOption( SocketOptionLevel.Socket, SocketOptionName.KeepAlive, true);
				// Incoming data then goes to InputSocketHandlerNs, which reads from _ns rather
				// than _socket.
				_asyncReaderCallback = new AsyncCallback( InputSocketHandlerNs);
			}
			catch(SocketException )
			{
				rtn = false;
			}
			return rtn;
		}

		public bool Open()
		{
			bool   rtn = false;

			// Open can be called repeatedly; a live connection on either transport is kept as it
			// is.
			if( isOpen )
			{
				if( _socket != null && _socket.Connected)
					return true;
				if( _tcpClient != null && _tcpClient.Connected )
					return true;
			}

			try
			{
				rtn = connectNetworkStream();
				isOpen = rtn;
				if(isOpen)
				{
					StartAsyncReaderNs();
				}
				else
				{
					// This is caught just below, so a failed connect shows only as a false return.
					throw new System.ApplicationException("TcpSocketDataLink.Open() failed");
				}
			}
			catch(Exception )
			{
			}
			
			return rtn;
		}


		public void SocketConnectedCB( IAsyncResult iar )
		{
			try
			{
				_socket.EndConnect(iar);
				isOpen = true;
				StartAsyncReader();
			}
			catch(SocketException )
			{
			}
		}

		// =========================
		// If a unit disconnects, disconnect the network data stream
		// to prepare for a reconnect cycle
		public bool disconnectNs()
		{
			_ns.Close();
			_ns = null;
			_tcpClient.Close();
			_tcpClient = null;
			return true;
		}

		/// <summary>
		/// Closes this data link object
		/// </summary>
		public void Close()
		{
			if(isOpen)
			{
				// If the peer has already dropped, the client and stream are left as they are and
				// only the open flag is cleared.
				if( _tcpClient.Connected )
				{
					disconnectNs();
				}
				isOpen = false;
			}
		}

		/// <summary>
		/// Sends data over the network stream. The data transfer
		/// will block until all data has been written.
		/// </summary>
		/// <param name="toSend">bytes to send</param>
		/// <param name="addChecksum">if true, add a checksum to the transmittted data</param>
		/// <returns>true if succesful</returns>
		public bool SendData(byte[] toSend, bool addChecksum)
		{
			// Start character, ';', four hex digits and the end character around the payload.
			byte[] pkt = new byte[toSend.Length + 7];
			uint ii = 0;
			bool rtn = false;

			try
			{
				if (addChecksum)
				{
					// The CRC covers only the payload, not the start character, so the receiver
					// checks bytes from after the start character up to the ';'.
					ushort crc = Crc16(toSend, 0, (uint)toSend.Length);

					pkt[ii++] = (byte)SOF_CS_CHAR;
					for (int i = 0; i < toSend.Length; i++)
					{
						pkt[ii++] = toSend[i];
					}
					pkt[ii++] = (byte)CS_CHAR;
					// Lower-case four-digit hex, for example 0x1a2b is sent as "1a2b";
					// TestChecksum accepts either case.
					byte[] crcString = System.Text.ASCIIEncoding.ASCII.GetBytes(String.Format("{0:x4}", crc));
					pkt[ii++] = crcString[0];
					pkt[ii++] = crcString[1];
					pkt[ii++] = crcString[2];
					pkt[ii++] = crcString[3];
					pkt[ii++] = (byte)EOF_CHAR;
				}
				else
				{
					// The unchecked frame starts with '$', the no-checksum start marker.
					pkt[ii++] = (byte)SOF_CHAR;
					for (int i = 0; i < toSend.Length; i++)
					{
						pkt[ii++] = toSend[i];
					}
					pkt[ii++] = (byte)EOF_CHAR;
				}
	
				rtn = SendNs( pkt, (int)ii);
			}
			catch(Exception)
			{
			}
			return rtn;
		}

		// =======================
		//
		private bool SendSocket(byte[] packet, int length)
		{
			int sent = 0;
			int bytesRemaining = length;
			int bytesToSend = bytesRemaining;

			while (sent < bytesToSend)
			{
				// Send may accept fewer bytes than asked, so the loop continues from the new
				// offset until all are sent.
				int bytesThisTime = _socket.Send(packet, sent, bytesRemaining, SocketFlags.None);
				sent += bytesThisTime;
				bytesRemaining -= bytesThisTime;
			}
			return true;
		}


		// =======================
		//
		protected virtual bool SendNs(byte[] packet, int length)
		{
			// Write blocks until the whole packet is accepted; an IOException propagates to
			// SendData, which returns false.
			_ns.Write( packet, 0, length);
			return true;
		}

		// ===============================
		// We'll just send to the network stream ...
		private bool SendToNetwork( byte[] packet, int length)
		{
			bool rtn = SendNs( packet, length );
			return rtn;
		}


		// =======================

		protected void ProcessByte(byte data)
		{
			bytesReceived++;
			if (monitorInput != null)
			{
				// The carriage return is shown as "<CR>" and then passed on, so monitor lines
				// still break at frame ends.
				if (data == (byte)EOF_CHAR)
				{
					monitorInput((byte)'<');
					monitorInput((byte)'C');
					monitorInput((byte)'R');
					monitorInput((byte)'>');
					monitorInput(data);
				}
				else if (data == (byte)ASCII_LF)
				{
					monitorInput((byte)'<');
					monitorInput((byte)'L');
					monitorInput((byte)'F');
					monitorInput((byte)'>');
				}

                else if (data == (byte)0)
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

			switch (inState)
			{
				// The byte that moves the parser out of STATE_INIT is not checked for a start
				// character, so a frame whose start byte arrives first is lost.
				case STATE_INIT:
					inputIndex = 0;
					inState = STATE_WAIT_SOF;
					break;
				case STATE_WAIT_SOF:
					break;

				case STATE_WAIT_EOF:
					if (inputIndex < MAX_BUFFER_SIZE)
					{
						inputBuffer[inputIndex++] = data;
					}
					else
					{
						// On overflow the frame is dropped, but the byte that overflowed is still
						// tested for end of frame below.
						bytesDiscarded += (int)inputIndex;
						inState = STATE_INIT;
					}
					if (data == (byte)EOF_CHAR)
					{
						// Force a trailing nul at the end of the input buffer
						inputBuffer[inputIndex-1] = (byte)0;

						// Put the received data through the message handler
						if (messageHandler != null)
						{
							messageHandler(inputBuffer, (int)inputIndex);
						}
						
						inState = STATE_INIT;
						return;
					}
					return;

				case STATE_WAIT_EOF_CS:
					if (inputIndex < MAX_BUFFER_SIZE)
					{
						inputBuffer[inputIndex++] = data;
					}
					else
					{
						bytesDiscarded += (int)inputIndex;
						inState = STATE_INIT;
					}
					if (data == (byte)EOF_CHAR)
					{
						int len;
						
						if (TestChecksum(inputBuffer, inputIndex))
						{
							// Drops ';', four hex digits and the end character, for example 20
							// bytes gives 14 payload bytes, and a nul goes at index 14.
							len = (int)inputIndex - 6;
							inputBuffer[len] = 0;
							// Put the received data through the message handler
							if (messageHandler != null)
							{
								msgsReceived++;
								messageHandler(inputBuffer, len);
							}
						}
						else
						{
							checkSumFailures++;
						}

						inState = STATE_INIT;
						return;
					}
					return;
				default:
					throw new Exception("Invalid state in Serial.OnRxChar");
			}

			// Always start with a Start of Frame character
			if (data == (byte)SOF_CHAR)
			{
				inState = STATE_WAIT_EOF;
				return;
			}
			else if (data == (byte)SOF_CS_CHAR)
			{
				inState = STATE_WAIT_EOF_CS;
				return;
			}
			bytesDiscarded++;
		}

		// =================================
		// Asynchronous callback which reads data from the stream
		//
		private void InputSocketHandler(IAsyncResult iar)
		{
			Socket s = (Socket)iar.AsyncState;
			int rxCount;

			try
			{
				// Read returns count of bytes read
				rxCount = s.EndReceive(iar);
			
				if (iar.IsCompleted)
				{
		      
		            for (int i = 0; i < rxCount; i++)
		            {
						ProcessByte(_inputSocketBuffer[i]);
		            }
		            // Besides the per-byte parsing, the raw chunk is handed to messageHandler as
		            // well, with no null check.
		            messageHandler(_inputSocketBuffer, rxCount);

            		reportCount++;
				}
				
				if (s.Connected)
				{
					StartAsyncReader();
				}
				else
				{
		        	Close();
				}
			}
			catch(ObjectDisposedException )
			{
			}
		}

		// =================================
		// Asynchronous callback which reads data from the stream
		//
		private void InputSocketHandlerNs(IAsyncResult iar)
		{
			NetworkStream n = (NetworkStream)iar.AsyncState;
			int rxCount;

			try
			{
				// Read returns count of bytes read
				rxCount = n.EndRead(iar);
				if (iar.IsCompleted)
				{
					for (int i = 0; i < rxCount; i++)
					{
						ProcessByte(_inputSocketBuffer[i]);
					}
					reportCount++;
				}

				// a zero-byte read means the unit closed the connection
				if (rxCount == 0)
				{
					Close();
				}
				else if (_tcpClient.Connected)
				{
					StartAsyncReaderNs();
				}
			}
			catch(ObjectDisposedException )
			{
			}
			catch (SocketException)
			{
			}
			catch (System.IO.IOException)
			{
			}
			// disconnectNs may clear _ns and _tcpClient while this runs on the reader thread.
			catch (NullReferenceException)
			{
			}
		}


		private bool IsASCIIHexDigit(byte value)
		{
			if ((value >= (byte)'0') && (value <= (byte)'9'))
				{ return true; }
			if ((value >= (byte)'A') && (value <= (byte)'F'))
				{ return true; }
			if ((value >= (byte)'a') && (value <= (byte)'f'))
				{ return true; }
			return false;
		}

		private bool TestChecksum(byte[] inputBuffer, uint length)
		{
			bool rtn = false;

			// validate checksum closing character and chars
			if ((length > 6) && (inputBuffer[length-6] == (byte)CS_CHAR) &&
				IsASCIIHexDigit(inputBuffer[length-5]) &&
				IsASCIIHexDigit(inputBuffer[length-4]) &&
				IsASCIIHexDigit(inputBuffer[length-3]) &&
				IsASCIIHexDigit(inputBuffer[length-2]))
			{
				StringBuilder sb = new StringBuilder();
				sb = sb.Append((char)inputBuffer[length-5]);
				sb = sb.Append((char)inputBuffer[length-4]);
				sb = sb.Append((char)inputBuffer[length-3]);
				sb = sb.Append((char)inputBuffer[length-2]);
				string chksum = sb.ToString();
				try
				{
					ushort check = Convert.ToUInt16(chksum, 16);
					// The CRC runs over everything before ';', which is the payload the sender
					// checksummed.
					ushort crc = Crc16(inputBuffer, 0, length - 6);

        			if (check == crc)
					{ rtn = true; }

				}
				catch(Exception)
				{
					// nop - just return false
				}
			}

			return rtn;
		}
		
		//  Use the table look-ups to calculate a CRC
		public ushort Crc16(byte[] buffer, uint start, uint length)
		{
		  byte tmp;
		  ushort crc = CRC_INIT;
		  for (int ii = 0; ii < length; ii++)
		  {
		    // Combines the current low CRC byte with the incoming byte; its two nibbles pick
		    // entries from the two tables.
		    tmp = (byte)(crc ^ buffer[ii + start]);
		    crc = (ushort)((crc >> 8) ^ CrcTableA[tmp & 0xF] ^ CrcTableB[tmp >> 4]);
		  }
		  return crc;
		}


		/// <summary>
		/// Create a string representation of the server
		/// address and port.
		/// </summary>
		///
		public string PortName
		{
			get{return devicePath;}
			set
			{
				devicePath = _ipServerAddress.ToString() + ":" + _ipServerPort;
			}
		}

		/// <summary>
		/// Get or set the baud rate for this data link
		/// </summary>
		///
		public int BaudRate
		{
			get{return baudRate;}
			// Stored only; it has no effect on a TCP link.
			set{baudRate = value;}
		}

		/// <summary>
		///  If set, this function will be called by the data
		/// link object when input is received for processing.
		/// </summary>
		public void AddMessageHandler(MessageHandler handler)
		{
			// Handlers are combined with +=, so adding the same handler twice makes it run twice
			// per message.
			messageHandler += handler;
		}
		
		/// <summary>
		///  Trace data input to the link object.
		/// </summary>
		public void AddInputMonitor(MonitorInput inputMon)
		{
			monitorInput += inputMon;
		}

		/// <summary>
		///  Trace data output from the link object.
		/// </summary>
		public void AddOutputMonitor(MonitorOutput outputMon)
		{
			monitorOutput += outputMon;
		}
	}
}
