using System;
using System.Runtime.InteropServices;

namespace Jalbevio.Development.dfuLib
{
    /// <summary>
    /// Packed layout so the native side sees the address, then the length, then the pointer with no
    /// padding.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct DFUIMAGEELEMENT
    {
        public UInt32 dwAddress;  // address where to upload or download the image
        public UInt32 dwDataLength; // number of bytes stored in pData
        public IntPtr Data;       // data pointer
    }
}
