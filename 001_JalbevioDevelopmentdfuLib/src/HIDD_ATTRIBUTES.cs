/*
 * Internal record holding a size field followed by vendor, product and version numbers.
 */
using System;

namespace Jalbevio.Development.dfuLib
{
    internal struct HIDD_ATTRIBUTES {
        internal Int32 Size;

        internal UInt16 VendorID;

        internal UInt16 ProductID;

        internal UInt16 VersionNumber;
    }
}
