/*
 * Exposes one group of settings as typed properties, each backed by a RemoteDataReference that the
 * constructor creates under a dotted name and hands this group. The group itself passes the client
 * and the name "MultiDispModeData" to RemoteDataGroup. Getters call ReadValue and setters call
 * WriteValue on the matching reference, so no property works until the constructor has finished.
 * Two reference arrays, sixteen sequenced volumes and fourteen fixed volumes, are reached only
 * through index-checked get and set methods, while three properties keep their values in private
 * fields instead.
 */
using System;
using Jalbevio.Development.RAP;

namespace Jalbevio.Development.E4Remote
{
    public class MultiDispModeData : RemoteDataGroup
    {
        /// <summary>
        /// Length of fixVolFXRefs: the constructor creates names v1 through v14, and getFixedVolFX
        /// and setFixedVolFX accept indexes 0 through 13.
        /// </summary>
        public const int MAX_FIXED_VOLUMES = 14;
        /// <summary>
        /// Length of volSeqFXRefs: names v1 through v16 are created, and indexes 0 through 15 are
        /// accepted.
        /// </summary>
        public const int MAX_SEQUENCED_VOLUMES = 16;

        #region remote data properties
        public bool volSeqOn
        {
            get { return volSeqOnRef.ReadValue(); }
            set { volSeqOnRef.WriteValue(value); }
        }

        public bool fixedVolOn
        {
            get { return fixedVolOnRef.ReadValue(); }
            set { fixedVolOnRef.WriteValue(value); }
        }

        public bool blowoutJSOn
        {
            get { return blowoutJSOnRef.ReadValue(); }
            set { blowoutJSOnRef.WriteValue(value); }
        }

        public ushort autoTnthSecs
        {
            get { return autoTnthSecsRef.ReadValue(); }
            set { autoTnthSecsRef.WriteValue(value); }
        }

        public ushort aspFxVolume
        {
            get { return aspFxVolumeRef.ReadValue(); }
            set { aspFxVolumeRef.WriteValue(value); }
        }
        public ushort aliqFxVolume
        {
            get { return aliqFxVolumeRef.ReadValue(); }
            set { aliqFxVolumeRef.WriteValue(value); }
        }
        public byte aliqCount
        {
            get { return aliqCountRef.ReadValue(); }
            set { aliqCountRef.WriteValue(value); }
        }
        public byte aliqFxVolNum
        {
            get { return aliqFxVolNumRef.ReadValue(); }
            set { aliqFxVolNumRef.WriteValue(value); }
        }
        public byte aspSpdNum
        {
            get { return aspSpdNumRef.ReadValue(); }
            set { aspSpdNumRef.WriteValue(value); }
        }
        public byte dspSpdNum
        {
            get { return dspSpdNumRef.ReadValue(); }
            set { dspSpdNumRef.WriteValue(value); }
        }
        public byte vsAspNum
        {
            get { return vsAspNumRef.ReadValue(); }
            set { vsAspNumRef.WriteValue(value); }
        }
        public byte actSeqNum
        {
            get { return actSeqNumRef.ReadValue(); }
            set { actSeqNumRef.WriteValue(value); }
        }
        public bool hasExtraVolume
        {
            get { return hasExtraVolumeRef.ReadValue(); }
            set { hasExtraVolumeRef.WriteValue(value); }
        }
        /// <summary>
        /// Unlike the properties above, this one and the next two store their values in private
        /// fields of this object, so reading or writing them goes through no RemoteDataReference.
        /// </summary>
        public bool aliqNumPriority
        {
            get { return _aliqNumPriority; }
            set { _aliqNumPriority = value; }
        }
        public ushort vsAspVolFx
        {
            get { return _vsAspVolFx; }
            set { _vsAspVolFx = value; }
        }
        public byte vsAspCount
        {
            get { return _vsAspCount; }
            set { _vsAspCount = value; }
        }
        /// <summary>
        /// Reads one sequenced volume by a zero-based index from 0 to 15, which maps to the
        /// reference named with suffix v(index+1), so index 0 reads "mds.mvs.v1". Any other index
        /// throws System.Exception with the index in the message, and no reference is touched.
        /// </summary>
        public ushort getVolSeqFX(int index)
        {
            if (index >= 0 && index < MAX_SEQUENCED_VOLUMES)
            {
                return volSeqFXRefs[index].ReadValue();
            }
            throw new Exception("MultiDispModeData.getVolSeqFX invalid index: " + index.ToString());
        }
        /// <summary>
        /// Uses the same range check as getVolSeqFX, so an index outside 0 to 15 throws and nothing
        /// is written.
        /// </summary>
        public void setVolSeqFX(int index, ushort value)
        {
            if (index >= 0 && index < MAX_SEQUENCED_VOLUMES)
            {
                volSeqFXRefs[index].WriteValue(value);
            }
            else
            {
                throw new Exception("MultiDispModeData.setVolSeqFX invalid index: " + index.ToString());
            }
        }
        /// <summary>
        /// num of seq vols accessed as low byte 
        /// </summary>
        public ushort volSeqCount
        {
            get
            {
                ushort retVal = volSeqCountRef.ReadValue();
                // Only the low byte is returned, so a raw value of 0x0305 yields 5. The setter
                // below writes the value as passed, without masking.
                return (ushort)(retVal & 0x00FF);   // upper byte is something else...
            }
            set { volSeqCountRef.WriteValue(value); }
        }

