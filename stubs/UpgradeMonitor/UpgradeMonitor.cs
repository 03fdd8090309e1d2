// Stand-in for the installation monitor, the host program that the installer shows while FWVerTest
// (and the upgrade tool) run: it listens on the named pipe "JalbevioUpgradeReports" (under Mono a
// Unix socket) and prints each message it receives, one connection per message. The next listener
// opens before the current one closes, so messages sent one right after another all arrive.
//
//   mono UpgradeMonitor.exe [pipe name]
//
// Tests start it in-process: UpgradeMonitor.Start(name, message => ...).
using System;
using System.IO;
using System.IO.Pipes;
using System.Text;
using System.Threading;

namespace Jalbevio.Stubs
{
    public static class UpgradeMonitor
    {
        public const string PIPE_NAME = "JalbevioUpgradeReports";

        public static void Main(string[] args)
        {
            string pipeName = args.Length > 0 ? args[0] : PIPE_NAME;
            Console.WriteLine("Upgrade monitor stand-in listening on pipe " + pipeName);
            Start(pipeName, Console.WriteLine).Join();
        }

        /// <summary>Listens on a background thread, handing each message to onMessage.</summary>
        public static Thread Start(string pipeName, Action<string> onMessage)
        {
            Thread listener = new Thread(() =>
            {
                NamedPipeServerStream pipe = new NamedPipeServerStream(pipeName, PipeDirection.In, NamedPipeServerStream.MaxAllowedServerInstances);
                while (true)
                {
                    pipe.WaitForConnection();
                    // The next listener opens before this one closes, so a message sent meanwhile waits for it.
                    NamedPipeServerStream next = new NamedPipeServerStream(pipeName, PipeDirection.In, NamedPipeServerStream.MaxAllowedServerInstances);
                    using (StreamReader reader = new StreamReader(pipe, Encoding.UTF8))
                        onMessage(reader.ReadToEnd());
                    pipe = next;
                }
            }) { IsBackground = true };
            listener.Start();
            return listener;
        }
    }
}
