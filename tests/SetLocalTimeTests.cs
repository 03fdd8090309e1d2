/*
 * Runs the SetLocalTime program once with six numbers and once with three, each time naming a
 * record file under SETLOCALTIME_RECORD. It then checks what the program printed and what the
 * record file holds.
 */
using System.IO;
using Xunit;

namespace Jalbevio.Tests
{
    public class SetLocalTimeTests
    {
        static readonly string Exe = Repo.ProgramPath("007_SetLocalTime", "SetLocalTime.exe");

        [Fact]
        public void ValidArgumentsReachTheClockStandIn()
        {
            string record = Path.GetTempFileName();
            // GetTempFileName creates the file, so deleting it leaves a fresh path that exists
            // only if the program writes it; the second test relies on this.
            File.Delete(record);
            string output;
            Repo.Run(Exe, "2031 7 4 13 5 9", out output, "SETLOCALTIME_RECORD", record);
            Assert.DoesNotContain("FAILED", output);
            Assert.Equal("SetLocalTime 2031-07-04 13:05:09\n", File.ReadAllText(record));
            File.Delete(record);
        }

        [Fact]
        public void WrongArgumentCountPrintsTheErrorAndSetsNothing()
        {
            string record = Path.GetTempFileName();
            File.Delete(record);
            string output;
            Repo.Run(Exe, "2031 7 4", out output, "SETLOCALTIME_RECORD", record);
            Assert.Contains("Error: invalid number of paramters", output);
            Assert.False(File.Exists(record));
        }
    }
}
