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
            AddProgramEngineAnswers();
        }
    }
}
