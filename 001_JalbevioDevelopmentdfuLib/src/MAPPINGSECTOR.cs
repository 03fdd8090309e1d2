using System;
using System.Runtime.InteropServices;

namespace Jalbevio.Development.dfuLib
{
    /// <summary>
    /// One sector of a device mapping, as the native layer holds it behind MAPPING.pSectors;
    /// bSectorType combines the DFUPrtConstants BIT_ flags.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct MAPPINGSECTOR
    {
        public UInt32 dwStartAddress;
        public UInt32 dwAliasedAddress;
        public UInt32 dwSectorIndex;
        public UInt32 dwSectorSize;
        public byte bSectorType;
        [MarshalAs(UnmanagedType.Bool)]
        public bool UseForOperation;
    }
}
