/*
 * Handles pipettes connected over USB HID in remote mode, and holds the application's entry point.
 * RemoteModeQuery is a single shared instance that owns one HidDataLink, pointed at each device's
 * USB path before use. DisconnectRemoteMode tells a device to execute its bootloader and clears
 * the connection cached on that device. RefreshInfo opens its own short-lived connection, reads
 * the "ver" element and stores the short version on the device. Program installs exception
 * handlers that show a message and append to a log file, then runs Form1.
 */
using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Runtime.InteropServices;

using Jalbevio.Development.dfuLib;

using Jalbevio.Development.RAP;

using Jalbevio.Development.E4Remote;
using Jalbevio.Development.Utils;

namespace Jalbevio.Development.E4UpgradeTool
{
    class RemoteModeQuery
    {
        /// <summary>
        /// These IDs go to the HidDataLink built in the constructor; each method sets PortName to
        /// the device's path before calling Open.
        /// </summary>
        private const UInt32 VENDOR_ID = 0xEB8;
        private const UInt32 PRODUCT_ID = 0x3202;
        private const string NODE_NAME = "JalbevioE4";
        private const int MAX_DEVICES = 20;

        private ClientConnection clientConnection;
        private HidDataLink hidDataLink;
        private RemoteDataClient remoteDataClient;
        private TreeNode rootNode;
        private ServiceMethods serviceMethods;

        private Hubs m_Hubs = Hubs.GetInstance();

        private static RemoteModeQuery Instance;

        /// <summary>
        /// Windows hid.dll export that fills the given Guid with the HID device interface class
        /// GUID.
        /// </summary>
        [DllImport("hid.dll", EntryPoint = "HidD_GetHidGuid", SetLastError = true)]
        internal static extern void HidD_GetHidGuid(ref Guid HidGuid);

        public Guid HID_Guid = Guid.Empty;
        private SortedList DeviceList;

        /// <summary>
        /// Private so that instances come only from GetInstance; it keeps the list it was given.
        /// </summary>
        private RemoteModeQuery(ref SortedList devList)
        {
            DeviceList = devList;

            this.hidDataLink = new HidDataLink(VENDOR_ID, PRODUCT_ID);
        }

        public static RemoteModeQuery GetInstance(ref SortedList devList)
        {
            // The lock makes the null check and the creation one step across threads. Only the
            // first call builds the instance, so devList passed on later calls is ignored.
            lock (typeof(RemoteModeQuery))
            {
                if (Instance == null)
                {
                    Instance = new RemoteModeQuery(ref devList);
                }
            }
            return Instance;
        }

        /// <summary>
        ///     Disconnect from a bootloader, set it to run the application
        /// </summary>
        /// <param name="device"></param>
        /// <returns></returns>
        public int DisconnectRemoteMode(E4Device device)
        {
            ClientConnection disconnectClientConnection;
            ServiceMethods disconnectServiceMethods;

            int rv = 0;

            this.hidDataLink.PortName = device.RemoteUsbPath;
            this.hidDataLink.Open();
            // With no cached connection, a new one is opened and switched into remote mode;
            // otherwise the device's own connection and service methods are reused.
            if (device.clientConnection == null)
            {
                disconnectClientConnection = new ClientConnection(this.hidDataLink);
                bool connectSuccess = disconnectClientConnection.Connect();
                disconnectClientConnection.RemoteModeDevice();
                disconnectServiceMethods = new ServiceMethods(disconnectClientConnection);
            }
            else
            {
                disconnectServiceMethods = device.serviceMethods;
                disconnectClientConnection = device.clientConnection;
            }

            try
            {
                disconnectServiceMethods.SE_ExecBootloader();
            }
            catch (Exception e)
            {
                // An exception whose message contains "Cmd status: 100" still counts as success,
                // so rv stays 0; any other exception makes the method return 1.
                if (e.Message.IndexOf("Cmd status: 100") == -1)
                {
                    rv = 1;
                }
            }

            // Clearing both fields after Shutdown means the next call for this device builds a
            // fresh connection.
            disconnectClientConnection.Shutdown();
            device.serviceMethods = null;
            device.clientConnection = null;

            return rv;
        }

