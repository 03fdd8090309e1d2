using System;
using System.Linq;
using System.Net.Sockets;
using HidSharp;

namespace Jalbevio.Development.RAP
{
	/// <summary>
	/// HidDataLink carries RAP frames to the instrument over USB HID. The framing, checksum and
	/// frame parser are TcpSocketDataLink's; here each frame is written as output reports (report
	/// ID 0, zero padded) and each input report, less its report ID byte, is parsed.
	/// When the environment variable JALBEVIO_RAP_ENDPOINT holds host:port, FindDevices reports
	/// that endpoint as the only device ("tcp:host:port"), while something listens there, and Open
	/// reaches it through a TcpSocketDataLink, so a stand-in instrument is spoken to with the same
	/// frames.
	/// </summary>
	public class HidDataLink : TcpSocketDataLink, RemoteDataLink
	{
		public const string ENDPOINT_VARIABLE = "JALBEVIO_RAP_ENDPOINT";
		public const string TCP_PREFIX = "tcp:";

		const int MAX_REPORT_SIZE_RM = 33;

		private uint               vendorId;
		private uint               productId;
		private string             devicePath = null;
		private bool               isOpen = false;
		private HidStream          _hidStream;
		private byte[]             _inputReport;
		private AsyncCallback      _asyncReaderCallback;

		// The link to the endpoint, and the handlers it is given when it is made.
		private TcpSocketDataLink  _tcpLink;
		private string             _tcpLinkPath;
		private MessageHandler     messageHandler   = null;
		private MonitorOutput      monitorOutput    = null;
		private MonitorInput       monitorInput     = null;

		/// <summary>
		/// Create a HID data link for the devices with this vendor and product id.
		/// </summary>
		public HidDataLink(uint vendorId, uint productId) : base(MAX_REPORT_SIZE_RM)
		{
			this.vendorId = vendorId;
			this.productId = productId;
			_asyncReaderCallback = new AsyncCallback(InputReportHandler);
		}

		/// <summary>
		/// Fills the arrays with the paths and names of the devices found, as many as they hold,
		/// and returns how many were filled.
		/// </summary>
		public int FindDevices(ref string[] devicePaths, ref string[] deviceNames)
		{
			string endpoint = Environment.GetEnvironmentVariable(ENDPOINT_VARIABLE);
			if (!string.IsNullOrEmpty(endpoint))
			{
				// Like a HID device, the endpoint is present only while it accepts a connection.
				try
				{
					using (TcpClient probe = new TcpClient(EndpointHost(endpoint), EndpointPort(endpoint)))
					{
					}
				}
				catch (SocketException)
				{
					return 0;
				}
				devicePaths[0] = TCP_PREFIX + endpoint;
				deviceNames[0] = endpoint;
				return 1;
			}

			int count = 0;
			foreach (HidDevice device in FindHidDevices())
			{
				if (count >= devicePaths.Length || count >= deviceNames.Length)
					break;
				devicePaths[count] = device.DevicePath;
				try
				{
					deviceNames[count] = device.GetProductName();
				}
				catch (Exception)
				{
					deviceNames[count] = device.DevicePath;
				}
				count++;
			}
			return count;
		}

		private HidDevice[] FindHidDevices()
		{
			return DeviceList.Local.GetHidDevices((int)vendorId, (int)productId, null, null).ToArray();
		}

		/// <summary>
		/// The device path as FindDevices reports it.
		/// </summary>
		public new string PortName
		{
			get { return devicePath; }
			set { devicePath = value; }
		}

		public new bool Open()
		{
			if (devicePath != null && devicePath.StartsWith(TCP_PREFIX))
			{
				return OpenEndpoint();
			}

			// Open can be called repeatedly; an open device is kept as it is.
			if (isOpen)
			{
				return true;
			}

			try
			{
				HidDevice device = FindHidDevices().FirstOrDefault(d => d.DevicePath == devicePath);
				if (device != null && device.TryOpen(out _hidStream))
				{
					_hidStream.ReadTimeout = System.Threading.Timeout.Infinite;
					isOpen = true;
					StartAsyncReader();
				}
			}
			catch (Exception)
			{
			}
			return isOpen;
		}

