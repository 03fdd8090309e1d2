/*
 * Packed status record for native calls: a status byte, a three-character poll timeout, then state
 * and string-index bytes.
 */
using System.Runtime.InteropServices;

namespace Jalbevio.Development.dfuLib
{
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct DFUSTATUS
    {
        public byte bStatus;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 3)]
        public string bwPollTimeout;
        public byte bState;
        public byte iString;
    }
}
