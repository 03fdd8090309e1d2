using System;
using System.Windows.Forms;
using System.IO;

using Jalbevio.Development.dfuLib;

namespace Jalbevio.Development.E4UpgradeTool
{
    public partial class Form2FirmwareSelect : Form
    {
        private char[] delim = { '.' };

        private const string ARCHIVE_FW_FOLDER = "FWArchive";
        private const string INSTRUCTION = "Please select one of the archived firmware versions from the list " +
            "on the left and press the \"Program\" button to load this firmware or press \"Cancel\" to return without " +
            "programing the pipette.";
            
        private FormStatus m_status = FormStatus.CANCEL;

        private E4Device m_SelectedDevice;
        public E4Device SelectedDevice
        {
            get { return m_SelectedDevice; }
            set { m_SelectedDevice = value; }
        }

        public FormStatus ReturnStatus { get { return m_status; } }

        E4UpgradeConfig m_e4;


        /// <summary>
        /// Form to select an existing firmware image to load (or reload)
        /// </summary>
        public Form2FirmwareSelect()
        {
            InitializeComponent();
            buttonProgram.Enabled = false;
            textBoxInstruction.Text = INSTRUCTION;

            // Open configuation file list, fo each, add an e4 object whioch includes the path to the 
            //  source folder and the respective firmware image
            DirectoryInfo archiveDir = new DirectoryInfo(Common.ArchivePath);
            // Only files matching E4UPGRADE_*.dfu are listed; each must have a companion .xml of
            // the same base name in the archive folder, or the read below fails.
            FileInfo[] xmlFiles = archiveDir.GetFiles("E4UPGRADE_*.dfu");

            foreach (FileInfo xmlFile in xmlFiles)
            {
                // replace '.dfu' with '.xml'
                string  FWname = xmlFile.Name;
                // The result of this Replace is discarded because strings are immutable, so FWname
                // still ends in ".dfu" here.
                FWname.Replace(".dfu", "");
                // Swaps the extension for the config file name, e.g. E4UPGRADE_x.dfu becomes
                // E4UPGRADE_x.xml.
                string XMLname = FWname.Replace(".dfu", ".xml");

                // A failed read reports the error and marks the form ABORT, but the loop keeps
                // going, so later files can still be listed.
                try
                {
                    // read XML file
                    E4UpgradeConfig e4 = E4UpgradeConfig.ReadXML(Common.ArchivePath + "\\" + XMLname);
                    
                    // if valid read, insert in listbox
                    if (e4 != null)
                    {
                        this.listBoxExistingFwImages.Items.Add(e4);
                    }
                }
                catch (Exception ex)
                {
                    BringToFront();
                    MessageBox.Show("Cannot read all configuration files. Please check you installation!\r\n" + ex.Message, "Configuration Error");
                    // The form is not open yet during construction, so ABORT is acted on in the
                    // Load handler, which closes the form.
                    m_status = FormStatus.ABORT;
                }
            }
            // The list shows each config's ShortCode rather than the result of ToString.
            this.listBoxExistingFwImages.DisplayMember = "ShortCode";
        }

        /// <summary>
        /// When an item is selected from the list, this event is fired and the selected
        /// version is indicated in the Selected Version text box
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void listBoxExistingFwImages_SelectedIndexChanged(
            object sender, EventArgs e)
        {
            if (listBoxExistingFwImages.SelectedItem != null)
            {
                // The selection is cached so the Program click can use it after the list changes;
                // Program stays disabled until the first non-null selection.
                m_e4 = (E4UpgradeConfig)listBoxExistingFwImages.SelectedItem;
                this.textBoxSelectedVersion.Text = m_e4.ShortCode;
                this.textBoxDateCreated.Text = m_e4.CreationDate.ToString("MM/dd/yyyy HH:mm");
                this.buttonProgram.Enabled = true;
            }

        }

        private void buttonProgram_Click(object sender, EventArgs e)
        {
            // The caller must set SelectedDevice before the form is shown; otherwise clicking
            // Program throws instead of closing.
            if (m_e4 != null && m_SelectedDevice != null)
            {
                m_SelectedDevice.DfuOperation = DFUOPS.PROGRAM_CORE;
                m_SelectedDevice.UpgradeFirmwareVersion = m_e4.ShortCode;
                // Archived images are only reloaded, so the device is told not to save this
                // firmware again.
                m_SelectedDevice.DoNotSaveFW = true;
                // FWImage is a file name taken from the XML config, joined to the archive folder.
                m_SelectedDevice.FirmwareImagePathname = Common.ArchivePath + "\\" + m_e4.FWImage;
            }
            else
            {
                throw new ApplicationException("SelectedDevice not set in FirmwareSelect form");
            }
            // PROGRAM is set only on this path; Cancel leaves the initial CANCEL value.
            m_status = FormStatus.PROGRAM;
            Close();
        }

        private void buttonCancel_Click(object sender, EventArgs e)
        {
            Close();
        }

        private void OnFormLoadEvent(object sender, EventArgs e)
        {
            // Closing from Load ends the dialog before it is drawn, and ReturnStatus still reports
            // ABORT.
            if (m_status == FormStatus.ABORT)
            {
                Close();
            }
        }
    }

    // Form return status
    public enum FormStatus
    {
        ABORT = 0,
        CANCEL = 1,
        PROGRAM=2
    }
}
