using System;
using System.IO;
using System.Collections;
using System.Threading;
using System.Windows.Forms;
using System.Runtime.InteropServices;

using Jalbevio.Development.dfuLib;

using Jalbevio.Development.RAP;

using FWVerTest;

namespace Jalbevio.Development.E4UpgradeTool
{
    /// <summary>
    /// Main window: lists the connected E4 pipettes and upgrades the selected one with the
    /// firmware image E4UPGRADE.dfu from the program's folder, or reloads an archived image.
    /// With noInteract the first pipette is upgraded without asking and the window closes;
    /// the exit code is then 0 on success and 1 on failure.
    /// </summary>
    public partial class Form1 : Form
    {
        private const UInt32 VENDOR_ID = 0xEB8;
        private const UInt32 PRODUCT_ID = 0x3202;
        private const int MAX_DEVICES = 20;
        private const string UPGRADE_IMAGE = "E4UPGRADE.dfu";
        private const string ARCHIVE_PREFIX = "E4UPGRADE_";
        private const string PIPE_NAME = "JalbevioUpgradeReports";
        private const int MONITOR_TIMEOUT_MS = 1000;
        private const int DFU_WAIT_MS = 30000;
        private const string HEADING = "E4 pipette firmware upgrade";

        private bool m_NoInteract;
        private SortedList m_Devices = new SortedList();
        private RemoteModeQuery m_Query;
        private HidDataLink m_HidLink = new HidDataLink(VENDOR_ID, PRODUCT_ID);
        private dfuWrapper m_Dfu = new dfuWrapper();
        private MonitorClient m_Monitor = new MonitorClient(PIPE_NAME, MONITOR_TIMEOUT_MS);
        private Thread m_Worker;
        private volatile bool m_Cancel;

        public Form1(bool noInteract)
        {
            InitializeComponent();
            m_NoInteract = noInteract;
            m_Query = RemoteModeQuery.GetInstance(ref m_Devices);

            imageListTree.Images.Add(global::dfuLibTest.Properties.Resources.folder);
            imageListTree.Images.Add(global::dfuLibTest.Properties.Resources.E4);

            m_Dfu.OnDfuStatusChange = OnDfuStatus;
            m_Dfu.OnStatusTextChange = OnDfuText;
        }

        /// <summary>
        /// The new firmware image: E4UPGRADE.dfu, installed beside the program.
        /// </summary>
        public static string UpgradeImagePath
        {
            get { return Path.Combine(Application.StartupPath, UPGRADE_IMAGE); }
        }

        private bool Busy
        {
            get { return m_Worker != null && m_Worker.IsAlive; }
        }

        private void OnFormShown(object sender, EventArgs e)
        {
            RefreshDevices();
            if (m_NoInteract)
            {
                if (m_Devices.Count == 0)
                {
                    m_Monitor.SendDoneFailed("No instrument connected");
                    Environment.ExitCode = 1;
                    Close();
                    return;
                }
                UpgradeToNewImage((E4Device)m_Devices.GetByIndex(0));
            }
        }

        private void OnFormClosing(object sender, FormClosingEventArgs e)
        {
            // The worker reports back to this window, so it must end first (Cancel stops it).
            e.Cancel = Busy;
        }

        /// <summary>
        /// Lists the pipettes found on USB, each with the firmware version it reports.
        /// </summary>
        private void RefreshDevices()
        {
            string[] devicePaths = new string[MAX_DEVICES];
            string[] deviceNames = new string[MAX_DEVICES];
            int count = 0;

            Cursor = Cursors.WaitCursor;
            m_Devices.Clear();
            labelStatus.Text = "";
            try
            {
                count = m_HidLink.FindDevices(ref devicePaths, ref deviceNames);
                if (count == 0)
                {
                    labelStatus.Text = "No instrument connected";
                }
            }
            catch (Exception ex)
            {
                labelStatus.Text = "Cannot search for instruments: " + ex.Message;
            }
            for (int i = 0; i < count; i++)
            {
                E4Device dev = new E4Device(devicePaths[i]);
                m_Query.RefreshInfo(dev);
                m_Devices[devicePaths[i]] = dev;
            }

            treeViewDevices.BeginUpdate();
            treeViewDevices.SelectedNode = null;
            treeViewDevices.Nodes.Clear();
            TreeNode root = new TreeNode("USB", 0, 0);
            foreach (E4Device dev in m_Devices.Values)
            {
                TreeNode node = new TreeNode("E4 " + dev.ExistingFirmwareVersion, 1, 1);
                node.Tag = dev;
                root.Nodes.Add(node);
            }
            treeViewDevices.Nodes.Add(root);
            root.Expand();
            treeViewDevices.EndUpdate();
            if (root.Nodes.Count > 0)
            {
                treeViewDevices.SelectedNode = root.Nodes[0];
            }
            Cursor = Cursors.Default;
            UpdateButtons();
        }

