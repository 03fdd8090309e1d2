using System;
using System.Runtime.InteropServices;

namespace Jalbevio.Development.dfuLib
{
    /// <summary>
    /// The standard 9-byte USB configuration descriptor, packed as the device sends it.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct USB_CONFIGURATION_DESCRIPTOR
    {
        public byte bLength;
        public byte bDescriptorType;
        public UInt16 wTotalLength;
        public byte bNumInterfaces;
        public byte bConfigurationValue;
        public byte iConfiguration;
        public byte bmAttributes;
        public byte MaxPower;
    }
}