		private bool OpenEndpoint()
		{
			if (_tcpLink == null || _tcpLinkPath != devicePath)
			{
				if (_tcpLink != null)
					_tcpLink.Close();
				string endpoint = devicePath.Substring(TCP_PREFIX.Length);
				_tcpLink = new TcpSocketDataLink(EndpointHost(endpoint), EndpointPort(endpoint), MAX_REPORT_SIZE_RM);
				_tcpLinkPath = devicePath;
				if (messageHandler != null)
					_tcpLink.AddMessageHandler(messageHandler);
				if (monitorInput != null)
					_tcpLink.AddInputMonitor(monitorInput);
				if (monitorOutput != null)
					_tcpLink.AddOutputMonitor(monitorOutput);
			}
			return _tcpLink.Open();
		}

		private static string EndpointHost(string endpoint)
		{
			return endpoint.Substring(0, endpoint.LastIndexOf(':'));
		}

		private static int EndpointPort(string endpoint)
		{
			return int.Parse(endpoint.Substring(endpoint.LastIndexOf(':') + 1));
		}

		//
		// get the threaded input reader going
		private bool StartAsyncReader()
		{
			_inputReport = new byte[_hidStream.Device.GetMaxInputReportLength()];
			// Each completed read calls this again, so only one read is outstanding at a time.
			_hidStream.BeginRead(_inputReport, 0, _inputReport.Length, _asyncReaderCallback, _hidStream);
			return true;
		}

		/// <summary>
		/// Closes this data link object
		/// </summary>
		public new void Close()
		{
			if (_tcpLink != null)
			{
				_tcpLink.Close();
			}
			if (isOpen)
			{
				isOpen = false;
				_hidStream.Close();
				_hidStream = null;
			}
		}

		public new bool SendData(byte[] toSend, bool addChecksum)
		{
			if (devicePath != null && devicePath.StartsWith(TCP_PREFIX))
			{
				return _tcpLink != null && _tcpLink.SendData(toSend, addChecksum);
			}
			if (!isOpen)
			{
				return false;
			}
			return base.SendData(toSend, addChecksum);
		}

		// =======================
		// The framed packet goes out in output reports: report ID 0, then as many packet bytes
		// as fit, zero padded. The receiver discards the padding between frames.
		protected override bool SendNs(byte[] packet, int length)
		{
			byte[] report = new byte[_hidStream.Device.GetMaxOutputReportLength()];
			for (int sent = 0; sent < length; sent += report.Length - 1)
			{
				Array.Clear(report, 0, report.Length);
				Array.Copy(packet, sent, report, 1, Math.Min(report.Length - 1, length - sent));
				_hidStream.Write(report, 0, report.Length);
			}
			return true;
		}

		// =================================
		// Asynchronous callback which reads input reports; the report ID byte is skipped.
		//
		private void InputReportHandler(IAsyncResult iar)
		{
			HidStream hs = (HidStream)iar.AsyncState;

			try
			{
				int rxCount = hs.EndRead(iar);
				for (int i = 1; i < rxCount; i++)
				{
					ProcessByte(_inputReport[i]);
				}

				if (isOpen && hs == _hidStream)
				{
					StartAsyncReader();
				}
			}
			catch (ObjectDisposedException)
			{
			}
			catch (System.IO.IOException)
			{
				// The device was unplugged.
				isOpen = false;
			}
		}

		public new void AddMessageHandler(MessageHandler handler)
		{
			messageHandler += handler;
			base.AddMessageHandler(handler);
			if (_tcpLink != null)
				_tcpLink.AddMessageHandler(handler);
		}

		public new void AddInputMonitor(MonitorInput inputMon)
		{
			monitorInput += inputMon;
			base.AddInputMonitor(inputMon);
			if (_tcpLink != null)
				_tcpLink.AddInputMonitor(inputMon);
		}

		public new void AddOutputMonitor(MonitorOutput outputMon)
		{
			monitorOutput += outputMon;
			base.AddOutputMonitor(outputMon);
			if (_tcpLink != null)
				_tcpLink.AddOutputMonitor(outputMon);
		}
	}
}
