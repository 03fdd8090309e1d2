/*
 * Packed record naming an alternate setting, with a sector count and a pointer to its sector list.
 */
using System;
using System.Runtime.InteropServices;

namespace Jalbevio.Development.dfuLib
{
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct MAPPING
    {
        public byte nAlternate;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
        public string name;
        public UInt32 NbSectors;
        public IntPtr pSectors;
    }
}
