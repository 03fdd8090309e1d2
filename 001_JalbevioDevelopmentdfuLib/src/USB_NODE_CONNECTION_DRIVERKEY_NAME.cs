using System;
using System.Runtime.InteropServices;

namespace Jalbevio.Development.dfuLib
{
    /// <summary>
    /// Driver key name of the device on one hub port, as IOCTL_USB_GET_NODE_CONNECTION_DRIVERKEY_NAME
    /// returns it; ConnectionIndex is the port number.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public struct USB_NODE_CONNECTION_DRIVERKEY_NAME
    {
        public UInt32 ConnectionIndex;
        public UInt32 ActualLength;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = UsbConstants.MAXIMUM_USB_STRING_LENGTH)]
        public string DriverKeyName;
    }
}
