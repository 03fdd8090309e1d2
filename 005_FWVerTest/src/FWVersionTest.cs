/*
 * Checks that the firmware on an attached HID instrument is at least the version given as the
 * first command-line argument, and reports the result through the process exit code and the
 * console. Main validates the argument, opens the first device found, reads its "ver" element,
 * parses both strings as System.Version and compares them. Failure and upgrade notices also go to
 * a local named pipe through MonitorClient, which opens a new connection for each message, so the
 * monitor must be listening when they are sent. Each outcome ends the process at once with its own
 * exit code, from 0 to 6.
 */
using System;
using System.Text;
using System.IO.Pipes;
using System.Threading;

namespace FWVerTest
{
    #region PIPES_CLIENT

    /// <summary>
    /// Holds only the pipe name and the connect timeout; no connection is kept between messages.
    /// </summary>
    public class MonitorClient
    {
        private string _pipeName;
        /// <summary>
        /// Connect timeout in milliseconds, applied to each message separately, so with no monitor
        /// listening every Send can block this long.
        /// </summary>
        private int _timeOutMS;

        public MonitorClient(string pipeName, int timeOutMS)
        {
            _pipeName = pipeName;
            _timeOutMS = timeOutMS;
        }

        /// <summary>
        /// The Send* wrappers differ only in the token passed to SendCodedMessage; only SendStatus
        /// is called in this document.
        /// </summary>
        public bool SendHeading(string content)
        {
            return SendCodedMessage(@"<HEADING>", content);
        }

        public bool SendStatus(string content)
        {
            return SendCodedMessage(@"<STATUS>", content);
        }

        public bool SendWarning(string content)
        {
            return SendCodedMessage(@"<WARNING>", content);
        }

        public bool SendError(string content)
        {
            return SendCodedMessage(@"<ERROR>", content);
        }

        public bool SendDoneOK(string content)
        {
            return SendCodedMessage(@"<DONE>", content);
        }

        public bool SendDoneFailed(string content)
        {
            return SendCodedMessage(@"<FAILED>", content);
        }

        private bool SendCodedMessage(string token, string content)
        {
            // No separator or terminator is added, so SendStatus("Ready") writes the bytes of
            // "<STATUS>Ready", and each message has a pipe connection of its own.
            string coded = token + content;
            return Send(coded);
        }

        /// <summary>
        /// Connects to the pipe on the local machine (".") and writes the message as UTF-8. It
        /// returns false if connecting or starting the write throws, for example when no server
        /// accepts within _timeOutMS.
        /// </summary>
        public bool Send(string message)
        {
            bool sent = false;

            try
            {
                // Connect throws when no server is available in time, which falls into the catch
                // below and leaves sent false.
                NamedPipeClientStream monitorPipe = new NamedPipeClientStream(@".", _pipeName,
                    PipeDirection.Out, PipeOptions.Asynchronous);

                //Monitor pipe should be made before installation starts
                //so that most messages can get through
                monitorPipe.Connect(_timeOutMS);

                byte[] _buffer = Encoding.UTF8.GetBytes(message);
                // AsyncSend ends, flushes and closes the pipe before Send returns, so a program
                // that exits right after sending does not lose the message.
                AsyncSend(monitorPipe.BeginWrite(_buffer, 0, _buffer.Length, null, monitorPipe));

                // Only connecting and starting the write can make this line unreachable, because
                // AsyncSend catches its own exceptions; a failure in EndWrite, Flush or Close
                // still returns true.
                sent = true;
            }
            catch (Exception) { }
            return sent;
        }

        /// <summary>
        /// Waits for the write to end, then flushes and closes the pipe. Exceptions are swallowed.
        /// </summary>
        private void AsyncSend(IAsyncResult iar)
        {
            try
            {
                // The stream comes back through AsyncState because Send passed monitorPipe as the
                // state object to BeginWrite.
                NamedPipeClientStream pipeStream = (NamedPipeClientStream)iar.AsyncState;

                //End the write
                pipeStream.EndWrite(iar);
                // EndWrite has already waited for the write to finish, so flushing and closing
                // here ends this message's pipe session before Send returns.
                pipeStream.Flush();
                pipeStream.Close();
                pipeStream.Dispose();
            }
            catch (Exception) { }
        }
    }

    #endregion PIPES_CLIENT

    #region VERSION_CHECK
    public class Program
    {
        public const uint MT_VENDOR_ID = 0xEB8;
        public const uint E4_PRODUCT_ID = 0x3202;
        /// <summary>
        /// Capacity of the path and name arrays handed to FindDevices.
        /// </summary>
        public const int MAX_COMM_DEVICES = 10;

        /// <summary>
        /// The monitor has to serve a pipe under this exact name for any status message to arrive.
        /// </summary>
        private const string pipeName = "JalbevioUpgradeReports";

        private static MonitorClient monitorClient;

