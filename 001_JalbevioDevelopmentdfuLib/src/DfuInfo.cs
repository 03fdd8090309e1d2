using System;

namespace Jalbevio.Development.dfuLib
{
    /// <summary>
    /// Class for storing basic DFU information.
    /// Two properties are important: UsbPath and UsbLocationKey
    /// These are used while connecting!
    /// </summary>
    public class DfuInfo
    {
        //Optional fields
        public bool CanDowload;
        public bool CanUpload;
        public bool CanManifest;
        public bool CanDetach;
        public bool CanAccel;
        public bool Initialized;
        public UInt16 VendorId;
        public UInt16 ProductId;
        public UInt16 DeviceId;
        public UInt16 bcdFwVersion;
        /// <summary>
        /// Starts as an empty string, not null, so string operations on it are safe before a path
        /// is assigned.
        /// </summary>
        public string UsbPath = "";

        private string usbLocationKey;
        private string driverKeyName;
        private string dfuImageName;

        public DfuInfo()
        {
        }
        /// <summary>
        /// Sets only the path; capability flags and keys stay at their defaults.
        /// </summary>
        public DfuInfo(string path)
        {
           UsbPath = path;
        }
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="path">USB address of the device</param>
        /// <param name="drvrKey">Digits recieved after the hub name!</param>
        /// <param name="upload">True is device supports DFU_Upload</param>
        /// <param name="download">True is device supports DFU_Download</param>
        /// <param name="manifest">True is device supports DFU_Manifest</param>
        /// <param name="detach">True is device supports DFU_Detach</param>
        /// <param name="accel">True is device supports acceleration (only used for links)</param>
        public DfuInfo(string path, string drvrKey, bool upload, bool download, bool manifest, bool detach, bool accel)
        {
            this.UsbPath = path;
            this.CanDowload = download;
            this.CanUpload = upload;
            this.CanManifest = manifest;
            this.CanDetach = detach;
            this.CanAccel = accel;
            this.driverKeyName = drvrKey;
        }
        public string DriverKeyName
        {
            get
            {
                return this.driverKeyName;
            }
            set
            {
                this.driverKeyName = value;
            }
        }
        /// <summary>
        /// Plain storage with no validation; null is accepted.
        /// </summary>
        public string UsbLocationKey
        {
            set
            {
                this.usbLocationKey = value;
            }
            get
            {
                return this.usbLocationKey;
            }
        }

        public string DfuImageName
        {
            get
            {
                return this.dfuImageName;
            }
            set
            {
                this.dfuImageName = value;
            }
        }


    }
}
