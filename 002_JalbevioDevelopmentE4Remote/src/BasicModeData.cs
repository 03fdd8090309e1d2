/*
 * Wraps two values of the "BasicModeData" group, a ushort and a byte, as properties whose getters
 * call ReadValue and whose setters call WriteValue on references the constructor creates.
 */
using System;
using Jalbevio.Development.RAP;
namespace Jalbevio.Development.E4Remote
{
    public class BasicModeData : RemoteDataGroup
    {
        public RemoteDataReference<UInt16> aspFxVolRef;
        public RemoteDataReference<byte> spdNumRef;

        public ushort aspFxVol { get { return aspFxVolRef.ReadValue(); } set { aspFxVolRef.WriteValue(value); } }
        public byte spdNum { get { return spdNumRef.ReadValue(); } set { spdNumRef.WriteValue(value); } }

        /// <summary>
        /// The base constructor runs first, and then both references are bound to this group.
        /// </summary>
        public BasicModeData(RemoteDataClient rdc) : base(rdc, "BasicModeData")
        {
            aspFxVolRef = new RemoteDataReference<UInt16>(this, "mds.bas.aspFxVol");
            spdNumRef = new RemoteDataReference<byte>(this, "mds.bas.spdNum");
        }
    }
}