        public void RefreshInfo(E4Device device)
        {
            ClientConnection clientConnection = null;
            try
            {
                this.hidDataLink.PortName = device.RemoteUsbPath;
                this.hidDataLink.Open();
                clientConnection = new ClientConnection(this.hidDataLink);
                bool connectSuccess = clientConnection.Connect();
                clientConnection.RemoteModeDevice();


                ServiceMethods serviceMethods = new ServiceMethods(clientConnection);

                string textFWver = "";
                uint error = clientConnection.GetElementValueStringById("ver", ref textFWver);
                if (error == 0)
                {
                    VersionCode code = new VersionCode(textFWver);
                    device.ExistingFirmwareVersion = code.ShortCode;
                }
                else
                {
                    device.UpgradeFirmwareVersion = "Unknown";
                }
            }
            catch (System.Exception)
            {
                // Any failure while connecting or reading is swallowed, so a device that cannot be
                // queried keeps its earlier version fields.
                ;       //ignore error
            }
            finally
            {
                // Runs whenever a connection object was created, even if Connect or the read
                // threw.
                if (clientConnection != null)
                {
                    clientConnection.Disconnect();
                }
            }
        }
    }



    /// <summary>
    /// The main program class
    /// </summary>
    static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>

        [STAThread]
        static void Main(string[] args)
        {
            // Only an exact, case-sensitive "NO_INTERACT" as the first argument sets nogui, which
            // is passed to Form1.
            bool nogui = false;
            if (args.Length > 0)
            {
                nogui = args[0].Equals("NO_INTERACT");
            }

            // Define routine to graciocusly handle exceptions
            AppDomain currentDomain = AppDomain.CurrentDomain;
            // Both handlers are registered before Application.Run. UnhandledException covers other
            // threads, and ThreadException covers exceptions raised on the UI thread.
            currentDomain.UnhandledException += new UnhandledExceptionEventHandler(OtherThreadExceptionHandler);
            Application.ThreadException += new System.Threading.ThreadExceptionEventHandler(
                new Program.FormsThreadExceptionHandler().ApplicationThreadException);
           
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);

            Application.Run(new Form1(nogui));
        }

        // Here is the exception event handler for other threads
        private static void OtherThreadExceptionHandler(object sender, UnhandledExceptionEventArgs args)
        {
            Exception ex = (Exception)args.ExceptionObject;
            ExceptionMessage(ex);
        }

        // Handle forms thread exceptions
        public class FormsThreadExceptionHandler
        {
            public void ApplicationThreadException(object sender, System.Threading.ThreadExceptionEventArgs e)
            {
                ExceptionMessage(e.Exception);
                // After reporting a UI-thread exception, the application exits.
                Application.Exit();
            }
        }

        /// <summary>
        /// Shows the message box first, then appends to the log file: the DTVInfo header, the
        /// exception's type, message, method and stack trace, and a separator line.
        /// </summary>
        private static void ExceptionMessage(Exception ex)
        {
            MessageBox.Show(ex.Message, "A fatal error occured:", MessageBoxButtons.OK, MessageBoxIcon.Error);
            string LogFile = Common.Logfile;
            StreamWriter erlog = new StreamWriter(LogFile, true);
            erlog.WriteLine(Common.DTVInfo);
            erlog.WriteLine("Type   : " + ex.GetType());
            erlog.WriteLine("Message: " + ex.Message);
            erlog.WriteLine("Method : " + ex.TargetSite);
            erlog.WriteLine("Stack Trace:");
            erlog.WriteLine(ex.StackTrace);
            erlog.WriteLine("-------------------------------------------------------------------------------\r\n");
            erlog.Close();
        }
    }
}