        private E4Device SelectedDevice
        {
            get
            {
                TreeNode node = treeViewDevices.SelectedNode;
                return node == null ? null : node.Tag as E4Device;
            }
        }

        private void UpdateButtons()
        {
            bool idle = !Busy;
            buttonUpgrade.Enabled = idle && SelectedDevice != null;
            buttonArchive.Enabled = idle && SelectedDevice != null;
            buttonRefresh.Enabled = idle;
            buttonCancel.Enabled = !idle;
        }

        private void treeViewDevices_AfterSelect(object sender, TreeViewEventArgs e)
        {
            UpdateButtons();
        }

        private void buttonUpgrade_Click(object sender, EventArgs e)
        {
            UpgradeToNewImage(SelectedDevice);
        }

        private void UpgradeToNewImage(E4Device dev)
        {
            dev.DfuOperation = DFUOPS.UPDATE;
            dev.DoNotSaveFW = false;
            dev.FirmwareImagePathname = UpgradeImagePath;
            StartUpgrade(dev);
        }

        private void buttonArchive_Click(object sender, EventArgs e)
        {
            Form2FirmwareSelect select = new Form2FirmwareSelect();
            select.SelectedDevice = SelectedDevice;
            select.ShowDialog(this);
            if (select.ReturnStatus == FormStatus.PROGRAM)
            {
                StartUpgrade(select.SelectedDevice);
            }
        }

        private void buttonRefresh_Click(object sender, EventArgs e)
        {
            RefreshDevices();
        }

        private void buttonCancel_Click(object sender, EventArgs e)
        {
            m_Cancel = true;
            m_Dfu.BgThreadAbort();
        }

        private void StartUpgrade(E4Device dev)
        {
            m_Cancel = false;
            progressBar.Value = 0;
            m_Worker = new Thread(delegate () { RunUpgrade(dev); });
            m_Worker.IsBackground = true;
            m_Worker.Start();
            UpdateButtons();
        }

        /// <summary>
        /// Worker thread: bootloader, DFU device, archive of the current firmware (unless
        /// DoNotSaveFW), then upgrade, verify and restart. Every step goes to the monitor.
        /// </summary>
        private void RunUpgrade(E4Device dev)
        {
            bool ok = false;
            string result;
            string image = dev.FirmwareImagePathname;

            m_Monitor.SendHeading(HEADING);
            try
            {
                dev.ErrorStatus = ErrorStatus.NO_ERROR;
                Report("Firmware image " + image);
                ushort version = m_Dfu.GetImageVersion(image);
                if (dev.DfuOperation != DFUOPS.PROGRAM_CORE)
                {
                    dev.UpgradeFirmwareVersion = version.ToString("X4");
                }

                Report("Switching the pipette to its bootloader");
                if (m_Query.DisconnectRemoteMode(dev) != 0)
                {
                    throw new ApplicationException("The pipette did not switch to its bootloader");
                }
                dev.Status = DeviceStatus.DFU_TRANSIT;
                dev.TimeStamp = DateTime.Now;

                Report("Waiting for the pipette in DFU mode");
                dev.DfuUsbPath = WaitForDfuDevice();
                dev.dfuInfo = new DfuInfo(dev.DfuUsbPath);
                m_Dfu.PrepareDevice(dev.DfuUsbPath, ref dev.dfuInfo);

                if (!dev.DoNotSaveFW && m_Dfu.CanUpload)
                {
                    ArchiveFirmware(dev);
                }
                CheckCancel();

                Report("Programming firmware " + dev.UpgradeFirmwareVersion);
                m_Dfu.Upgrade(dev, image);
                if (dev.ErrorStatus != ErrorStatus.NO_ERROR)
                {
                    throw new ApplicationException(dev.ErrorMsg);
                }
                CheckCancel();

                Report("Verifying firmware");
                if (!m_Dfu.Verify(dev.DfuUsbPath, image))
                {
                    throw new ApplicationException("The programmed firmware does not match the image");
                }
                m_Dfu.ExitDFUMode(dev.DfuUsbPath);

                dev.Status = DeviceStatus.DFU_UPGRADED;
                ok = true;
                result = "Firmware upgraded to " + dev.UpgradeFirmwareVersion;
                m_Monitor.SendDoneOK(result);
            }
            catch (Exception ex)
            {
                dev.Status = DeviceStatus.DFU_ERROR;
                dev.exception = ex;
                result = m_Cancel ? "Cancelled by the user" : ex.Message;
                m_Monitor.SendDoneFailed(result);
            }
            dev.TimeStamp = DateTime.Now;
            BeginInvoke(new MethodInvoker(delegate () { UpgradeDone(ok, result); }));
        }

