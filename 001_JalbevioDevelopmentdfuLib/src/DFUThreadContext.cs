/*
 * Packed context record for native code, holding the GUIDs, the requested operation, an image
 * handle, a device path and progress fields for the current request, block, length, address and
 * image element.
 */
using System;
using System.Runtime.InteropServices;

namespace Jalbevio.Development.dfuLib
{
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct DFUThreadContext
    {
        [MarshalAs(UnmanagedType.Struct)]
        public Guid DfuGUID;
        [MarshalAs(UnmanagedType.Struct)]
        public Guid AppGUID;
        public UInt32 Operation;
        /// <summary>
        /// Marshalled as a four-byte Win32 BOOL, not as one byte.
        /// </summary>
        [MarshalAs(UnmanagedType.Bool)]
        public bool bDontSendFFTransfersForUpgrade;
        public IntPtr hImage;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
        public string szDevLink;
        public UInt32 dwTag;
        public byte Percent;
        public UInt16 wTransferSize;
        /// <summary>
        /// Embedded inline, so its size moves the offsets of every later field.
        /// </summary>
        public DFUSTATUS LastDFUStatus;
        public int CurrentRequest;
        public UInt32 CurrentNBlock;
        public UInt32 CurrentLength;
        public UInt32 CurrentAddress;
        public UInt32 CurrentImageElement;
        public UInt32 ErrorCode;
        public IntPtr hDevice;
    }
}
