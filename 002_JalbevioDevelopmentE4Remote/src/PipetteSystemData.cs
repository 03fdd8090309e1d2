/*
 * Wraps four ushort system values and the firmware version string as properties over
 * RemoteDataReference objects. The constructor builds them and registers them with the
 * "PipetteSystemData" group. The four codes are readable and writable, while the version is
 * read-only.
 */
using Jalbevio.Development.RAP;

namespace Jalbevio.Development.E4Remote
{
    public class PipetteSystemData : RemoteDataGroup
    {
        /// <summary>
        /// Public and assigned once in the constructor, while the properties below only forward
        /// ReadValue and WriteValue to them.
        /// </summary>
        public RemoteDataReference<ushort> sysErrorCodeRef;
        public RemoteDataReference<ushort> sysAltStartRef;
        public RemoteDataReference<ushort> sysInitErrorRef;
        public RemoteDataReference<ushort> sysInitError2Ref;
        public RemoteDataReference<string> fwVerStringRef;

        public string fwVerString
        {
            get
            {
                return fwVerStringRef.ReadValue();
            }
        }
        public ushort sysErrorCode
        {
            get { return sysErrorCodeRef.ReadValue(); }
            set { sysErrorCodeRef.WriteValue(value); }
        }

        public ushort sysAltStart
        {
            get { return sysAltStartRef.ReadValue(); }
            set { sysAltStartRef.WriteValue(value); }
        }

        public ushort sysInitError
        {
            get { return sysInitErrorRef.ReadValue(); }
            set { sysInitErrorRef.WriteValue(value); }
        }


        public ushort sysInitError2
        {
            get { return sysInitError2Ref.ReadValue(); }
            set { sysInitError2Ref.WriteValue(value); }
        }

        public PipetteSystemData(RemoteDataClient rdc)
            : base(rdc, "PipetteSystemData")
        {
            sysErrorCodeRef = new RemoteDataReference<ushort>(this, "sys.errorCode");
            sysAltStartRef = new RemoteDataReference<ushort>(this, "sys.altStart");
            sysInitErrorRef = new RemoteDataReference<ushort>(this, "sys.initError");
            sysInitError2Ref = new RemoteDataReference<ushort>(this, "sys.initError2");
            // Uses the same "ver" name that PipetteStatus binds, here within a different group.
            fwVerStringRef = new RemoteDataReference<string>(this, "ver");
        }
    }
}