        /// <summary>
        /// Saves the pipette's current firmware as E4UPGRADE_&lt;version&gt;.dfu with its .xml.
        /// </summary>
        private void ArchiveFirmware(E4Device dev)
        {
            string version = dev.ExistingFirmwareVersion.Length > 0 ? dev.ExistingFirmwareVersion : "unknown";
            string name = ARCHIVE_PREFIX + version;

            Report("Saving the current firmware " + version);
            m_Dfu.Upload(dev.DfuUsbPath, Common.ArchivePath + "\\" + name + ".dfu");

            E4UpgradeConfig config = new E4UpgradeConfig();
            config.ShortCode = version;
            config.CreationDate = DateTime.Now;
            config.FWImage = name + ".dfu";
            config.WriteXML(Common.ArchivePath + "\\" + name + ".xml");
        }

        /// <summary>
        /// Waits for a device on the DFU interface and returns its path.
        /// </summary>
        private string WaitForDfuDevice()
        {
            DateTime end = DateTime.Now.AddMilliseconds(DFU_WAIT_MS);
            while (true)
            {
                CheckCancel();
                string path = FindDfuDevice();
                if (path != null)
                {
                    return path;
                }
                if (DateTime.Now > end)
                {
                    throw new ApplicationException("No pipette in DFU mode found");
                }
                Thread.Sleep(500);
            }
        }

        /// <summary>
        /// The first present device on the DFU interface GUID, or null.
        /// </summary>
        private static string FindDfuDevice()
        {
            Guid guid = dfuWrapper.GUID_DFU_JALBEVIO;
            string path = null;
            IntPtr handle = WinSetupApi.NativeMethods.SetupDiGetClassDevs(ref guid, IntPtr.Zero, IntPtr.Zero, Convert.ToInt32(WinSetupApi.DiGetClassFlags.DIGCF_PRESENT | WinSetupApi.DiGetClassFlags.DIGCF_DEVICEINTERFACE));
            try
            {
                if (handle != WinSetupApi.INVALID_HANDLE_VALUE)
                {
                    WinSetupApi.SP_DEVICE_INTERFACE_DATA interfaceData = new WinSetupApi.SP_DEVICE_INTERFACE_DATA();
                    interfaceData.cbSize = (uint)Marshal.SizeOf(interfaceData);
                    if (WinSetupApi.NativeMethods.SetupDiEnumDeviceInterfaces(handle, IntPtr.Zero, ref guid, 0, ref interfaceData))
                    {
                        uint len;
                        WinSetupApi.SP_DEVINFO_DATA devData = new WinSetupApi.SP_DEVINFO_DATA();
                        devData.cbSize = (uint)Marshal.SizeOf(devData);
                        WinSetupApi.SP_DEVICE_INTERFACE_DETAIL_DATA detailData = new WinSetupApi.SP_DEVICE_INTERFACE_DETAIL_DATA();
                        detailData.cbSize = IntPtr.Size == 8 ? 8 : 4 + (uint)Marshal.SystemDefaultCharSize;
                        if (WinSetupApi.NativeMethods.SetupDiGetDeviceInterfaceDetail(handle, ref interfaceData, ref detailData, 256, out len, ref devData))
                        {
                            path = detailData.DevicePath.ToLower();
                        }
                    }
                }
            }
            finally
            {
                WinSetupApi.NativeMethods.SetupDiDestroyDeviceInfoList(handle);
            }
            return path;
        }

        private void CheckCancel()
        {
            if (m_Cancel)
            {
                throw new OperationCanceledException();
            }
        }

        /// <summary>
        /// A step of the operation: shown in the window and sent to the monitor.
        /// </summary>
        private void Report(string text)
        {
            m_Monitor.SendStatus(text);
            BeginInvoke(new MethodInvoker(delegate () { labelStatus.Text = text; }));
        }

        private void OnDfuText(object sender, string text)
        {
            if (text.Length > 0)
            {
                Report(text);
            }
        }

        private void OnDfuStatus(object sender, DfuInfoEventArgs args)
        {
            int percent = Math.Max(0, Math.Min(100, args.percent));
            BeginInvoke(new MethodInvoker(delegate () { progressBar.Value = percent; }));
        }

        private void UpgradeDone(bool ok, string result)
        {
            m_Worker.Join();
            labelStatus.Text = result;
            UpdateButtons();
            if (m_NoInteract)
            {
                Environment.ExitCode = ok ? 0 : 1;
                Close();
                return;
            }
            MessageBox.Show(this, result, Text, MessageBoxButtons.OK,
                ok ? MessageBoxIcon.Information : MessageBoxIcon.Error);
            RefreshDevices();
            labelStatus.Text = result;
        }
    }
}
