/*
 * Exposes the "DiluteModeData" group as typed properties, each backed by a RemoteDataReference
 * keyed under "mds.dlt." or, for the sixteen sequenced volumes, "mds.dvs.vN". The constructor
 * gives the client to the RemoteDataGroup base and then builds every reference, after which the
 * properties call ReadValue or WriteValue each time they are accessed. One property, aspNum, works
 * differently: it lives in a private field of this object and never goes through a reference.
 * Indexed volume access goes through get and set methods that check the bounds first.
 */
using System;
using Jalbevio.Development.RAP;
namespace Jalbevio.Development.E4Remote
{
    public class DiluteModeData : RemoteDataGroup
    {
        /// <summary>
        /// This is the length of volSeqFXRefs and the bound used by getVolSeqFX and setVolSeqFX; it
        /// has the same value as AdvancedModeData's constant, but the two are separate, so changing
        /// one does not change the other.
        /// </summary>
        public const int MAX_SEQUENCED_VOLUMES = 16; 
        public RemoteDataReference<bool> mixOnRef;
        public RemoteDataReference<bool> volSeqOnRef;
        public RemoteDataReference<bool> autoBlowoutOnRef;
        public RemoteDataReference<bool> cycleCountOnRef;
        public RemoteDataReference<ushort> asp1FxVolumeRef;
        public RemoteDataReference<ushort> asp2FxVolumeRef;
        public RemoteDataReference<ushort> mixFxVolRef;
        public RemoteDataReference<ushort> mixCountRef;
        public RemoteDataReference<byte> aspSpdNumRef;
        public RemoteDataReference<byte> dspSpdNumRef;
        public RemoteDataReference<byte> mixSpdNumRef;
        public RemoteDataReference<byte> volSeqCountRef;
        public RemoteDataReference<byte> actSeqNumRef;
        /// <summary>
        /// Backing field for aspNum; it has no key and no reference, so its value exists only in
        /// this instance and starts at 0.
        /// </summary>
        private byte _aspNum;
        public RemoteDataReference<ushort>[] volSeqFXRefs;

        public DiluteModeData(RemoteDataClient rdc) : base(rdc, "DiluteModeData")
        {
            mixOnRef = new RemoteDataReference<bool>(this, "mds.dlt.mxOn");
            volSeqOnRef = new RemoteDataReference<bool>(this, "mds.dlt.vsOn");
            autoBlowoutOnRef = new RemoteDataReference<bool>(this, "mds.dlt.abOn");
            cycleCountOnRef = new RemoteDataReference<bool>(this, "mds.dlt.ccOn");
            asp1FxVolumeRef = new RemoteDataReference<ushort>(this, "mds.dlt.asp1Vol");
            asp2FxVolumeRef = new RemoteDataReference<ushort>(this, "mds.dlt.asp2Vol");
            mixFxVolRef = new RemoteDataReference<ushort>(this, "mds.dlt.mixFxVol");
            mixCountRef = new RemoteDataReference<ushort>(this, "mds.dlt.mixCnt");
            aspSpdNumRef = new RemoteDataReference<byte>(this, "mds.dlt.aspSpdNum");
            dspSpdNumRef = new RemoteDataReference<byte>(this, "mds.dlt.dspSpdNum");
            mixSpdNumRef = new RemoteDataReference<byte>(this, "mds.dlt.mixSpdNum");
            volSeqCountRef = new RemoteDataReference<byte>(this, "mds.dlt.volSeqCnt");
            actSeqNumRef = new RemoteDataReference<byte>(this, "mds.dlt.actSeqNum");

            // Slots 0 to 15 receive keys "mds.dvs.v1" to "mds.dvs.v16", because the loop counter
            // is one-based and slot i - 1 gets suffix i.
            volSeqFXRefs = new RemoteDataReference<ushort>[MAX_SEQUENCED_VOLUMES];
            for (int i = 1; i <= MAX_SEQUENCED_VOLUMES; i++)
            {
                volSeqFXRefs[i - 1] = new RemoteDataReference<ushort>(this, "mds.dvs.v" + i.ToString());
            }
        }

        public bool volSeqOn { get { return volSeqOnRef.ReadValue(); } set { volSeqOnRef.WriteValue(value); } }
        public bool mixOn { get { return mixOnRef.ReadValue(); } set { mixOnRef.WriteValue(value); } }
        public bool autoBlowoutOn { get { return autoBlowoutOnRef.ReadValue(); } set { autoBlowoutOnRef.WriteValue(value); } }
        public bool cycleCountOn { get { return cycleCountOnRef.ReadValue(); } set { cycleCountOnRef.WriteValue(value); } }
        public ushort asp1FxVolume { get { return asp1FxVolumeRef.ReadValue(); } set { asp1FxVolumeRef.WriteValue(value); } }
        public ushort asp2FxVolume { get { return asp2FxVolumeRef.ReadValue(); } set { asp2FxVolumeRef.WriteValue(value); } }
        public ushort mixFxVol { get { return mixFxVolRef.ReadValue(); } set { mixFxVolRef.WriteValue(value); } }

        public ushort mixCount { get { return mixCountRef.ReadValue(); } set { mixCountRef.WriteValue(value); } }
        public byte aspSpdNum { get { return aspSpdNumRef.ReadValue(); } set { aspSpdNumRef.WriteValue(value); } }
        public byte dspSpdNum { get { return dspSpdNumRef.ReadValue(); } set { dspSpdNumRef.WriteValue(value); } }
        public byte mixSpdNum { get { return mixSpdNumRef.ReadValue(); } set { mixSpdNumRef.WriteValue(value); } }
        public byte actSeqNum { get { return actSeqNumRef.ReadValue(); } set { actSeqNumRef.WriteValue(value); } }
        /// <summary>
        /// Unlike the other properties, this reads and writes only the local field and calls
        /// neither ReadValue nor WriteValue.
        /// </summary>
        public byte aspNum { get { return _aspNum; } set { _aspNum = value; } }

        /// <summary>
        /// Returns the entry at a zero-based index, so index 4 reads "mds.dvs.v5"; any index
        /// outside 0 to 15 throws System.Exception with the index in the message.
        /// </summary>
        public ushort getVolSeqFX(int index)
        {
            if (index >= 0 && index < MAX_SEQUENCED_VOLUMES)
            {
                return volSeqFXRefs[index].ReadValue();
            }
            else
            {
                throw new Exception("DiluteModeData.getVolSeqFX invalid index: " + index);
            }
        }

        /// <summary>
        /// Writes the entry at a zero-based index within the same 0 to 15 range, and throws before
        /// any write when the index is out of range.
        /// </summary>
        public void setVolSeqFX(int index, ushort value)
        {
            if (index >= 0 && index < MAX_SEQUENCED_VOLUMES)
            {
                volSeqFXRefs[index].WriteValue(value);
            }
            else
            {
                throw new Exception("DiluteModeData.setVolSeqFX invalid index: " + index);
            }
        }

        /// <summary>
        /// Although it is declared after the indexed methods, this property is backed like the
        /// others, by volSeqCountRef under key "mds.dlt.volSeqCnt".
        /// </summary>
        public byte volSeqCount { get { return volSeqCountRef.ReadValue(); } set { volSeqCountRef.WriteValue(value); } }

    }
}
