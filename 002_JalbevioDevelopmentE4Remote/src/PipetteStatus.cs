/*
 * Presents status values as properties, each reading through a RemoteDataReference built in the
 * constructor, with the group registered under the name "PipetteStatus". Every property is
 * get-only except noHeadOp, which also writes. Most names sit under "pdmStat.", while homeInit and
 * noHeadOp use "a96.". The firmware version uses the bare name "ver", the same name
 * PipetteSystemData binds.
 */
using Jalbevio.Development.RAP;

namespace Jalbevio.Development.E4Remote
{
    public class PipetteStatus : RemoteDataGroup
    {

        #region remote data properties

        /// <summary>
        /// Each access calls ReadValue again, and no value is cached in this class.
        /// </summary>
        public string fwVerString { get { return fwVerStringRef.ReadValue(); } }
        public string programId { get { return programIdRef.ReadValue(); } }

        public ushort aspCtr { get { return aspCtrRef.ReadValue(); } }
        public ushort dspCtr { get { return dspCtrRef.ReadValue(); } }
        public ushort aspCtrAcc { get { return aspCtrAccRef.ReadValue(); } }
        public ushort dspCtrAcc { get { return dspCtrAccRef.ReadValue(); } }

        public string pePrompt { get { return pePromptRef.ReadValue(); } }
        public ushort peInstNum { get { return peInstNumRef.ReadValue(); } }
        public ushort peOpcode { get { return peOpcodeRef.ReadValue(); } }
        public ushort peState { get { return peStateRef.ReadValue(); } }
        public ushort phaseReq { get { return phaseReqRef.ReadValue(); } }
        public ushort phaseCtr { get { return phaseCtrRef.ReadValue(); } }

        public bool needsBlowout
        {
            get { return needsBlowoutRef.ReadValue(); }
        }

        public bool needsReset
        {
            get { return needsResetRef.ReadValue(); }
        }

        /// <summary>
        /// This is signed, unlike the other numeric status values here, so negative values can come
        /// back.
        /// </summary>
        public short curPos { get { return curPosRef.ReadValue(); } }
        public ushort curVolEU { get { return curVolEURef.ReadValue(); } }
        public ushort mixCtr { get { return mixCtrRef.ReadValue(); } }

        /// <summary>
        /// The only 32-bit counter here, since the other counters are ushort and hold at most
        /// 65535.
        /// </summary>
        public uint cycleCtr { get { return cycleCtrRef.ReadValue(); } }

        public bool homeInit { get { bool retVal = homeInitRef.ReadValue(); return retVal; } }

        /// <summary>
        /// The only writable status value: its setter forwards to WriteValue on the "a96.noHeadOp"
        /// reference.
        /// </summary>
        public byte noHeadOp
        {
            get { byte retVal = noHeadOpRef.ReadValue(); return retVal; }
            set { noHeadOpRef.WriteValue(value); }
        }

        #endregion

        #region remote data object reference defs

        /// <summary>
        /// Each reference is assigned once in the constructor and is public alongside the property
        /// that reads it.
        /// </summary>
        public RemoteDataReference<short> curPosRef;
        public RemoteDataReference<ushort> curVolEURef;             // unsigned!
        public RemoteDataReference<ushort> curVolFXRef;             // unsigned!
        public RemoteDataReference<ushort> aspCtrRef;
        public RemoteDataReference<ushort> dspCtrRef;
        public RemoteDataReference<ushort> aspCtrAccRef;
        public RemoteDataReference<ushort> dspCtrAccRef;
        public RemoteDataReference<ushort> mixCtrRef;
        public RemoteDataReference<uint> cycleCtrRef;
        public RemoteDataReference<bool> needsBlowoutRef;
        public RemoteDataReference<bool> needsResetRef;
        public RemoteDataReference<ushort> phaseReqRef;
        public RemoteDataReference<ushort> phaseCtrRef;
        public RemoteDataReference<string> programIdRef;
        public RemoteDataReference<ushort> peStateRef;
        public RemoteDataReference<ushort> peOpcodeRef;
        public RemoteDataReference<ushort> peInstNumRef;
        public RemoteDataReference<string> pePromptRef;
        public RemoteDataReference<bool> homeInitRef;
        public RemoteDataReference<byte> noHeadOpRef;
        public RemoteDataReference<string> fwVerStringRef;

        #endregion

        /// <summary>
        /// Passes the client and "PipetteStatus" to RemoteDataGroup before creating the references,
        /// so the group exists when each reference receives it.
        /// </summary>
        public PipetteStatus(RemoteDataClient rdc)
            : base(rdc, "PipetteStatus")
        {
            curPosRef = new RemoteDataReference<short>(this, "pdmStat.curPos");
            curVolEURef = new RemoteDataReference<ushort>(this, "pdmStat.curVolEU");
            curVolFXRef = new RemoteDataReference<ushort>(this, "pdmStat.curVolFX");
            aspCtrRef = new RemoteDataReference<ushort>(this, "pdmStat.aspCtr");
            dspCtrRef = new RemoteDataReference<ushort>(this, "pdmStat.dspCtr");
            aspCtrAccRef = new RemoteDataReference<ushort>(this, "pdmStat.aspCtrAcc");
            dspCtrAccRef = new RemoteDataReference<ushort>(this, "pdmStat.dspCtrAcc");
            mixCtrRef = new RemoteDataReference<ushort>(this, "pdmStat.mixCtr");
            cycleCtrRef = new RemoteDataReference<uint>(this, "pdmStat.cycleCtr");
            needsBlowoutRef = new RemoteDataReference<bool>(this, "pdmStat.needsBlowout");
            needsResetRef = new RemoteDataReference<bool>(this, "pdmStat.needsReset");
            phaseReqRef = new RemoteDataReference<ushort>(this, "pdmStat.phaseReq");
            phaseCtrRef = new RemoteDataReference<ushort>(this, "pdmStat.phaseCtr");
            programIdRef = new RemoteDataReference<string>(this, "pdmStat.programId");
            peStateRef = new RemoteDataReference<ushort>(this, "pdmStat.peState");
            peOpcodeRef = new RemoteDataReference<ushort>(this, "pdmStat.peOpcode");
            peInstNumRef = new RemoteDataReference<ushort>(this, "pdmStat.peInstNum");
            pePromptRef = new RemoteDataReference<string>(this, "pdmStat.pePrompt");
            // These two bind under the a96 prefix rather than pdmStat.
            homeInitRef = new RemoteDataReference<bool>(this, "a96.homeInit");
            noHeadOpRef = new RemoteDataReference<byte>(this, "a96.noHeadOp");
            // Uses the bare name "ver", which PipetteSystemData also binds.
            fwVerStringRef = new RemoteDataReference<string>(this, "ver");
        }
    }
}
