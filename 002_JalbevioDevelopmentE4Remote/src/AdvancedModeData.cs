/*
 * Exposes one group of settings as typed properties, each backed by a RemoteDataReference that is
 * bound to this group under a dotted key name. The constructor hands the client and the name
 * "AdvancedModeData" to the RemoteDataGroup base, then builds every reference, including two
 * arrays of numbered keys. Each getter calls ReadValue and each setter calls WriteValue on the
 * matching reference, so this class stores no setting values of its own. The indexed get and set
 * methods check the index against the array sizes before they touch a reference.
 */
using System;
using Jalbevio.Development.RAP;

namespace Jalbevio.Development.E4Remote
{
    public class AdvancedModeData : RemoteDataGroup
    {
        /// <summary>
        /// Sets both the length of fixVolFXRefs and the upper bound checked by getFixedVolFX and
        /// setFixedVolFX, so changing it changes how many "mds.pfv.vN" keys the constructor
        /// creates.
        /// </summary>
        public const int MAX_FIXED_VOLUMES = 14;
        /// <summary>
        /// Sets both the length of volSeqFXRefs and the bound checked by getVolSeqFX and
        /// setVolSeqFX; with 16, the constructor creates keys "mds.pvs.v1" to "mds.pvs.v16".
        /// </summary>
        public const int MAX_SEQUENCED_VOLUMES = 16;

        /// <summary>
        /// These reference fields are public, so callers can use a reference directly as well as
        /// through the property that wraps it.
        /// </summary>
        public RemoteDataReference<bool> mixOnRef;
        public RemoteDataReference<bool> volSeqOnRef;
        public RemoteDataReference<bool> fixedVolOnRef;
        public RemoteDataReference<bool> autoBlowoutOnRef;
        public RemoteDataReference<bool> cycleCountOnRef;
        public RemoteDataReference<ushort> aspFxVolRef;
        public RemoteDataReference<ushort> mixFxVolRef;
        public RemoteDataReference<byte> aspSpdNumRef;
        public RemoteDataReference<byte> dspSpdNumRef;
        public RemoteDataReference<byte> mixSpdNumRef;
        public RemoteDataReference<byte> fixedVolNumRef;
        public RemoteDataReference<byte> volSeqCountRef;
        public RemoteDataReference<ushort> mixCountRef;
        public RemoteDataReference<byte> actSeqNumRef;
        public RemoteDataReference<ushort> fixVolCountRef;

        /// <summary>
        /// Slot i holds the reference for key suffix v(i+1), so slot 0 maps to "mds.pvs.v1".
        /// </summary>
        public RemoteDataReference<ushort>[] volSeqFXRefs;
        public RemoteDataReference<ushort>[] fixVolFXRefs;

        /// <summary>
        /// The base constructor runs before this body, so the group exists when each reference is
        /// created with this as its first argument.
        /// </summary>
        public AdvancedModeData(RemoteDataClient rdc) : base(rdc, "AdvancedModeData")
        {
            mixOnRef = new RemoteDataReference<bool>(this, "mds.pip.mxOn");
            volSeqOnRef = new RemoteDataReference<bool>(this, "mds.pip.vsOn");
            fixedVolOnRef = new RemoteDataReference<bool>(this, "mds.pip.fvOn");
            autoBlowoutOnRef = new RemoteDataReference<bool>(this, "mds.pip.abOn");
            cycleCountOnRef = new RemoteDataReference<bool>(this, "mds.pip.ccOn");
            aspFxVolRef = new RemoteDataReference<ushort>(this, "mds.pip.aspFxVol");
            mixFxVolRef = new RemoteDataReference<ushort>(this, "mds.pip.mixFxVol");
            aspSpdNumRef = new RemoteDataReference<byte>(this, "mds.pip.aspSpd");
            dspSpdNumRef = new RemoteDataReference<byte>(this, "mds.pip.dspSpd");
            mixSpdNumRef = new RemoteDataReference<byte>(this, "mds.pip.mixSpd");
            fixedVolNumRef = new RemoteDataReference<byte>(this, "mds.pip.fixVol");
            volSeqCountRef = new RemoteDataReference<byte>(this, "mds.pip.volSeqCnt");
            mixCountRef = new RemoteDataReference<ushort>(this, "mds.pip.mixCnt");
            actSeqNumRef = new RemoteDataReference<byte>(this, "mds.pip.actSeqNum");
            volSeqFXRefs = new RemoteDataReference<ushort>[MAX_SEQUENCED_VOLUMES];
            // The loop counts from 1 so that key names are one-based while array slots stay
            // zero-based; for i = 3, the reference for "mds.pvs.v3" lands in slot 2.
            for (int i = 1; i <= MAX_SEQUENCED_VOLUMES; i++)
            {
                volSeqFXRefs[i - 1] = new RemoteDataReference<ushort>(this, "mds.pvs.v" + i.ToString());
            }
            fixVolFXRefs = new RemoteDataReference<ushort>[MAX_FIXED_VOLUMES];
            // The fixed-volume keys use the same one-based naming: "mds.pfv.v1" to "mds.pfv.v14"
            // go into slots 0 to 13.
            for (int i = 1; i <= MAX_FIXED_VOLUMES; i++)
            {
                fixVolFXRefs[i - 1] = new RemoteDataReference<ushort>(this, "mds.pfv.v" + i.ToString());
            }
            // This is a single reference exposed by fixVolCount, separate from the array entries,
            // although its key shares their "mds.pfv." prefix.
            fixVolCountRef = new RemoteDataReference<ushort>(this, "mds.pfv.vldCnt");
        }

