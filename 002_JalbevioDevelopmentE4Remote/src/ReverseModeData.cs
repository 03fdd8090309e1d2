/*
 * Follows the same pattern as MultiDispModeData, using names under the "mds.rev", "mds.rfv" and
 * "mds.rvs" prefixes. Scalar settings are one-line properties that forward to ReadValue and
 * WriteValue. Arrays of fourteen fixed and sixteen sequenced volume references are reached only
 * through index-checked methods. The constructor registers the group as "ReverseModeData" and
 * creates every reference, so no accessor works before it finishes.
 */
using System;
using Jalbevio.Development.RAP;

namespace Jalbevio.Development.E4Remote
{
    public class ReverseModeData : RemoteDataGroup
    {
        public const int MAX_FIXED_VOLUMES = 14;
        public const int MAX_SEQUENCED_VOLUMES = 16;

        #region remote data properties
        public bool volSeqOn { get { return volSeqOnRef.ReadValue(); } set { volSeqOnRef.WriteValue(value); } }
        public bool fixedVolOn { get { return fixedVolOnRef.ReadValue(); } set { fixedVolOnRef.WriteValue(value); } }
        public bool autoBlowoutOn { get { return autoBlowoutOnRef.ReadValue(); } set { autoBlowoutOnRef.WriteValue(value); } }
        public bool cycleCountOn { get { return cycleCountOnRef.ReadValue(); } set { cycleCountOnRef.WriteValue(value); } }
        public ushort aspFxVolume { get { return aspFxVolRef.ReadValue(); } set { aspFxVolRef.WriteValue(value); } }
        /// <summary>
        /// The property is named xtraFxVolume, but its reference binds to "mds.rev.mixFxVol", and
        /// the constructor's string is the name that is used.
        /// </summary>
        public ushort xtraFxVolume { get { return xtraFxVolRef.ReadValue(); } set { xtraFxVolRef.WriteValue(value); } }
        public byte aspSpdNum { get { return aspSpdNumRef.ReadValue(); } set { aspSpdNumRef.WriteValue(value); } }
        public byte dspSpdNum { get { return dspSpdNumRef.ReadValue(); } set { dspSpdNumRef.WriteValue(value); } }
        public byte fixedVolNum { get { return fixedVolNumRef.ReadValue(); } set { fixedVolNumRef.WriteValue(value); } }
        public byte actSeqNum { get { return actSeqNumRef.ReadValue(); } set { actSeqNumRef.WriteValue(value); } }

        /// <summary>
        /// An index from 0 to 15 reads "mds.rvs.v(index+1)", so index 3 reads v4. Any other index
        /// throws System.Exception with the index in the message.
        /// </summary>
        public ushort getVolSeqFX(int index)
        {
            if (index >= 0 && index < MAX_SEQUENCED_VOLUMES)
            {
                return volSeqFXRefs[index].ReadValue();
            }
            throw new Exception("ReverseModeData.getVolSeqFX invalid index: " + index.ToString());
        }
        /// <summary>
        /// Range checked as in getVolSeqFX, so an invalid index throws and nothing is written.
        /// </summary>
        public void setVolSeqFX(int index, ushort value)
        {
            if (index >= 0 && index < MAX_SEQUENCED_VOLUMES)
            {
                volSeqFXRefs[index].WriteValue(value);
            }
            else
            {
                throw new Exception("ReverseModeData.setVolSeqFX invalid index: " + index.ToString());
            }
        }

        /// <summary>
        /// A byte read and written as stored, with no masking, unlike
        /// MultiDispModeData.volSeqCount, which is a ushort cut to its low byte.
        /// </summary>
        public byte volSeqCount
        {
            get { return volSeqCountRef.ReadValue(); }
            set { volSeqCountRef.WriteValue(value); }
        }

