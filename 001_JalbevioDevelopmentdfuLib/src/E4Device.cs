using System;
using Jalbevio.Development.RAP;
using Jalbevio.Development.E4Remote;

namespace Jalbevio.Development.dfuLib
{
	/// <summary>
	/// E4Device class contains device specific information
	/// for the DFU class.
	/// </summary>
	public class E4Device
	{
		/// <summary>
		/// Defaults to empty rather than null, so callers can compare or concatenate the paths
		/// before they are assigned.
		/// </summary>
		private string m_RemoteUsbPath = "";
		private string m_DfuUsbPath = "";
		private string m_SerialNumber = "";

		/// <summary>
		/// Status and TimeStamp are separate fields; whoever sets Status is expected to update
		/// TimeStamp too.
		/// </summary>
		private DeviceStatus m_Status;			// The status of the device.
		public DateTime TimeStamp;		// The time of the last device status update.

		private DFUOPS m_DfuOperation;

		public ErrorStatus ErrorStatus;

		public bool DoNotSaveFW;

		// The firmware image information.
		public string UpgradeFirmwareVersion = "";			// The version string.
		public string ExistingFirmwareVersion = "";		// The version string.
		public uint DeviceMemorySize;	// The device memory size.
		public uint FirmwareMemorySize;	// The size of the firmware.

		public DfuInfo dfuInfo;			// The device DfuInfo class.


		public ushort bcdFwVersion;		//file dfu version
		/// <summary>
		/// When true, the file's bcdFwVersion is compared with the version read from device memory
		/// at index 0.
		/// </summary>
		public bool compareBcdFw;		// compare file version and index 0 version from memory
		
		public string FirmwareImagePathname = "";
		public string BootloaderImagePathname = "";


		/// <summary>
		/// Backing field for InRecoverMode; false until a caller sets it.
		/// </summary>
		private bool m_RecoverMode;


		public string AppDataPath = "";

		public string ErrorMsg = "";
		public string DriverKey = "";

		/// <summary>
		/// Public fields with no synchronisation, so any caller may replace the connection at any
		/// time.
		/// </summary>
		public ClientConnection clientConnection;			// The TCP connection.
		public ServiceMethods serviceMethods;

		public Exception exception;


		/// <summary>
		/// default constructor
		/// </summary>
		public E4Device() { }

		/// <summary>
		/// constructor with a specified usb address
		/// </summary>
		public E4Device( string usbAdd )
		{
			m_RemoteUsbPath = usbAdd;
		}


		public string SerialNumber
		{
			get { return m_SerialNumber; }
			set { m_SerialNumber = value; }
		}


		/// <summary>
		/// remote usb path 
		/// </summary>
		public string RemoteUsbPath
		{
			get { return m_RemoteUsbPath; }
			set { m_RemoteUsbPath = value; }
		}

		/// <summary>
		/// dfu usb path
		/// </summary>
		public string DfuUsbPath
		{
			get { return m_DfuUsbPath; }
			set { m_DfuUsbPath = value; }
		}

		/// <summary>
		/// device status 
		/// </summary>
		public DeviceStatus Status
		{
			get { return m_Status; }
			set { m_Status = value; }
		}


		public DFUOPS DfuOperation
		{
			get { return m_DfuOperation; }
			set { m_DfuOperation = value; }
		}

		public bool InRecoverMode
		{
			get { return m_RecoverMode; }
			set { m_RecoverMode = value; }
		}

		/// <summary>
		/// Check to see if firmware size is greater than the device memory size.
		/// Bootloader and other non-firmware image elements are not checked.
		/// </summary>
		public bool DeviceSizeOK()
		{
			// The size test needs both sizes to be non-zero and the device strictly larger; equal
			// sizes fail the test.
			bool result = false;

			if (this.DeviceMemorySize > 0 && this.FirmwareMemorySize > 0 && DeviceMemorySize > FirmwareMemorySize)
			{
				result = true;
			}

			// This assignment overrides the size test, so the method always returns true.
			result = true;		// ignore this section.

			return result;
		}


	}
}