        static void Main(string[] args)
        {
            string[] devicePaths = new string[MAX_COMM_DEVICES];
            string[] deviceNames = new string[MAX_COMM_DEVICES];

            // Starting empty lets the IsNullOrEmpty check below catch a read that leaves the
            // string unchanged.
            string verStr = "";
            Version comparand = null;
            Version targetVersion = null;

            //Client for sending messages to the INSTALLATION MONITOR
            //connect timeout in 10 seconds
            monitorClient = new MonitorClient(pipeName, 10000);

            Console.WriteLine("Jalbevio Instrument Firmware Version Test Utility [Ver 1.0.0]");

            // Exit codes: 0 meets the minimum, 1 too old, 2 no minimum given, 3 minimum
            // unparsable, 4 no device or connection failure, 5 empty version read, 6 device
            // version unparsable.
            if (args.Length > 0)
            {
                string listedVersion = args[0];

                Console.WriteLine("Minimum firmware required: " + listedVersion);
                // Elements of args are never null, but an empty quoted argument arrives as an
                // empty string.
                if (string.IsNullOrEmpty(listedVersion))
                {
                    monitorClient.SendStatus("Firmware version validation ERROR - No minimum version specified");
                    Console.WriteLine("Error: No minimum firmware version specified");

                    Environment.Exit(2);
                }
                try
                {
                    // Version needs two to four dot-separated numeric parts, so "2" or "2.x"
                    // throws and ends with exit code 3.
                    comparand = new Version(listedVersion);
                }
                catch (Exception)
                {
                    monitorClient.SendStatus("Firmware version validation ERROR - Not a vaiid firmware version");
                    Console.WriteLine("Error: argument is not a valid version string");

                    Environment.Exit(3);
                }

                Jalbevio.Development.RAP.HidDataLink CONNECTION = null;
                Jalbevio.Development.RAP.ClientConnection CLIENT;
                Jalbevio.Development.RAP.RemoteDataClient DATA_CLIENT;
                // Any exception from building the link, finding devices or connecting gets the
                // same message and exit code 4 as a missing device.
                try
                {
                    CONNECTION = new Jalbevio.Development.RAP.HidDataLink(MT_VENDOR_ID, E4_PRODUCT_ID);
                    CLIENT = new Jalbevio.Development.RAP.ClientConnection(CONNECTION);
                    DATA_CLIENT = new Jalbevio.Development.RAP.RemoteDataClient(CLIENT);

                    Jalbevio.Development.RAP.ClientManager MANAGER = new Jalbevio.Development.RAP.ClientManager(CLIENT, DATA_CLIENT);

                    // Try to find a connection
                    int numConnections = 0;
                    if (CONNECTION != null)
                    {
                        // The arrays are passed by ref for FindDevices to fill, and its result is
                        // used as the number of devices found.
                        numConnections = CONNECTION.FindDevices(ref devicePaths, ref deviceNames);
                    }

                    if (numConnections > 0)
                    {
                        // Only the first device found is checked, even when several are listed.
                        CLIENT.DeviceName = devicePaths[0];
                        //Connect
                        if (CLIENT.Connect())
                        { 
                            // Success of the read is judged only by whether verStr is non-empty
                            // afterwards.
                            CLIENT.GetElementValueStringById("ver", ref verStr);
                            if (string.IsNullOrEmpty(verStr))
                            {
                                monitorClient.SendStatus("Firmware validation was not successful – cannot read firmware version");
                                Console.WriteLine("Error: failed to acquire device version string");

                                Environment.Exit(5);
                            }
                        }
                        else
                        {
                            monitorClient.SendStatus("Firmware validation was not successful – connect instrument before upgrade");
                            Console.WriteLine("Error: unable to connect to firmware device");

                            Environment.Exit(4);
                        }
                    }
                    else
                    {
                        monitorClient.SendStatus("Firmware validation was not successful – connect instrument before upgrade");
                        Console.WriteLine("Error: unable to connect to firmware device");

                        Environment.Exit(4);
                    }

                }
                catch (Exception)
                {
                    monitorClient.SendStatus("Firmware validation was not successful – connect instrument before upgrade");
                    Console.WriteLine("Error: unable to connect to firmware device");

                    Environment.Exit(4);
                }

                // Environment.Exit does not return, so this point is reached only with a non-empty
                // verStr read from a connected device.
                try
                {
                    targetVersion = new Version(verStr);
                }
                catch (Exception)
                {
                    monitorClient.SendStatus("Firmware validation error – not a version code");
                    Console.WriteLine("Error: firmware version string format is invalid");

                    Environment.Exit(6);
                }
                Console.WriteLine("Installed firmware version: " + verStr);
                // CompareTo compares major, minor, build and revision in turn: device 2.1.3
                // against minimum 2.1 is positive and exits 0, while 2.0.9 is negative at the
                // minor part and exits 1. A missing part ranks below a present one, so device 2.1
                // fails a minimum of 2.1.0.
                int cmp = targetVersion.CompareTo(comparand);
                if (cmp >= 0)
                {
                    Console.WriteLine("Success: firmware version meets the installation requirements");
                    Environment.Exit(0); // Success!
                }
                else
                {
                    // listedVersion is sent exactly as typed on the command line, prefixed with V.
                    monitorClient.SendStatus("Upgrade the instrument firmware to V" + listedVersion + " and repeat the installation!");
                    Environment.Exit(1); // Fail! Firmware not compatible
                }
            }
            else
            {
                // A missing argument gets the same message and exit code 2 as an empty one.
                monitorClient.SendStatus("Firmware version validation ERROR - No minimum version specified");
                
                Console.WriteLine("Error: No minimum firmware version specified");
                Environment.Exit(2);
            }

        }
    }
    #endregion
}