        /// <summary>
        /// The fixed-volume counterpart of getVolSeqFX, with a range of 0 to 13: index 13 reads
        /// "mds.mfv.v14" and index 14 throws.
        /// </summary>
        public ushort getFixedVolFX(int index)
        {
            if (index >= 0 && index < MAX_FIXED_VOLUMES)
            {
                return fixVolFXRefs[index].ReadValue();
            }
            throw new Exception("MultiDispModeData.getFixedVolFX invalid index: " + index.ToString());
        }
        /// <summary>
        /// An out-of-range index throws before any WriteValue call.
        /// </summary>
        public void setFixedVolFX(int index, ushort value)
        {
            if (index >= 0 && index < MAX_FIXED_VOLUMES)
            {
                fixVolFXRefs[index].WriteValue(value);
            }
            else
            {
                throw new Exception("MultiDispModeData.setFixedVolFX invalid index: " + index.ToString());
            }
        }
        /// <summary>
        /// Read and written in full, with no low-byte masking, unlike volSeqCount.
        /// </summary>
        public ushort fixVolCount
        {
            get { return fixVolCountRef.ReadValue(); }
            set { fixVolCountRef.WriteValue(value); }
        }
        #endregion

        #region remote data object references
        /// <summary>
        /// Each reference is assigned once in the constructor below, and the properties above only
        /// forward to them.
        /// </summary>
        public RemoteDataReference<bool> volSeqOnRef;
        public RemoteDataReference<bool> fixedVolOnRef;
        public RemoteDataReference<bool> blowoutJSOnRef;
        public RemoteDataReference<ushort> autoTnthSecsRef;
        public RemoteDataReference<ushort> aspFxVolumeRef;
        public RemoteDataReference<ushort> aliqFxVolumeRef;
        public RemoteDataReference<byte> aliqCountRef;
        public RemoteDataReference<byte> aspSpdNumRef;
        public RemoteDataReference<byte> dspSpdNumRef;
        public RemoteDataReference<bool> hasExtraVolumeRef;
        public RemoteDataReference<byte> aliqFxVolNumRef;

        public RemoteDataReference<ushort>[] fixVolFXRefs;
        public RemoteDataReference<ushort> fixVolCountRef;

        public RemoteDataReference<byte> vsAspNumRef;

        /// <summary>
        /// Element i holds the reference named "mds.mvs.v" + (i+1).
        /// </summary>
        public RemoteDataReference<ushort>[] volSeqFXRefs;          // VOLUMES ARE UNSIGNED!
        public RemoteDataReference<ushort> volSeqCountRef;

        public RemoteDataReference<byte> actSeqNumRef;
        #endregion

        #region private members
        private byte _vsAspCount;
        private ushort _vsAspVolFx;
        private bool _aliqNumPriority;
        #endregion


        /// <summary>
        /// Passes the client and group name to RemoteDataGroup first, then builds every reference
        /// with this group as its first argument.
        /// </summary>
        public MultiDispModeData(RemoteDataClient rdc)
            : base(rdc, "MultiDispModeData")
        {
            volSeqOnRef = new RemoteDataReference<bool>(this, "mds.mlt.vsOn");
            fixedVolOnRef = new RemoteDataReference<bool>(this, "mds.mlt.fvsOn");
            blowoutJSOnRef = new RemoteDataReference<bool>(this, "mds.mlt.boJsOn");
            autoTnthSecsRef = new RemoteDataReference<ushort>(this, "mds.mlt.autoTnthSecs");
            aspFxVolumeRef = new RemoteDataReference<ushort>(this, "mds.mlt.aspFxVol");
            aliqFxVolumeRef = new RemoteDataReference<ushort>(this, "mds.mlt.aliqFxVol");
            aliqCountRef = new RemoteDataReference<byte>(this, "mds.mlt.cnt");
            aspSpdNumRef = new RemoteDataReference<byte>(this, "mds.mlt.aspSpdNum");
            dspSpdNumRef = new RemoteDataReference<byte>(this, "mds.mlt.dspSpdNum");
            vsAspNumRef = new RemoteDataReference<byte>(this, "mds.mlt.vsAspNum");
            actSeqNumRef = new RemoteDataReference<byte>(this, "mds.mlt.actSeqNum");
            aliqFxVolNumRef = new RemoteDataReference<byte>(this, "mds.mlt.aliqFxVolNum");
            hasExtraVolumeRef = new RemoteDataReference<bool>(this, "mds.mlt.hasExtraVol");

            volSeqFXRefs = new RemoteDataReference<ushort>[MAX_SEQUENCED_VOLUMES];
            // Counts from 1 so the names run v1 to v16 while the slots run 0 to 15, and i - 1
            // converts between the two.
            for (int i=1; i<=MAX_SEQUENCED_VOLUMES; ++i)
            {
                volSeqFXRefs[i - 1] = new RemoteDataReference<ushort>(this, "mds.mvs.v" + i.ToString());
            }
            // The count is bound under the mvs prefix with the volumes, not under mds.mlt.
            volSeqCountRef = new RemoteDataReference<ushort>(this, "mds.mvs.volSeqCnt");

            fixVolFXRefs = new RemoteDataReference<ushort>[MAX_FIXED_VOLUMES];
            // Same scheme as the loop above: slot 0 holds "mds.mfv.v1" and slot 13 holds
            // "mds.mfv.v14".
            for (int i = 1; i <= MAX_FIXED_VOLUMES; ++i)
            {
                fixVolFXRefs[i - 1] = new RemoteDataReference<ushort>(this, "mds.mfv.v" + i.ToString());
            }
            fixVolCountRef = new RemoteDataReference<ushort>(this, "mds.mfv.vldCnt");
        }
    }
}
