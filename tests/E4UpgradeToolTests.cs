using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using Jalbevio.Development.E4Remote;
using Jalbevio.Development.E4UpgradeTool;
using Jalbevio.Development.RAP;
using Jalbevio.Stubs;
using Xunit;

namespace Jalbevio.Tests
{
    /// <summary>The upgrade tool (004) with the stand-in instrument, the DFU stand-in and the monitor stand-in.</summary>
    public class E4UpgradeToolTests : IDisposable
    {
        static readonly string Exe = Repo.ProgramPath("004_Jalbevio", "E4UpgradeTool.exe");
        /// <summary>
        /// This is the image shipped beside the tool, which the unattended upgrade programs; tests
        /// compare its element data with the flash file.
        /// </summary>
        static readonly string Image = Path.Combine(Path.GetDirectoryName(Exe), "E4UPGRADE.dfu");
        readonly string dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;
        /// <summary>
        /// This file plays the device's flash: tests fill it before a run and read it afterwards.
        /// </summary>
        readonly string flash;
        /// <summary>
        /// The instrument reports firmware 1.0.4.1968, and the tool names the archived files
        /// E4UPGRADE_1.0.4.* after that version.
        /// </summary>
        readonly Instrument pipette = new Instrument("1.0.4.1968", 128) { Log = null };
        readonly BlockingCollection<string> messages = new BlockingCollection<string>();
        /// <summary>
        /// This is set only once Run has started the monitor. The monitor's listener loops for
        /// ever, so Dispose has to kill the process.
        /// </summary>
        Process monitor;

        public E4UpgradeToolTests()
        {
            flash = Path.Combine(dir, "flash.bin");
            pipette.Start(0);
        }

        public void Dispose()
        {
            pipette.Stop();
            if (monitor != null)
                monitor.Kill();
            Directory.Delete(dir, true);
        }

        string Archive(string file)
        {
            // This is where the tool keeps archived firmware, under XDG_DATA_HOME, which the tests
            // set to dir.
            return Path.Combine(dir, "Jalbevio", "FWArchive", file);
        }

        /// <summary>Runs the tool with its own archive, DFU flash and monitor pipe (TMPDIR); returns the exit code.</summary>
        int Run(string endpoint)
        {
            var psi = new ProcessStartInfo("mono", "\"" + Repo.ProgramPath("stubs/UpgradeMonitor", "UpgradeMonitor.exe") + "\"")
            { UseShellExecute = false, RedirectStandardOutput = true };
            // Monitor and tool both get TMPDIR set to dir, so they meet on the same pipe while
            // staying apart from other runs.
            psi.EnvironmentVariables["TMPDIR"] = dir;
            monitor = Process.Start(psi);
            monitor.OutputDataReceived += (s, e) => { if (e.Data != null) messages.Add(e.Data); };
            monitor.BeginOutputReadLine();
            // Blocks until the monitor prints its listening line, so the pipe is open before the
            // tool sends its first report.
            messages.Take();        // listening
            string output;
            // The tool's console output is not checked; results come from the exit code, the
            // monitor messages and the files.
            return Repo.Run(Exe, "NO_INTERACT", out output, "JALBEVIO_RAP_ENDPOINT", endpoint,
                "XDG_DATA_HOME", dir, "TMPDIR", dir, "STDFU_STUB_FLASH_FILE", flash);
        }

        string LastMessage()
        {
            string message = null;
            // Skips progress lines until a <DONE> or <FAILED> report arrives. If no line comes
            // within 5 seconds, TryTake fails and sets message to null, which the caller's
            // assertion then reports.
            while (messages.TryTake(out message, 5000) && !message.StartsWith("<DONE>") && !message.StartsWith("<FAILED>")) { }
            return message;
        }

        static byte[] Bytes(string file, int offset, int count)
        {
            return File.ReadAllBytes(file).Skip(offset).Take(count).ToArray();
        }

        [Fact]
        public void UnattendedUpgradeArchivesTheFirmwareAndProgramsTheNewImage()
        {
            // 256 KiB of 0x5A marks the old firmware, so the archived copy can be told apart from
            // the new image.
            File.WriteAllBytes(flash, Enumerable.Repeat((byte)0x5A, 262144).ToArray());
            Assert.Equal(0, Run("127.0.0.1:" + pipette.Port));
            Assert.Equal("<DONE>Firmware upgraded to 0105", LastMessage());
            // The instrument must have received the request to start its bootloader.
            Assert.Contains(pipette.Requests, r => r.Contains("SE_ExecBootloader"));
            // the image's one element (16 KiB at 0x08003800) is in the flash, the old firmware in the archive
            Assert.Equal(Bytes(Image, 11 + 274 + 8, 16384), Bytes(flash, 0x3800, 16384));
            Assert.Equal("E4UPGRADE_1.0.4.dfu", E4UpgradeConfig.ReadXML(Archive("E4UPGRADE_1.0.4.xml")).FWImage);
            // The archived image holds the old flash content, recognisable by the 0x5A bytes.
            Assert.Contains((byte)0x5A, File.ReadAllBytes(Archive("E4UPGRADE_1.0.4.dfu")));
        }

        [Fact]
        public void UnattendedRunWithNoInstrumentFails()
        {
            Assert.Equal(1, Run(""));
            Assert.Equal("<FAILED>No instrument connected", LastMessage());
        }