        /// <summary>
        /// Reads the entry at a zero-based index: index 0 returns the value under "mds.pvs.v1" and
        /// index 15 the value under "mds.pvs.v16".
        /// </summary>
        public ushort getVolSeqFX(int index)
        {
            // Negative and too-large indices are rejected here, so an index such as 16 raises a
            // plain System.Exception with the index in its message, not an
            // IndexOutOfRangeException from the array.
            if (index >= 0 && index < MAX_SEQUENCED_VOLUMES)
            {
                return volSeqFXRefs[index].ReadValue();
            }
            else
            {
                throw new Exception("AdvancedModeData.getVolSeqFX invalid index: " + index);
            }
        }

        /// <summary>
        /// Uses the same zero-based mapping and the same bounds as getVolSeqFX, and writes nothing
        /// when the index fails the check.
        /// </summary>
        public void setVolSeqFX(int index, ushort value)
        {
            if (index >= 0 && index < MAX_SEQUENCED_VOLUMES)
            {
                volSeqFXRefs[index].WriteValue(value);
            }
            else
            {
                throw new Exception("AdvancedModeData.setVolSeqFX invalid index: " + index);
            }
        }

        /// <summary>
        /// Follows the same pattern over the 14-entry fixed-volume array: valid indices are 0 to
        /// 13, and index 14 throws.
        /// </summary>
        public ushort getFixedVolFX(int index)
        {
            if (index >= 0 && index < MAX_FIXED_VOLUMES)
            {
                return fixVolFXRefs[index].ReadValue();
            }
            else
            {
                throw new Exception("AdvancedModeData.getFixedVolFX invalid index: " + index);
            }
        }

        /// <summary>
        /// Writes a fixed-volume entry for indices 0 to 13 and throws System.Exception for any
        /// other index before writing.
        /// </summary>
        public void setFixedVolFX(int index, ushort value)
        {
            if (index >= 0 && index < MAX_FIXED_VOLUMES)
            {
                fixVolFXRefs[index].WriteValue(value);
            }
            else
            {
                throw new Exception("AdvancedModeData.setFixedVolFX invalid index: " + index);
            }
        }

        /// <summary>
        /// Every property below calls ReadValue or WriteValue on the reference each time it is
        /// accessed, instead of keeping a copy in this object.
        /// </summary>
        public ushort fixVolCount { get { return fixVolCountRef.ReadValue(); } set { fixVolCountRef.WriteValue(value); } }

        public bool mixOn { get { return mixOnRef.ReadValue(); } set { mixOnRef.WriteValue(value); } }
        public bool volSeqOn { get { return volSeqOnRef.ReadValue(); } set { volSeqOnRef.WriteValue(value); } }
        public bool fixedVolOn { get { return fixedVolOnRef.ReadValue(); } set { fixedVolOnRef.WriteValue(value); } }
        public bool autoBlowoutOn { get { return autoBlowoutOnRef.ReadValue(); } set { autoBlowoutOnRef.WriteValue(value); } }
        public bool cycleCountOn { get { return cycleCountOnRef.ReadValue(); } set { cycleCountOnRef.WriteValue(value); } }

        public ushort aspFxVol { get { return aspFxVolRef.ReadValue(); } set { aspFxVolRef.WriteValue(value); } }
        public ushort mixFxVol { get { return mixFxVolRef.ReadValue(); } set { mixFxVolRef.WriteValue(value); } }

        public ushort mixCount { get { return mixCountRef.ReadValue(); } set { mixCountRef.WriteValue(value); } }
        public byte mixSpdNum { get { return mixSpdNumRef.ReadValue(); } set { mixSpdNumRef.WriteValue(value); } }

        public byte fixedVolNum { get { return fixedVolNumRef.ReadValue(); } set { fixedVolNumRef.WriteValue(value); } }
        public byte volSeqCount { get { return volSeqCountRef.ReadValue(); } set { volSeqCountRef.WriteValue(value); } }
        public byte actSeqNum { get { return actSeqNumRef.ReadValue(); } set { actSeqNumRef.WriteValue(value); } }
        public byte aspSpdNum { get { return aspSpdNumRef.ReadValue(); } set { aspSpdNumRef.WriteValue(value); } }
        public byte dspSpdNum { get { return dspSpdNumRef.ReadValue(); } set { dspSpdNumRef.WriteValue(value); } }
    }
}
