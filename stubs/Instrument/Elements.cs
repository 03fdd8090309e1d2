// Part of the stand-in instrument (see Instrument.cs): its data-definition dictionary, holding every
// element the project's code reads or writes: the data groups of 002, plus ver, di.events,
// mds.blo.spd and mds.rst.spd. Types are RemoteDataDef's codes; values start as FALSE, 0 or empty.
using System.Collections.Generic;

namespace Jalbevio.Stubs
{
    public partial class Instrument
    {
        // RemoteDataDef's type codes
        const int BOOL = 1, UINT8 = 3, INT16 = 4, UINT16 = 5, UINT32 = 7, STRING = 10;
        const int FLAGS_ARRAY = 4;

        class Element
        {
            public string Id;
            public int Type, Flags, Size;
            public string[] Values;
        }

        readonly List<Element> _elements = new List<Element>();
        readonly Dictionary<string, Element> _byId = new Dictionary<string, Element>();

        void AddElements()
        {
            Add(STRING, "ver");
            Add(UINT8, "di.events");
            // PipetteSystemData, SetupData
            Add(UINT16, "sys.errorCode sys.altStart sys.initError sys.initError2");
            Add(UINT8, "usr.sndLvl usr.dateFmt usr.timDspFmt usr.langCode");
            Add(INT16, "usr.usBrghtns");
            // ModelConfiguration
            Add(UINT16, "pdmCfg.modelCd pdmCfg.totalVolumeFX pdmCfg.volumeIncFX pdmCfg.volMajIncFX pdmCfg.volumeMinFX " +
                "pdmCfg.totalEU pdmCfg.maximumEU pdmCfg.mdPUExtraEU pdmCfg.mdOvrShtEU pdmCfg.dltAirEU pdmCfg.revPUExtraEU");
            Add(STRING, "pdmCfg.modelStr pdmCfg.volStr pdmCfg.unitStr");
            Add(UINT8, "pdmCfg.fpDecPlaces pdmCfg.numSpeeds");
            Add(INT16, "pdmCfg.mdAliqOneCorEU");
            foreach (string head in new[] { "20", "200", "1000" })
                foreach (string steps in new[] { "stpsTL", "defStpsTL", "stpsPreTL", "defStpsPreTL" })
                    Add(UINT16, "a96." + head + "." + steps);
            // PipetteStatus
            Add(INT16, "pdmStat.curPos");
            Add(UINT16, "pdmStat.curVolEU pdmStat.curVolFX pdmStat.aspCtr pdmStat.dspCtr pdmStat.aspCtrAcc pdmStat.dspCtrAcc " +
                "pdmStat.mixCtr pdmStat.phaseReq pdmStat.phaseCtr pdmStat.peState pdmStat.peOpcode pdmStat.peInstNum");
            Add(UINT32, "pdmStat.cycleCtr");
            Add(BOOL, "pdmStat.needsBlowout pdmStat.needsReset a96.homeInit");
            Add(STRING, "pdmStat.programId pdmStat.pePrompt");
            Add(UINT8, "a96.noHeadOp");
            // Modes: BasicModeData, AdvancedModeData, DiluteModeData, MultiDispModeData, ReverseModeData
            Add(UINT16, "mds.bas.aspFxVol");
            Add(UINT8, "mds.bas.spdNum mds.blo.spd mds.rst.spd");
            Add(BOOL, "mds.pip.mxOn mds.pip.vsOn mds.pip.fvOn mds.pip.abOn mds.pip.ccOn");
            Add(UINT16, "mds.pip.aspFxVol mds.pip.mixFxVol mds.pip.mixCnt mds.pfv.vldCnt");
            Add(UINT8, "mds.pip.aspSpd mds.pip.dspSpd mds.pip.mixSpd mds.pip.fixVol mds.pip.volSeqCnt mds.pip.actSeqNum");
            Add(BOOL, "mds.dlt.mxOn mds.dlt.vsOn mds.dlt.abOn mds.dlt.ccOn");
            Add(UINT16, "mds.dlt.asp1Vol mds.dlt.asp2Vol mds.dlt.mixFxVol mds.dlt.mixCnt");
            Add(UINT8, "mds.dlt.aspSpdNum mds.dlt.dspSpdNum mds.dlt.mixSpdNum mds.dlt.volSeqCnt mds.dlt.actSeqNum");
            Add(BOOL, "mds.mlt.vsOn mds.mlt.fvsOn mds.mlt.boJsOn mds.mlt.hasExtraVol");
            Add(UINT16, "mds.mlt.autoTnthSecs mds.mlt.aspFxVol mds.mlt.aliqFxVol mds.mvs.volSeqCnt mds.mfv.vldCnt");
            Add(UINT8, "mds.mlt.cnt mds.mlt.aspSpdNum mds.mlt.dspSpdNum mds.mlt.vsAspNum mds.mlt.actSeqNum mds.mlt.aliqFxVolNum");
            Add(BOOL, "mds.rev.vsOn mds.rev.fvOn mds.rev.abOn mds.rev.ccOn");
            Add(UINT16, "mds.rev.aspFxVol mds.rev.mixFxVol mds.rfv.vldCnt");
            Add(UINT8, "mds.rev.aspSpdNum mds.rev.dspSpdNum mds.rev.fixVolNum mds.rev.volSeqCnt mds.rev.actSeqNum");
            // Sequenced (16) and fixed (14) volume lists, named from v1
            foreach (string list in new[] { "pvs", "dvs", "mvs", "rvs" })
                for (int i = 1; i <= 16; i++)
                    Add(UINT16, "mds." + list + ".v" + i);
            foreach (string list in new[] { "pfv", "mfv", "rfv" })
                for (int i = 1; i <= 14; i++)
                    Add(UINT16, "mds." + list + ".v" + i);
        }

        /// <summary>Adds the space-separated ids, each a single value of the type.</summary>
        void Add(int type, string ids)
        {
            foreach (string id in ids.Split(' '))
                AddElement(id, type, 0, 1);
        }

        /// <summary>Adds one element; with FLAGS_ARRAY it holds count values, read by GI, written by SI/SM.</summary>
        public void AddElement(string id, int type, int flags, int count)
        {
            int size = type == STRING ? 32 : type == UINT32 ? 4 : type == UINT16 || type == INT16 ? 2 : 1;
            Element e = new Element { Id = id, Type = type, Flags = flags, Size = size, Values = new string[count] };
            for (int i = 0; i < count; i++)
                e.Values[i] = type == BOOL ? "FALSE" : type == STRING ? "" : "0";
            _elements.Add(e);
            _byId.Add(id, e);
        }
    }
}