        [Fact]
        public void ArchivedFirmwareIsListedAndProgrammedBack()
        {
            File.WriteAllBytes(flash, Enumerable.Repeat((byte)0x5A, 262144).ToArray());
            // The first, unattended run fills the archive with the 0x5A firmware that the dialog
            // below lists.
            Assert.Equal(0, Run("127.0.0.1:" + pipette.Port));

            // in process: Archive..., pick the archived 1.0.4 in the list, Program, close the result box
            string[] env = { "JALBEVIO_RAP_ENDPOINT", "127.0.0.1:" + pipette.Port, "XDG_DATA_HOME", dir, "STDFU_STUB_FLASH_FILE", flash };
            // Each variable's previous value is kept at the same index as its name, so finally can
            // restore it.
            string[] before = new string[env.Length];
            for (int i = 0; i < env.Length; i += 2)
            {
                before[i] = Environment.GetEnvironmentVariable(env[i]);
                Environment.SetEnvironmentVariable(env[i], env[i + 1]);
            }
            string listed = null, result = null;
            try
            {
                // Forms already open (the terminal session's window) are not the tool's.
                List<Form> open = Application.OpenForms.Cast<Form>().ToList();
                Form1 tool = new Form1(false);
                // A Forms timer ticks on the UI thread while the tool's dialogs are open. Each
                // tick advances one step: pick the entry in the archive list, then close the
                // result box, then close the tool, which ends Application.Run.
                Timer timer = new Timer { Interval = 200 };
                timer.Tick += delegate
                {
                    Form other = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f != tool && !open.Contains(f));
                    ListBox list = other == null ? null : other.Controls.Find("listBoxExistingFwImages", true).FirstOrDefault() as ListBox;
                    if (list != null)
                    {
                        // Selecting the first entry fills the selected-version box, which is read
                        // before Program is clicked.
                        list.SelectedIndex = 0;
                        listed = other.Controls.Find("textBoxSelectedVersion", true)[0].Text;
                        ((Button)other.Controls.Find("buttonProgram", true)[0]).PerformClick();
                    }
                    else if (other != null)
                    {
                        // A new form without the list is taken to be the result box, so the tool's
                        // status is read before that form is closed.
                        result = tool.Controls.Find("labelStatus", true)[0].Text;
                        other.Close();
                    }
                    else if (result != null)
                        tool.Close();
                };
                tool.Shown += delegate
                {
                    // The timer starts before the click, so its ticks can handle the dialog that
                    // the Archive button opens.
                    timer.Start();
                    ((Button)tool.Controls.Find("buttonArchive", true)[0]).PerformClick();
                };
                Application.Run(tool);
                timer.Dispose();
            }
            finally
            {
                // The terminal session in this process keeps its own instrument.
                for (int i = 0; i < env.Length; i += 2)
                    Environment.SetEnvironmentVariable(env[i], before[i]);
            }
            Assert.Equal("1.0.4", listed);
            Assert.Equal("Firmware upgraded to 1.0.4", result);
            // The archived 0x5A image is back in flash at the element's offset, replacing the new
            // image from the first run.
            Assert.Equal(Enumerable.Repeat((byte)0x5A, 16384), Bytes(flash, 0x3800, 16384));
        }

        [Fact]
        public void RefreshWithoutTheInstrumentLeavesNoPipetteToUpgrade()
        {
            // in process: the listed pipette is stopped and Refresh clicked, then started again and Refresh clicked
            string before = Environment.GetEnvironmentVariable("JALBEVIO_RAP_ENDPOINT");
            // The previous endpoint is restored in finally.
            Environment.SetEnvironmentVariable("JALBEVIO_RAP_ENDPOINT", "127.0.0.1:" + pipette.Port);
            var seen = new List<string>();
            try
            {
                Form1 tool = new Form1(false);
                Func<string, Control> find = name => tool.Controls.Find(name, true)[0];
                // state joins the number of pipettes under the device tree's first node, whether
                // Upgrade and Archive are enabled, and the status text.
                Func<string> state = () => ((TreeView)find("treeViewDevices")).Nodes[0].Nodes.Count + " pipettes, "
                    + find("buttonUpgrade").Enabled + ", " + find("buttonArchive").Enabled + ", " + find("labelStatus").Text;
                tool.Shown += delegate
                {
                    pipette.Stop();
                    ((Button)find("buttonRefresh")).PerformClick();
                    seen.Add(state());
                    // Restarting on the same port keeps the endpoint given to the tool valid.
                    pipette.Start(pipette.Port);
                    ((Button)find("buttonRefresh")).PerformClick();
                    seen.Add(state());
                    tool.Close();
                };
                Application.Run(tool);
            }
            finally
            {
                // The terminal session in this process keeps its own instrument.
                Environment.SetEnvironmentVariable("JALBEVIO_RAP_ENDPOINT", before);
            }
            // After the first Refresh there is no pipette and both buttons are off. After the
            // second the pipette is back, both buttons are on and the status is empty.
            Assert.Equal(new[] { "0 pipettes, False, False, No instrument connected", "1 pipettes, True, True, " }, seen);
        }

        [Fact]
        public void TransactionsGoOnAfterTheSwitchToTheBootloader()
        {
            // This talks to the instrument directly through a client connection, without the tool.
            ClientConnection cc = new ClientConnection(new HidDataLink(0xEB8, 0x3202));
            cc.DeviceName = HidDataLink.TCP_PREFIX + "127.0.0.1:" + pipette.Port;
            Assert.True(cc.Connect());
            new ServiceMethods(cc).SE_ExecBootloader();
            string ver = "";
            // The transaction runs on the thread pool, so a hang shows up as a failed 10-second
            // wait instead of a stuck test.
            Task<uint> next = Task.Run(() => cc.GetElementValueStringById("ver", ref ver));
            Assert.True(next.Wait(10000), "the next transaction waits for ever");
        }
    }
}
