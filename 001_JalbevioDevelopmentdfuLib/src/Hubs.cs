using System;
using System.Collections;
using System.Collections.Generic;

using System.Runtime.InteropServices;

using System.Security;



namespace Jalbevio.Development.dfuLib
{
	/// <summary>
	/// Hubs class
	/// </summary>
	public class Hubs : IEnumerable
	{
		/// <summary>
		/// Lazily created singleton, guarded by a lock on the type in GetInstance.
		/// </summary>
		private static Hubs instance;

		private List<Hub> m_Hubs = new List<Hub>();			// The collection of variables.
		private DateTime m_refreshTime;

		/// <summary>
		/// Public, so callers can hold the same lock across several calls.
		/// </summary>
		public object locker = new object();


		/// <summary>
		/// private constructor
		/// </summary>
		private Hubs()
		{
		}

		/// <summary>
		/// create a singleton
		/// </summary>
		/// <returns></returns>
		public static Hubs GetInstance()
		{
			// Locking on the type makes creation happen once even when callers race.
			lock (typeof(Hubs))
			{
				if (instance == null)
				{
					instance = new Hubs();
				}
				return instance;
			}
		}

		/// <summary>
		/// Add a Hub to the collection.
		/// </summary>
		public void Add(Hub hub)
		{
			lock (locker)
			{
				m_Hubs.Add(hub);

				// Records when the list last changed; it is set by both Add and Clear.
				m_refreshTime = DateTime.Now;

			}

		}

		/// <summary>
		/// Clear 
		/// </summary>
		public void Clear()
		{
			lock (locker)
			{
				m_refreshTime = DateTime.Now;
				m_Hubs.Clear();
			}
		}


		/// <summary>
		/// IEnumerator interface
		/// </summary>
		public IEnumerator GetEnumerator()
		{
			return m_Hubs.GetEnumerator();
		}


		/// <summary>
		/// Find a Hub with a given path
		/// </summary>
		/// <param name="hubPath"></param>
		/// <returns></returns>
		public Hub FindHub( string hubPath )
		{
			// Returns null if no hub matches. With duplicate paths the last match wins. The
			// comparison is exact and case-sensitive, and UpdateHubList stores paths in lower
			// case.
			Hub hub = null;

			lock (locker)
			{
				foreach (Hub h in m_Hubs)
				{
					if (h.HubPath == hubPath)
					{
						hub = h;
					}
				}
			}
			return hub;
		}


		public bool HubValid(string hubPath)
		{
			bool valid = false;

			if (FindHub(hubPath) != null)
			{
				valid = true;
			}

			return valid;
		}

		/// <summary>
		/// Find the unit location ID for the device with a given driver key.
		/// </summary>
		/// <param name="driverKey"></param>
		/// <returns></returns>
		public string LocationIDbyDriverKey( string driverKey )
		{
			string id = "";

			lock (locker)
			{
				foreach (Hub hub in m_Hubs)
				{
					foreach (HubKey key in hub)
					{
						if (key.Key.DriverKeyName == driverKey)
						{
							id = key.PortNo.ToString() + "_" + key.Key.DriverKeyName;
						}
					}
				}
			}

			return id;
		}


		/// <summary>
		/// Create a list of USB hubs.
		/// </summary>
		public void UpdateHubList()
		{
			Guid guid = new Guid("F18A0E88-C30C-11D0-8815-00A0C906BED8");
			IntPtr handle = IntPtr.Zero;

			WinSetupApi.SP_DEVICE_INTERFACE_DATA interfaceData;

			uint idx;
			uint len;
			string strPath;

			lock (locker)
			{
				// The list is cleared first, so it stays empty if the handle turns out to be
				// invalid.
				m_Hubs.Clear();

				try
				{
					// Get device interface info set handle for all devices attached to system.
					handle = WinSetupApi.NativeMethods.SetupDiGetClassDevs(ref guid, IntPtr.Zero, IntPtr.Zero, Convert.ToInt32(WinSetupApi.DiGetClassFlags.DIGCF_PRESENT | WinSetupApi.DiGetClassFlags.DIGCF_DEVICEINTERFACE));

					// Validate the handle.
					if (handle != WinSetupApi.INVALID_HANDLE_VALUE)
					{
						interfaceData = new WinSetupApi.SP_DEVICE_INTERFACE_DATA();
						// SetupAPI requires cbSize to be set to the marshalled struct size before
						// the call.
						interfaceData.cbSize = (uint)Marshal.SizeOf(interfaceData);

						// Find a device in the device handle with the index of idx, where idx starts at 0.
						for (idx = 0; WinSetupApi.NativeMethods.SetupDiEnumDeviceInterfaces(handle, IntPtr.Zero, ref guid, idx, ref interfaceData); idx++)
						{
							len = 0;
							WinSetupApi.SP_DEVINFO_DATA devData = new WinSetupApi.SP_DEVINFO_DATA();
							devData.cbSize = (uint)Marshal.SizeOf(devData);

							WinSetupApi.SP_DEVICE_INTERFACE_DETAIL_DATA detailData = new WinSetupApi.SP_DEVICE_INTERFACE_DETAIL_DATA();

							// cbSize must be the size of the fixed part of the detail struct. That
							// is 8 on 64-bit because of alignment, and 4 plus one character on
							// 32-bit.
							if ( IntPtr.Size == 8 ) 
								detailData.cbSize = 8;
							else
								detailData.cbSize = 4 + (uint) Marshal.SystemDefaultCharSize;

							// Verify that the device data has been returned.
							if (WinSetupApi.NativeMethods.SetupDiGetDeviceInterfaceDetail(handle, ref interfaceData, ref detailData, 256, out len, ref devData))
							{
								// Get a collection of the device hub driver paths.
								strPath = detailData.DevicePath.ToLower();

								Hub hub = new Hub(strPath);
								m_Hubs.Add(hub);
							}
						}
					}
				}
				finally
				{
					// This runs even when the handle is invalid or an exception was thrown.
					WinSetupApi.NativeMethods.SetupDiDestroyDeviceInfoList(handle);
				}
			}
		}
	}

}
