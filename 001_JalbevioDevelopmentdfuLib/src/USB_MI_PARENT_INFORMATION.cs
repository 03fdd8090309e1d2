/*
 * Holds only an interface count, used as one member of the node union.
 */
using System;

namespace Jalbevio.Development.dfuLib
{
    public struct USB_MI_PARENT_INFORMATION
    {
        public UInt32 NumberOfInterfaces;
    }
}
