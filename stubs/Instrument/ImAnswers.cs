// Part of the stand-in instrument (see Instrument.cs): its answers to method invocations (IM).
// A method listed here answers with the fields its function returns: the return code, then the
// values. A method not listed answers return code 0 and ten "0" values, enough fields for every
// caller. To answer a method, add a line below, or from a test: instrument.ImAnswers["Name"] = ...
namespace Jalbevio.Stubs
{
    public partial class Instrument
    {
        void AddImAnswers()
        {
            ImAnswers["FP_GetSerialNumber"] = args => new[] { RC_OK, "123456789" };
            // PM_SetDefaultParms <mode>: as an instrument gives a mode its default parameters, the
            // mode's volumes (its volume, multi-dispense's aliquot, dilute's two, and the entries of
            // its fixed and sequenced lists) take a tenth of the tip; multi-dispense divides the tip
            // by its aliquot and cannot count aliquots of 0.
            ImAnswers["PM_SetDefaultParms"] = args =>
            {
                string[][] volumes = { new[] { "mds.bas.aspFxVol" }, new[] { "mds.pip.aspFxVol", "mds.pfv.v", "mds.pvs.v" },
                    new[] { "mds.mlt.aliqFxVol", "mds.mfv.v", "mds.mvs.v" }, new[] { "mds.rev.aspFxVol", "mds.rfv.v", "mds.rvs.v" },
                    new[] { "mds.dlt.asp1Vol", "mds.dlt.asp2Vol", "mds.dvs.v" } };
                int mode = ParseInt(Arg(args, 0));
                string tenth = (ParseInt(_byId["pdmCfg.totalVolumeFX"].Values[0]) / 10).ToString();
                foreach (string id in mode >= 0 && mode < volumes.Length ? volumes[mode] : new string[0])
                    for (int i = 1; i <= (id.EndsWith(".v") ? 16 : 1); i++)
                    {
                        Element e;
                        if (_byId.TryGetValue(id.EndsWith(".v") ? id + i : id, out e))
                            e.Values[0] = tenth;
                    }
                return Ok();
            };
            AddProgramEngineAnswers();
        }
    }
}
