using System;
using System.Runtime.InteropServices;

namespace Jalbevio.Development.dfuLib
{
    /// <summary>
    /// The 9-byte DFU 1.1 functional descriptor; bmAttributes holds the capability bits and
    /// bcdDFUVersion the protocol version (0x011A for DfuSe).
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct DFU_FUNCTIONAL_DESCRIPTOR
    {
        public byte bLength;
        public byte bDescriptorType;
        public byte bmAttributes;
        public UInt16 wDetachTimeOut;
        public UInt16 wTransferSize;
        public UInt16 bcdDFUVersion;
    }
}