        /// <summary>
        /// Index range is 0 to 13, so index 13 reads "mds.rfv.v14" and index 14 throws.
        /// </summary>
        public ushort getFixedVolFX(int index)
        {
            if (index >= 0 && index < MAX_FIXED_VOLUMES)
            {
                return fixVolFXRefs[index].ReadValue();
            }
            throw new Exception("ReverseModeData.getFixedVolFX invalid index: " + index.ToString());
        }
        /// <summary>
        /// Same 0 to 13 check, and nothing is written when it fails.
        /// </summary>
        public void setFixedVolFX(int index, ushort value)
        {
            if (index >= 0 && index < MAX_FIXED_VOLUMES)
            {
                fixVolFXRefs[index].WriteValue(value);
            }
            else
            {
                throw new Exception("ReverseModeData.setFixedVolFX invalid index: " + index.ToString());
            }
        }
        /// <summary>
        /// A ushort count under mds.rfv, while the sequence count above is a byte under mds.rev.
        /// </summary>
        public ushort fixVolCount
        {
            get { return fixVolCountRef.ReadValue(); }
            set { fixVolCountRef.WriteValue(value); }
        }
        #endregion

        #region remote data object references
        public RemoteDataReference<bool> volSeqOnRef;
        public RemoteDataReference<bool> fixedVolOnRef;
        public RemoteDataReference<bool> autoBlowoutOnRef;
        public RemoteDataReference<bool> cycleCountOnRef;
        public RemoteDataReference<ushort> aspFxVolRef;
        public RemoteDataReference<ushort> xtraFxVolRef;
        public RemoteDataReference<byte> aspSpdNumRef;
        public RemoteDataReference<byte> dspSpdNumRef;
        public RemoteDataReference<byte> fixedVolNumRef;
        public RemoteDataReference<byte> volSeqCountRef;
        public RemoteDataReference<byte> actSeqNumRef;

        public RemoteDataReference<ushort>[] fixVolFXRefs;
        public RemoteDataReference<ushort> fixVolCountRef;

        public RemoteDataReference<ushort>[] volSeqFXRefs;
        #endregion

        /// <summary>
        /// Registers under "ReverseModeData" through the base, then builds the scalar references,
        /// the fixed-volume array and its count, and the sequenced-volume array.
        /// </summary>
        public ReverseModeData(RemoteDataClient rdc)
            : base(rdc, "ReverseModeData")
        {
            volSeqOnRef = new RemoteDataReference<bool>(this, "mds.rev.vsOn");
            fixedVolOnRef = new RemoteDataReference<bool>(this, "mds.rev.fvOn");
            autoBlowoutOnRef = new RemoteDataReference<bool>(this, "mds.rev.abOn");
            cycleCountOnRef = new RemoteDataReference<bool>(this, "mds.rev.ccOn");
            aspFxVolRef = new RemoteDataReference<ushort>(this, "mds.rev.aspFxVol");
            xtraFxVolRef = new RemoteDataReference<ushort>(this, "mds.rev.mixFxVol");
            aspSpdNumRef = new RemoteDataReference<byte>(this, "mds.rev.aspSpdNum");
            dspSpdNumRef = new RemoteDataReference<byte>(this, "mds.rev.dspSpdNum");
            fixedVolNumRef = new RemoteDataReference<byte>(this, "mds.rev.fixVolNum");
            volSeqCountRef = new RemoteDataReference<byte>(this, "mds.rev.volSeqCnt");
            actSeqNumRef = new RemoteDataReference<byte>(this, "mds.rev.actSeqNum");

            fixVolFXRefs = new RemoteDataReference<ushort>[MAX_FIXED_VOLUMES];
            // The counter runs 1 to 14 for the name suffix and i - 1 gives the slot, so slot 0
            // holds v1.
            for (int i = 1; i <= MAX_FIXED_VOLUMES; ++i)
            {
                fixVolFXRefs[i - 1] = new RemoteDataReference<ushort>(this, "mds.rfv.v" + i.ToString());
            }
            fixVolCountRef = new RemoteDataReference<ushort>(this, "mds.rfv.vldCnt");

            volSeqFXRefs = new RemoteDataReference<ushort>[MAX_SEQUENCED_VOLUMES];
            // Same scheme for sixteen slots, so slot 15 holds "mds.rvs.v16".
            for (int i = 1; i <= MAX_SEQUENCED_VOLUMES; ++i)
            {
                volSeqFXRefs[i - 1] = new RemoteDataReference<ushort>(this, "mds.rvs.v" + i.ToString());
            }
        }
    }
}
