using System;
using System.Runtime.InteropServices;

namespace Jalbevio.Development.dfuLib
{
    /// <summary>
    /// Packed layout like the other USB descriptors; the 64-byte mask is marshalled inline as bytes.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct USB_HUB_DESCRIPTOR
    {

        public byte bDescriptorLength;
        public byte bDescriptorType;
        public byte bNumberOfPorts;
        public UInt16 wHubCharacteristics;
        public byte bPowerOnToPowerGood;
        public byte bHubControlCurrent;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 64)]
        public byte[] bRemoveAndPowerMask;
    }
}
