using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace Jalbevio.Development.dfuLib
{
    /// <summary>
    /// A USB hub and the driver keys of the devices on its ports, read once from the hub driver
    /// when the hub is created; a hub that cannot be opened has no keys.
    /// </summary>
    public class Hub : IEnumerable
    {
        private const uint IOCTL_USB_GET_NODE_INFORMATION = 0x220408;
        private const uint IOCTL_USB_GET_NODE_CONNECTION_DRIVERKEY_NAME = 0x220420;

        private string m_HubPath;
        private List<HubKey> m_Keys = new List<HubKey>();

        public Hub(string hubPath)
        {
            m_HubPath = hubPath;

            IntPtr handle = kernel32.NativeMethods.CreateFile(hubPath, kernel32.GENERIC_WRITE, kernel32.FILE_SHARE_WRITE,
                IntPtr.Zero, kernel32.OPEN_EXISTING, 0, IntPtr.Zero);
            if (!PtrUtils.HandleValid(handle))
                return;

            int size = Marshal.SizeOf(typeof(USB_NODE_CONNECTION_DRIVERKEY_NAME));
            IntPtr buffer = Marshal.AllocHGlobal(size);
            try
            {
                int returned;
                if (kernel32.NativeMethods.DeviceIoControl(handle, IOCTL_USB_GET_NODE_INFORMATION, buffer, size, buffer, size, out returned, IntPtr.Zero))
                {
                    // USB_NODE_INFORMATION: the 4-byte NodeType, then the hub descriptor, whose
                    // third byte is bNumberOfPorts.
                    int ports = Marshal.ReadByte(buffer, 6);
                    for (int port = 1; port <= ports; port++)
                    {
                        USB_NODE_CONNECTION_DRIVERKEY_NAME key = new USB_NODE_CONNECTION_DRIVERKEY_NAME();
                        key.ConnectionIndex = (uint)port;
                        Marshal.StructureToPtr(key, buffer, false);

                        // Fails for a port with nothing on it.
                        if (kernel32.NativeMethods.DeviceIoControl(handle, IOCTL_USB_GET_NODE_CONNECTION_DRIVERKEY_NAME, buffer, size, buffer, size, out returned, IntPtr.Zero))
                        {
                            HubKey hubKey = new HubKey();
                            hubKey.HubPath = hubPath;
                            hubKey.PortNo = port;
                            hubKey.Key = (USB_NODE_CONNECTION_DRIVERKEY_NAME)Marshal.PtrToStructure(buffer, typeof(USB_NODE_CONNECTION_DRIVERKEY_NAME));
                            m_Keys.Add(hubKey);
                        }
                    }
                }
            }
            finally
            {
                Marshal.FreeHGlobal(buffer);
                kernel32.NativeMethods.CloseHandle(handle);
            }
        }

        public string HubPath
        {
            get { return m_HubPath; }
        }

        /// <summary>
        /// Yields a HubKey for each port that has a device.
        /// </summary>
        public IEnumerator GetEnumerator()
        {
            return m_Keys.GetEnumerator();
        }
    }
}
