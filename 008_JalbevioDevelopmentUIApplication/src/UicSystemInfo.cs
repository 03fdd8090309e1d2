/*
 * Shows a read-only popup with the pipette's serial number and firmware version, the terminal
 * version, and the product versions of two executables in the application directory. Setup
 * rebuilds the text each time it runs, so returning to this screen reads the values again. Done or
 * the close button exits, and exiting leaves the popup window.
 */
using System;

using System.Diagnostics;
using System.IO;

using Jalbevio.Development.UIEngine;
using Jalbevio.Development.UIApplication.Properties;

namespace Jalbevio.Development.UIApplication
{
    class UicSystemInfo : UIComponent
    {
        public const string ModuleID = "SystemInfo";

        #region Private_Members
        private MainFrame           _mf;
        private MessageFrame        _msgf;
        /// <summary>
        /// Unlike the frames, the data proxy is fetched in the field initializer rather than in the
        /// constructor.
        /// </summary>
        private PipetteDataProxy    _pdp = PipetteDataProxy.Instance;
        #endregion Private_Members

        #region Constructors and Destructors
        public UicSystemInfo() : base(ModuleID)
        {
            this._mf = MainFrame.Instance;
            this._msgf = MessageFrame.Instance;
        }
        #endregion Constructors and Destructors

        #region EventHandler
        #region SoftKeyHandlers
        private void SKDone()
        {
            this._uie.Exit();
        }
        #endregion SoftKeyHandlers

        #region Setup methods
        protected override void Setup()
        {
            base.Setup();
            this._mf.SetPopupMode(PopupMode.INFO_OK);
            this._msgf.Reset();
            this._msgf.SetHead(Resources.PID_MT_SYSTEM_INFO);
            this._msgf.CloseOn = false;
            // Both executables are looked up next to the running application, not in the current
            // working directory.
            string currentPath = AppDomain.CurrentDomain.BaseDirectory;
            // Get Installer Version 
            string installVer = "Unknown";
            string ptManVer = "Unknown";
            // If the version cannot be read, for example because the file is absent, the exception
            // is ignored and the text stays "Unknown". The same applies to PTManager below.
            try
            {
                string PTInstaller = Path.Combine(currentPath, "PTInstaller.exe");
                FileVersionInfo installData = FileVersionInfo.GetVersionInfo(PTInstaller);
                installVer = installData.ProductVersion;
            }
            catch (Exception) { }

            // Get PTMan Version 
            
            try
            {
                string PTManager = Path.Combine(currentPath, "PTManager.exe");
                FileVersionInfo ptManData = FileVersionInfo.GetVersionInfo(PTManager);
                ptManVer = ptManData.ProductVersion;
            }
            catch (Exception) { }
            string serNumber = _pdp.GetSerialNumber();
            // When the serial number equals this all-zero string, the serial line is left out and
            // the body starts with the firmware version. Otherwise the serial number comes first.
            if(serNumber.Equals("000000000"))
            {
                _msgf.SetBody(
                    Resources.PID_LB_Firmware_Version + ": " + this._pdp.PipetteStatus.fwVerString + "\n" +
                    Resources.PID_LB_Terminal_Version + ": 1.0.4.1968" +
                    "\nPTManager: " + ptManVer + 
                    "\nPTInstaller: " + installVer
                    );
            }
            else
            {
                _msgf.SetBody(
                    Resources.PID_LB_Serial_Number + ": " + serNumber + "\n" +
                    Resources.PID_LB_Firmware_Version + ": " + this._pdp.PipetteStatus.fwVerString + "\n" +
                    Resources.PID_LB_Terminal_Version + ": 1.0.4.1968" +
                    "\nPTManager: " + ptManVer +
                    "\nPTInstaller: " + installVer
                    );
            }
            this._mf.SetSoftKey(SoftKey.LEFT, Resources.PID_SK_DONE, new SoftKeyHandler(this.SKDone), true);
            // Only Done is offered; the right softkey is cleared so no softkey from an earlier
            // screen remains.
            this._mf.ClearSoftKey(SoftKey.RIGHT);
        }


        private void Entry()
        {
            this._mf.EnterPopupWindow();
            this._msgf.ShowFrame();
            this.Setup();
        }

        private void Reentry()
        {
            this.Setup();
        }
        #endregion Setup methods
        public override bool EventHandler(UIEvent uiEvent)
        {
            bool ret = false;

            switch (uiEvent.EventCode)
            {
                case UIEventCode.COMP_ENTER:
                    this.Entry();
                    break;
                case UIEventCode.COMP_REENTER:
                    this.Reentry();
                    break;
                case UIEventCode.COMP_EXIT:
                    this._mf.ExitPopupWindow();
                    break;
                // The close button behaves the same as the Done softkey.
                case UIEventCode.BT_CLOSE:
                    this.SKDone();
                    break;
                default:
                    ret = this._mf.EventHandler(uiEvent);
                    break;
            }
            return ret;
        } 
        #endregion
    }
}
