/*
 * Drives firmware operations on a USB device in DFU mode through three native libraries: dfuFiles
 * for images and DFU files, dfuPrt for device mappings and background operations, and dfu for
 * descriptors. Each operation follows the same path: build a memory mapping from the device
 * address, create or load an image, filter it for the operation, fill a DFUThreadContext, launch
 * the native operation, poll it in MonitorBgThread until it reaches 100 percent, then stop it and
 * release native handles in finally blocks. Native results are compared against 0x12340000 as the
 * success code, and any other value becomes an ApplicationException naming the calling method.
 * Progress and short phase messages go to subscribers through the two delegate fields.
 * PrepareDevice fills the capability flags that the properties expose, and m_OpCode holds the
 * running operation so BgThreadAbort can stop it.
 */
using System;
using System.Diagnostics;
using System.Collections;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Reflection;

namespace Jalbevio.Development.dfuLib
{
    /// <summary>
    /// Purpose: To handle DFU operations on USB devices.
    /// 
    /// On error, a System.ApplicationException is thrown with a message explaining the error.
    /// </summary>
    public class dfuWrapper
    {
        /// <summary>
        /// Signature for OnDfuStatusChange; ReportStatus raises it with the formatted status line
        /// and the current thread context.
        /// </summary>
        public delegate void StatusUpdateHandler(object dfuWrapper, DfuInfoEventArgs statusInformation);
        /// <summary>
        /// Signature for OnStatusTextChange; operations send a short phase message when they start
        /// and an empty string in their finally blocks to clear it.
        /// </summary>
        public delegate void StatusTextboxUpdateHandler(object dfuWrapper, string statusText);

        public StatusUpdateHandler OnDfuStatusChange;
        public StatusTextboxUpdateHandler OnStatusTextChange;

        //Type and class declarations
        private const string JALBEVIO = "Jalbevio Instrument";//The device we are looking for! use the description!

        /// <summary>
        /// Passed as DfuGUID in every DFUThreadContext built here, and compared in PrepareDevice,
        /// in braced text form, against the last 38 characters of the device path.
        /// </summary>
        public static Guid GUID_DFU_JALBEVIO = new Guid(0xBB35127A, 0x9075, 0x42BC, 0x81,0x9D, 0x54, 0x02, 0xD8, 0x79, 0xF6, 0x78);
        public static Guid GUID_DFU = new Guid(0x3FE809AB, 0xFB91, 0x4CB5, 0xA6, 0x43, 0x69, 0x67, 0x0D, 0x52, 0x36, 0x6E);

        /// <summary>
        /// Win32 hid.dll export that writes the HID device interface class GUID into its argument.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("hid.dll", SetLastError = true)]
        extern static void HidD_GetHidGuid(ref System.Guid HidGuid);

        /// <summary>
        /// Calls HidD_GetHidGuid on every read rather than caching the value; every
        /// DFUThreadContext built here takes it as AppGUID.
        /// </summary>
        public static Guid GUID_APP
        {
            get
            {
                Guid appGuid = new Guid();
                HidD_GetHidGuid(ref appGuid);
                return appGuid;
            }
        }

        /// <summary>
        /// Returns the same value as GUID_APP.
        /// </summary>
        public static Guid GUID_APP_HID
        {
            get
            {
                return GUID_APP;
            }
        }
        /// <summary>
        /// Holds the latest native result in ReadImage and Upgrade before it is passed to a
        /// CheckError helper.
        /// </summary>
        private uint res;

        //Background Thread Declarations

        private bool m_MonitorBgStayInLoop=true;
        
        // Characteristics of the device
        private bool m_OptCanDnload=false;
        /// <summary>
        /// This and the neighbouring m_Opt flags are set from DFU functional descriptor bits in
        /// PrepareDevice and exposed through the Can* properties; PrepareDevice only ever writes
        /// true to them, so a flag stays true for later devices handled by the same instance.
        /// </summary>
        private bool m_OptCanUpload=false;
        private bool m_OptCanManifestTolerant=false;
        private bool m_OptCanDetach=false;
        private bool m_OptCanAccel=false;


        //Internal DFU ArrayLists
        private ArrayList m_DfuDeviceList = new ArrayList();
        /// <summary>
        /// Handle of the native operation started by STDFUPRT_LaunchOperation; MonitorBgThread sets
        /// it back to 0 when it finishes, and BgThreadAbort checks it before stopping anything.
        /// </summary>
        private uint m_OpCode;

        public dfuWrapper()
        {
            // Replaces the list from the field initializer with one of initial capacity 5; it
            // still grows as devices are added.
            m_DfuDeviceList = new ArrayList(5);

        }
        public void HandleTxtError(string error)
        {


        }
        /// <summary>
        /// Opens the DFU file, accepts only a file with exactly one target, reads image 0 and
        /// returns its size, name and handle plus the file's bcd version. Returns false with all
        /// outputs at their defaults when the target count isn't 1; a failed native call throws
        /// instead. The file is closed on exit, but the returned image handle stays open and the
        /// caller must release it with STDFUFILES_DestroyImage.
        /// </summary>
        public bool ReadImage(string pathToDfuFile,out uint ImageSize, out string ImageName, out IntPtr hDfuImage, out ushort bcdFwVersion)
        {
            IntPtr hDfuFile = IntPtr.Zero;
            ushort usVendorId = 0, usProductId = 0;
            UInt16 tmpVersion = 0;
            byte bTargets = 0;
            
            bcdFwVersion = 0;
            ImageSize = 0;
            ImageName = "";
            hDfuImage = IntPtr.Zero;


            this.UpdateStatusText("Read firmware from file...");

            try
            {
                res = dfuFiles.NativeMethods.
                            STDFUFILES_OpenExistingDFUFile(pathToDfuFile, ref hDfuFile, ref usProductId, ref usVendorId, ref tmpVersion, ref bTargets);
                this.CheckErrorFiles(res, "Error opening DFU file: " + pathToDfuFile);


                // Multi-target files are rejected here; the finally block still closes the file
                // and clears the status text.
                if (bTargets != 1)
                    return false;

                // Get target name or alternate
                bcdFwVersion = tmpVersion;
                byte Alternate = 0;
                res = dfuFiles.NativeMethods.
                                STDFUFILES_ReadImageFromDFUFile(hDfuFile, 0, ref hDfuImage);

                this.CheckErrorFiles(res, "Unable to get data from image...");

                // The alternate setting is read so a malformed image fails here with "Bad file
                // format"; the value is not used afterwards.
                res = dfuFiles.NativeMethods.STDFUFILES_GetImageAlternate(hDfuImage, ref Alternate);
                this.CheckErrorFiles(res, "Bad file format...");

                ImageName = "";

                ImageSize = dfuFiles.NativeMethods.STDFUFILES_GetImageSize(hDfuImage);
                // Buffer of 255 characters for the name the native call writes into.
                StringBuilder ppImageName = new StringBuilder(255);
                dfuFiles.NativeMethods.STDFUFILES_GetImageName(hDfuImage, ppImageName);
                ImageName = ppImageName.ToString();
            }
            finally
            {
                // Closes the file handle when PtrUtils.HandleValid accepts it; the image handle is
                // left open for the caller.
                if (PtrUtils.HandleValid(hDfuFile))
                {

                    dfuFiles.NativeMethods.STDFUFILES_CloseDFUFile(hDfuFile);
                }
                this.UpdateStatusText("");
            }

            return true;
        }

        /// <summary>
        /// Returns the bcd firmware version from the DFU file. When ReadImage rejects the file,
        /// hImage is still zero and CheckErrorFiles(0, ...) throws, because 0 never equals the
        /// 0x12340000 success code. The image ReadImage opened is destroyed before returning.
        /// </summary>
        public ushort GetImageVersion(string imageFilename)
        {
            IntPtr hImage=IntPtr.Zero;
            String szImageName = "";
            uint imageSize;
            ushort cbdFwVersion;

            try
            {
                ReadImage(imageFilename, out imageSize, out szImageName, out hImage, out cbdFwVersion);

                if (hImage == IntPtr.Zero)
                    CheckErrorFiles(0, "CheckImageVersion: Could not load dfu Image");
            }
            finally
            {
                if (PtrUtils.HandleValid(hImage))
                    dfuFiles.NativeMethods.STDFUFILES_DestroyImage(ref hImage);

            }
            return cbdFwVersion;
        }
        /// <summary>
        /// The last 38 characters of the path must be a braced GUID equal to GUID_DFU_JALBEVIO,
        /// e.g. "{bb35127a-9075-42bc-819d-5402d879f678}"; a shorter address throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        public bool PrepareDevice(string dfuUsbAddress, ref DfuInfo dfuInfo)
        {
            // Opens the device, reads its device and DFU functional descriptors and checks the
            // path suffix, then copies the capability flags, vendor ID and bcdDevice into dfuInfo
            // and marks it Initialized. If the device descriptor read fails, nothing throws:
            // dfuInfo still gets the current flag values, VendorId 0 and Initialized true.
            IntPtr hDevNContext = IntPtr.Zero;
            USB_DEVICE_DESCRIPTOR DeviceDescriptor = new USB_DEVICE_DESCRIPTOR();
            DFU_FUNCTIONAL_DESCRIPTOR DFUDescriptor = new DFU_FUNCTIONAL_DESCRIPTOR();
            UInt32 interfaceNumber = 0;
            UInt32 settingNumber = 0;

            UInt16 fwVersion = 0;
            string foundGuidStr;
            UInt16 vendorID = 0;
            String guidStr = dfuUsbAddress.Substring(dfuUsbAddress.Length-38,38);

            dfuInfo.UsbPath = dfuUsbAddress;
            StringBuilder usbAddress= new StringBuilder(dfuUsbAddress);

            try
            {

                // Read the deviceDescriptor
                dfu.NativeMethods.STDFU_Open(dfuUsbAddress, ref hDevNContext);
                // The path GUID is checked only after the device descriptor reads successfully; a
                // mismatch throws through HandleError, and the finally block still closes the
                // device.
                if (dfu.NativeMethods.STDFU_GetDeviceDescriptor(ref hDevNContext, ref DeviceDescriptor) == 0x12340000)
                {
                    // Guid.ToString() gives the hyphenated form without braces, so braces are
                    // added to match the 38-character suffix taken from the path.
                    foundGuidStr = "{" + GUID_DFU_JALBEVIO.ToString() + "}";
                    if (guidStr.CompareTo(foundGuidStr) != 0)
                    {
                        this.HandleError("Not in DFU Mode");
                    }
                    else if (dfu.NativeMethods.STDFU_GetDFUDescriptor(ref hDevNContext, ref interfaceNumber, ref settingNumber, ref DFUDescriptor) == 0x12340000)
                    {

                        // Bits tested below: 0x01 download, 0x02 upload, 0x04 manifestation
                        // tolerant, 0x08 detach, 0x80 accelerated. Example: bmAttributes 0x0B sets
                        // download, upload and detach and leaves manifest and accel as they were.
                        if ((DFUDescriptor.bmAttributes & 0x01) > 0)
                            m_OptCanDnload = true;

                        if ((DFUDescriptor.bmAttributes & 0x02) > 0)
                            m_OptCanUpload = true;

                        if ((DFUDescriptor.bmAttributes & 0x08) > 0)
                        {
                            m_OptCanDetach = true;
                        }

                        if ((DFUDescriptor.bmAttributes & 0x04) > 0)
                            m_OptCanManifestTolerant = true;

                        if ((DFUDescriptor.bmAttributes & 0x80) > 0)
                            m_OptCanAccel = true;

                        // Accepts bcdDFUVersion from 0x011A up to but not including 0x0120: 0x011A
                        // passes, 0x0110 and 0x0120 throw. Vendor ID and firmware version are
                        // taken only when this check passes.
                        if ((DFUDescriptor.bcdDFUVersion < 0x011A) || (DFUDescriptor.bcdDFUVersion >= 0x0120))
                        {
                            this.HandleError("Bad DFU protocol version. Should be 1.1A");
                        }
                        else
                        {
                            vendorID = DeviceDescriptor.idVendor;
                            fwVersion = DeviceDescriptor.bcdDevice;
                        }
                    }
                }
                // Copied on every path that reaches here, including a failed descriptor read, so
                // Initialized becomes true then as well.
                dfuInfo.CanAccel = m_OptCanAccel;
                dfuInfo.CanDetach = m_OptCanDetach;
                dfuInfo.CanDowload = m_OptCanDnload;
                dfuInfo.CanManifest = m_OptCanManifestTolerant;
                dfuInfo.CanUpload = m_OptCanUpload;            
                dfuInfo.VendorId = vendorID;
                dfuInfo.Initialized=true;
                dfuInfo.bcdFwVersion = fwVersion;

            }
            finally
            {
                // Closes the device on every path, including after HandleError throws.
                dfu.NativeMethods.STDFU_Close(ref hDevNContext);
            }

            return true;

        }
        /// <summary>
        /// Loads the image from the file, checks that it fits in device flash, erases, then writes
        /// it with an UPGRADE operation and waits for it to finish. A device that is too small is
        /// reported through deviceInfo's ErrorMsg, DfuOperation and ErrorStatus and returns false
        /// without erasing; native failures throw ApplicationException. The image and mapping are
        /// destroyed in the outer finally on every path after the mapping is requested.
        /// </summary>
        public bool Upgrade(E4Device deviceInfo, string imageFilename)
        {
            bool foundDevice = false;
            uint devAlternate;
            uint imageSize;
            string ImageName = "";
            UInt16 bcdFwVersion;

            MAPPING devMapping = new MAPPING();

            IntPtr hDfuImage = IntPtr.Zero;
            ReadImage(imageFilename, out imageSize, out ImageName, out hDfuImage, out bcdFwVersion);

            if (hDfuImage == IntPtr.Zero)
                CheckErrorFiles(0, "Upgrade: Could not load dfu Image");

            IntPtr hMapping=IntPtr.Zero;
            try
            {
                hMapping = GetMappingForDevice(deviceInfo.DfuUsbPath, out devAlternate);
                devMapping = (MAPPING)Marshal.PtrToStructure(hMapping, typeof(MAPPING));
                MAPPINGSECTOR Sector = (MAPPINGSECTOR)Marshal.PtrToStructure(devMapping.pSectors, typeof(MAPPINGSECTOR));

                // Flash size is the sector count times the first sector's size, so every sector is
                // taken to match the first. Example: 64 sectors of 2048 bytes give 131072 bytes.
                UInt32 deviceMemorySize = devMapping.NbSectors * Sector.dwSectorSize;
                deviceInfo.FirmwareMemorySize = imageSize;
                deviceInfo.DeviceMemorySize = deviceMemorySize;
                // The image needs 14336 bytes beyond its own size. Example: with 131072 bytes of
                // flash, a 120000-byte image needs 134336 and is rejected, reported as 128K
                // against 131K by integer division.
                if ((imageSize + 14336) > deviceMemorySize)
                {
                    string dmsg = string.Format("Target flash memory ({0}K) is too small for this upgrade file ({1}K)!",
                        deviceMemorySize / 1024, (imageSize + 14336) / 1024);
                    deviceInfo.ErrorMsg = dmsg;
                    deviceInfo.DfuOperation = DFUOPS.RETURN;
                    deviceInfo.ErrorStatus = ErrorStatus.FLASH_SIZE_MISMATCH;
                    return false;
                }
                
                // Erase works on a duplicate of hDfuImage, so this image is still unfiltered for
                // the UPGRADE filter below.
                this.Erase(deviceInfo.DfuUsbPath, hDfuImage);
                        
                // Update the device
                bool bSelectVendorOnly = true;
                res = dfuFiles.NativeMethods.STDFUFILES_FilterImageForOperation(hDfuImage,
                                                    hMapping, (UInt32)DFUOPS.UPGRADE, bSelectVendorOnly);
                this.CheckErrorFiles(res, "Cannot filter Imagefile");
                this.UpdateStatusText("Write firmware to pipette...");

                DFUThreadContext tc2 = new DFUThreadContext();

                tc2.szDevLink = deviceInfo.DfuUsbPath;
                tc2.DfuGUID=GUID_DFU_JALBEVIO; 
                tc2.AppGUID = GUID_APP;
                tc2.Operation = (UInt32)DFUOPS.UPGRADE;
                //This must be set for a firmware upgrade
                tc2.bDontSendFFTransfersForUpgrade = true;
                tc2.hImage=hDfuImage;
                
                // A failure while launching or monitoring is rethrown by HandleError as an
                // ApplicationException prefixed "Exception in Update loop"; the operation is still
                // stopped in the finally.
                try
                {
                    res = dfuPrt.NativeMethods.STDFUPRT_LaunchOperation(ref tc2, ref m_OpCode);
                    CheckErrorPrt(res, "Update: Cannot start Update thread"); 
                    MonitorBgThread(ref m_OpCode);
                }
                catch(Exception ex)
                {
                    HandleError("Exception in Update loop: " + ex.Message);
                }
                finally
                {
                    // When monitoring ran to its end, MonitorBgThread has already stopped the
                    // operation and set m_OpCode to 0, so this call receives 0.
                    dfuPrt.NativeMethods.STDFUPRT_StopOperation(m_OpCode, ref tc2);
                }
            }
            finally
            {
                dfuFiles.NativeMethods.STDFUFILES_DestroyImage(ref hDfuImage);
                dfuPrt.NativeMethods.STDFUPRT_DestroyMapping(ref hMapping);
            }
            return foundDevice;
            
        }
        /// <summary>
        /// Erases the flash regions selected by the ERASE filter and waits for the operation to
        /// finish. With hImage zero the image is built from the device mapping; otherwise a
        /// duplicate of hImage is used, so the caller's handle stays unfiltered and owned by the
        /// caller. Failures throw; a completed erase returns true.
        /// </summary>
        public bool Erase(string dfuUsbAddress, IntPtr hImage)
        {

            IntPtr pMapping = IntPtr.Zero;
            IntPtr hDfuImage = IntPtr.Zero;
            IntPtr pMapp = IntPtr.Zero;
            MAPPING devMapping;

            uint devAlternate;
            
            try
            {
                this.UpdateStatusText("Erase memory...");

                pMapping = GetMappingForDevice(dfuUsbAddress, out devAlternate);

                devMapping = (MAPPING)Marshal.PtrToStructure(pMapping, typeof(MAPPING));
                MAPPINGSECTOR Sector = (MAPPINGSECTOR)Marshal.PtrToStructure(devMapping.pSectors, typeof(MAPPINGSECTOR));

                // Create image from mapping
                // flashit can pass a handle to preview firmware
                UInt32 dfuRes;
                if (hImage == IntPtr.Zero)
                {
                    dfuRes = dfuFiles.NativeMethods.STDFUFILES_CreateImageFromMapping(ref hDfuImage, pMapping);
                    CheckErrorFiles(dfuRes, "Cannot create image from mapping");
                }
                else
                {
                    dfuRes = dfuFiles.NativeMethods.STDFUFILES_DuplicateImage(hImage, ref hDfuImage);
                    CheckErrorFiles(dfuRes, "Cannot create duplicate image for erase");

                }
                dfuRes = dfuFiles.NativeMethods.STDFUFILES_FilterImageForOperation(hDfuImage, pMapping, (UInt32)DFUOPS.ERASE, true);
                CheckErrorFiles(dfuRes, "Update: Cannot filter for erase");

                // Launch dfu operation in a thread
                DFUThreadContext tc = new DFUThreadContext();
                tc.szDevLink=dfuUsbAddress;
                tc.DfuGUID = GUID_DFU_JALBEVIO;
                tc.AppGUID = GUID_APP;
                tc.Operation = (UInt32)DFUOPS.ERASE;
                tc.hImage = hDfuImage;
                try
                {
                    dfuRes = dfuPrt.NativeMethods.STDFUPRT_LaunchOperation(ref tc, ref m_OpCode);
                    CheckErrorPrt(dfuRes, "Cannot start Erase thread");
                    MonitorBgThread(ref m_OpCode);
                }
                finally
                {
                    dfuRes = dfuPrt.NativeMethods.STDFUPRT_StopOperation(m_OpCode, ref tc);
                }
            }

            finally
            {
                // Releases only this method's duplicate and mapping; the caller's hImage is
                // untouched.
                dfuFiles.NativeMethods.STDFUFILES_DestroyImage(ref hDfuImage);
                dfuPrt.NativeMethods.STDFUPRT_DestroyMapping(ref pMapping);
                this.UpdateStatusText("");
            }

            return true;


        }
        /// <summary>
        /// Reads the device memory described by its mapping into a new image named ImageFileName
        /// and writes that image to a new DFU file at the same path. The file header uses the fixed
        /// vendor, product and version values below, not values read from the device. Native
        /// failures throw.
        /// </summary>
        public bool Upload(string dfuUsbAddress, string ImageFileName)
        {
            bool bReturn = false;
            uint dfuRes;

            IntPtr hFile = IntPtr.Zero;
            IntPtr hDfuImage = IntPtr.Zero;            
            IntPtr pMapping = IntPtr.Zero;
            try
            {
                this.UpdateStatusText("Read firmware from pipette...");
                uint devAlternate;
                pMapping = GetMappingForDevice(dfuUsbAddress, out devAlternate);

                dfuRes = dfuFiles.NativeMethods.STDFUFILES_CreateImageFromMapping(ref hDfuImage, pMapping);
                CheckErrorFiles(dfuRes, "Cannot create image from mapping");

                dfuRes = dfuFiles.NativeMethods.STDFUFILES_SetImageName(hDfuImage, ImageFileName);
                CheckErrorFiles(dfuRes, "Cannot set image name");

                dfuRes = dfuFiles.NativeMethods.STDFUFILES_FilterImageForOperation(hDfuImage, pMapping, (UInt32)DFUOPS.UPLOAD, false);
                CheckErrorFiles(dfuRes, "Filter image for OPERATION_UPLOAD");

                DFUThreadContext tc=new DFUThreadContext();

                tc.szDevLink = dfuUsbAddress;
                tc.DfuGUID = GUID_DFU_JALBEVIO;
                tc.AppGUID = GUID_APP;
                tc.Operation = (UInt32)DFUOPS.UPLOAD;
                tc.hImage = hDfuImage;
                dfuRes = dfuPrt.NativeMethods.STDFUPRT_LaunchOperation(ref tc, ref m_OpCode);
                CheckErrorPrt(dfuRes, "Cannot start UPLOAD operation");
                // The image appended below is read from tc.hImage once the operation has finished.
                MonitorBgThread(ref m_OpCode);
                dfuRes = dfuPrt.NativeMethods.STDFUPRT_StopOperation(m_OpCode, ref tc);

                // Fixed header values for the new DFU file.
                UInt16 idVendor=1155;
                UInt16 idProduct=57105;
                UInt16 bcdVersion=282;

                dfuRes = dfuFiles.NativeMethods.
                                STDFUFILES_CreateNewDFUFile(ImageFileName, ref hFile, idVendor, idProduct, bcdVersion);
                CheckErrorFiles(dfuRes, "Cannot create new DFU file");
                
            


                dfuRes = dfuFiles.NativeMethods.
                                            STDFUFILES_AppendImageToDFUFile(hFile, tc.hImage);
                CheckErrorFiles(dfuRes, "Cannot write DFU image");
            }
            finally
            {
                // Cleanup runs on every path; CloseDFUFile is reached even when the file was never
                // created and hFile is still zero.
                dfuPrt.NativeMethods.STDFUPRT_DestroyMapping(ref pMapping);
                dfuFiles.NativeMethods.STDFUFILES_DestroyImage(ref hDfuImage);
                dfuFiles.NativeMethods.STDFUFILES_CloseDFUFile(hFile);
                this.UpdateStatusText("");
            }
            return bReturn;
        }
        /// <summary>
        /// Computes flash size as sector count times the first sector's size, the same formula
        /// Upgrade uses. hDfuImage is never assigned here, so its cleanup branch is skipped.
        /// </summary>
        public bool GetDeviceMemorySize(string dfuUsbAddress, out uint memorySize)
        {
            uint alt;
            IntPtr hDfuImage = IntPtr.Zero;
            IntPtr hMapping=IntPtr.Zero;

            memorySize = 0;

            try
            {
                hMapping = GetMappingForDevice(dfuUsbAddress, out alt);

                MAPPING mapping = (MAPPING)Marshal.PtrToStructure(hMapping, typeof(MAPPING));
                MAPPINGSECTOR sector = (MAPPINGSECTOR)Marshal.PtrToStructure(mapping.pSectors, typeof(MAPPINGSECTOR));

                memorySize = mapping.NbSectors * sector.dwSectorSize;
            }
            finally
            {
                if (PtrUtils.BufferValid(hMapping))
                    dfuPrt.NativeMethods.STDFUPRT_DestroyMapping(ref hMapping);
                if (PtrUtils.HandleValid(hDfuImage))
                    dfuFiles.NativeMethods.STDFUFILES_DestroyImage(ref hDfuImage);
            }
            return true;
        }
        /// <summary>
        /// Reads the device memory back over the regions of the file's image and compares it byte
        /// by byte with the file data. The loaded image is filtered for UPLOAD and duplicated into
        /// hVerifyImage before the upload runs with hHostFirmware as its image; the comparison then
        /// treats hHostFirmware as device data and hVerifyImage as file data. Returns false if any
        /// byte differs in any element; native failures throw.
        /// </summary>
        public bool Verify(string dfuUsbAddress, string ImageFileName)
        {
            bool verified = true;
            IntPtr hHostFirmware=IntPtr.Zero;
            uint dfuRes;
            
            IntPtr hImageFile = IntPtr.Zero;
            IntPtr hDfuImage = IntPtr.Zero;
            IntPtr pMapping = IntPtr.Zero;
            IntPtr hVerifyImage = IntPtr.Zero;
            UInt16 cbdFirmware=0;

            try
            {
                uint alt;
                pMapping = GetMappingForDevice(dfuUsbAddress, out alt);

                uint cbImageSize ;
                String szImageName;

                ReadImage(ImageFileName, out cbImageSize, out szImageName, out hHostFirmware, out cbdFirmware);

                dfuRes = dfuFiles.NativeMethods.STDFUFILES_FilterImageForOperation(hHostFirmware, pMapping, (UInt32)DFUOPS.UPLOAD, false);
                CheckErrorFiles(dfuRes, "Filter image for OPERATION_UPLOAD");

                dfuRes = dfuFiles.NativeMethods.STDFUFILES_DuplicateImage(hHostFirmware, ref hVerifyImage);
                CheckErrorFiles(dfuRes, "Duplicate Image");
                
                // Launch dfu operation in a thread
                DFUThreadContext tc=new DFUThreadContext();
                this.UpdateStatusText("Verify new firmware...");

                tc.szDevLink = dfuUsbAddress;
                tc.DfuGUID = GUID_DFU_JALBEVIO;
                tc.AppGUID = GUID_APP;
                tc.Operation = (UInt32)DFUOPS.UPLOAD;
                tc.hImage = hHostFirmware;

                dfuRes = dfuPrt.NativeMethods.STDFUPRT_LaunchOperation(ref tc, ref m_OpCode);
                CheckErrorPrt(dfuRes, "Cannot launch UPLOAD operation");
                // Polls every 100 ms instead of the default 10; the stall limit becomes 7000/100 =
                // 70 polls, still about 7 seconds.
                MonitorBgThread(ref m_OpCode, 100);


                hImageFile = hHostFirmware;

                //**Check the elements
                uint   nbElements=0;
                IntPtr pDeviceBuffer=IntPtr.Zero;
                IntPtr pFileBuffer=IntPtr.Zero;
                this.UpdateStatusText("Check firmware for errors...");
                dfuRes = dfuFiles.NativeMethods.STDFUFILES_GetImageNbElement(hImageFile, ref nbElements);
                CheckErrorFiles(dfuRes, "GetImageNbElement");
                for (uint i = 0; i < nbElements; i++)
                {
                    try
                    {
                        DFUIMAGEELEMENT devElement = new DFUIMAGEELEMENT();
                        DFUIMAGEELEMENT fileElement = new DFUIMAGEELEMENT();

                        devElement.Data = IntPtr.Zero;
                        fileElement.Data = IntPtr.Zero;

                        // This first fetch, with Data zero, is used only for dwDataLength, so
                        // buffers of the right size exist before the second fetch copies the data.
                        dfuRes = dfuFiles.NativeMethods.STDFUFILES_GetImageElement(hImageFile, i, ref devElement);
                        CheckErrorFiles(dfuRes, "Get Image Element Size");
                        uint elementDataLenth = devElement.dwDataLength;
                        pDeviceBuffer = Marshal.AllocHGlobal((int)elementDataLenth);
                        // Both buffers use the device element's length; both images come from the
                        // same filtered image, so element counts and lengths are expected to
                        // match.
                        pFileBuffer = Marshal.AllocHGlobal((int)elementDataLenth);

                        /*Give to blank dfu element the required memory*/
                        devElement.Data = pDeviceBuffer;
                        fileElement.Data = pFileBuffer;

                        dfuRes = dfuFiles.NativeMethods.STDFUFILES_GetImageElement(hImageFile, i, ref devElement);
                        CheckErrorFiles(dfuRes, "Get Elements (Device)");
                        dfuRes = dfuFiles.NativeMethods.STDFUFILES_GetImageElement(hVerifyImage, i, ref fileElement);
                        CheckErrorFiles(dfuRes, "Get Elements (File)");

                        int nbErr = 0;
                        // Example: elements 01 02 03 04 and 01 02 FF 04 differ at index 2, so
                        // verified becomes false; comparison continues through every element.
                        for (uint j = 0; j < elementDataLenth; j++)
                        {

                            Byte byteVal1 = Marshal.ReadByte(pDeviceBuffer, (int)j);
                            Byte byteVal2 = Marshal.ReadByte(pFileBuffer, (int)j);
                            if (byteVal1 != byteVal2)
                            {
                                nbErr++;
                                verified = false;
                            }
                        }
                    }
                    finally
                    {
                        // FreeHGlobal ignores IntPtr.Zero, and resetting both pointers stops a
                        // later iteration that fails before allocating from freeing the same block
                        // twice.
                        Marshal.FreeHGlobal(pDeviceBuffer);
                        Marshal.FreeHGlobal(pFileBuffer);
                        pDeviceBuffer = IntPtr.Zero;
                        pFileBuffer = IntPtr.Zero;
                    }
                }
            }
            finally
            {
                if (PtrUtils.BufferValid(pMapping))
                    dfuPrt.NativeMethods.STDFUPRT_DestroyMapping(ref pMapping);
                if (PtrUtils.HandleValid(hHostFirmware))
                    dfuFiles.NativeMethods.STDFUFILES_DestroyImage(ref hHostFirmware);
                if (PtrUtils.HandleValid(hVerifyImage))
                    dfuFiles.NativeMethods.STDFUFILES_DestroyImage(ref hVerifyImage);
                this.UpdateStatusText("");
            }
            return verified;  
        }
        /// <summary>
        /// Sends a RETURN operation so the device leaves DFU mode and restarts. The operation isn't
        /// monitored: it is launched, given 50 ms, then stopped. Its handle lives in the local
        /// opCode rather than m_OpCode, so BgThreadAbort cannot reach it.
        /// </summary>
        public bool ExitDFUMode(string dfuUsbAddress)
        {
            IntPtr hMapping = IntPtr.Zero;
            IntPtr hDfuImage = IntPtr.Zero;
            
            uint alt;
            uint dfuRes;
            uint opCode = 0;
            hDfuImage = IntPtr.Zero;

            try
            {

                this.UpdateStatusText("Restart pipette...");

                hMapping = GetMappingForDevice(dfuUsbAddress, out alt);

                MAPPING mapping = (MAPPING)Marshal.PtrToStructure(hMapping, typeof(MAPPING));
                // The mapping's name becomes the image name.
                string mName = mapping.name;

                dfuRes = dfuFiles.NativeMethods.STDFUFILES_CreateImageFromMapping(ref hDfuImage, hMapping);
                CheckErrorFiles(dfuRes, "Create image from mapping");

                dfuRes = dfuFiles.NativeMethods.STDFUFILES_SetImageName(hDfuImage, mName);
                CheckErrorFiles(dfuRes, "Set image name");

                dfuRes = dfuFiles.NativeMethods.STDFUFILES_FilterImageForOperation(hDfuImage, hMapping, (UInt32)DFUOPS.RETURN, false);
                //setup dfu thread context
                DFUThreadContext tc = new DFUThreadContext();
                tc.hImage = hDfuImage;
                tc.szDevLink = dfuUsbAddress;
                tc.DfuGUID = GUID_DFU_JALBEVIO;
                tc.AppGUID = GUID_APP;
                tc.Operation = (UInt32)DFUOPS.RETURN; //OPERATION_RETURN;

                dfuRes = dfuPrt.NativeMethods.STDFUPRT_LaunchOperation(ref tc, ref opCode);
               
                CheckErrorFiles(dfuRes, "Cannot launch RETURN Operation");
                //wait to give device time to restart, device
                Thread.Sleep(50);

                dfuRes = dfuPrt.NativeMethods.STDFUPRT_StopOperation(opCode, ref tc);
            }
            finally
            {
                if (PtrUtils.BufferValid(hMapping))
                    dfuPrt.NativeMethods.STDFUPRT_DestroyMapping(ref hMapping);
                if (PtrUtils.HandleValid(hDfuImage))
                    dfuFiles.NativeMethods.STDFUFILES_DestroyImage(ref hDfuImage);
                this.UpdateStatusText("");
            }
            return true;
        }



        /// <summary>
        /// Asks dfuPrt for the device's memory mapping and alternate setting. Returns IntPtr.Zero
        /// on any result other than 0x12340000 instead of throwing; on success the caller owns the
        /// mapping and releases it with STDFUPRT_DestroyMapping.
        /// </summary>
        private IntPtr GetMappingForDevice(string dfuUsbAddress, out uint alt)
        {
            IntPtr hMapping = IntPtr.Zero;
            alt = 0;
            StringBuilder usbAddress = new StringBuilder(dfuUsbAddress);
            if (dfuPrt.NativeMethods.STDFUPRT_CreateMappingFromDevice(dfuUsbAddress, ref hMapping, ref alt) != 0x12340000)
            {
                return IntPtr.Zero;
            }
            return hMapping;
        }
        /// <summary>
        /// Releases a mapping that PtrUtils.BufferValid accepts; the pointer is passed by value, so
        /// the caller's variable still holds the old address afterwards.
        /// </summary>
        private void DestroyMapping(IntPtr pMapp)
        {
            if (PtrUtils.BufferValid(pMapp))
            {
                dfuPrt.NativeMethods.STDFUPRT_DestroyMapping(ref pMapp);
            }
        }

        /// <summary>
        /// Polls the native operation every sleepVal milliseconds and reports progress until
        /// Percent reaches 100. If Percent fails to rise for more than 7000/sleepVal polls in a
        /// row, about 7 seconds, it throws "USB Cable unplugged unexpectedly!". On every exit it
        /// reports a final 100 percent with Operation 1000, stops the operation and sets the
        /// caller's OpCode to 0.
        /// </summary>
        private bool MonitorBgThread(ref uint OpCode, int sleepVal)
        {
            // Negative intervals become positive and 0 becomes 1, so the division below cannot
            // divide by zero. Example: -20 becomes 20, allowing 7000/20 = 350 stalled polls;
            // intervals above 7000 give 0, so a single stalled poll ends the loop.
            sleepVal = Math.Abs(sleepVal);
            if (sleepVal == 0)
                sleepVal = 1;

            int sleepValMillisecs = 7000 / sleepVal;
            DFUThreadContext tc = new DFUThreadContext();
            // Reset so an earlier BgThreadAbort does not end this loop at once.
            this.m_MonitorBgStayInLoop = true;

            uint res;
            int nbSamePercent = 0;
            int oldPercent = 0;

            try
            {
                while (this.m_MonitorBgStayInLoop)
                {
                    res = dfuPrt.NativeMethods.STDFUPRT_GetOperationStatus(OpCode, ref tc);
                    CheckErrorPrt(res, "Cannot get thread status");

                    // Reaching 100 ends the loop after this pass; that final state is reported by
                    // the finally block, not here.
                    if (tc.Percent >= 100)
                    {
                        this.m_MonitorBgStayInLoop = false;
                    }
                    else
                    {
                        this.ReportStatus(ref tc);
                    }
                    Thread.Sleep(sleepVal);

                    if (tc.Percent > oldPercent)
                    {
                        oldPercent = tc.Percent;
                        nbSamePercent = 0;
                    }
                    else
                    {
                        // With sleepVal 10 the limit is 700, so the 701st consecutive poll without
                        // progress ends the loop, and HandleError throws through the finally
                        // block.
                        nbSamePercent++;
                        if (nbSamePercent > sleepValMillisecs)
                        {
                            //if unplugged, endless loop - so break out of here with timeout..
                            this.m_MonitorBgStayInLoop = false;
                            this.HandleError("USB Cable unplugged unexpectedly!");
                        }
                    }
                }

            }
            finally
            {
                // Operation 1000 marks the thread as terminated, and subscribers get 100 percent
                // even after a timeout or exception.
                tc.Percent = 100;
                tc.Operation = 1000;    //thread terminated - no operation
                ReportStatus(ref tc);
                res = dfuPrt.NativeMethods.STDFUPRT_StopOperation(OpCode, ref tc);
                // A failed stop throws from here, replacing any exception already leaving the
                // loop.
                CheckErrorPrt(res, "Error Stopping Operation Thread");
                // Through ref this clears m_OpCode when callers pass it, so BgThreadAbort does
                // nothing for a finished operation.
                OpCode = 0;
            }
            return true;
        }
        /// <summary>
        /// Default poll interval of 10 ms.
        /// </summary>
        private bool MonitorBgThread(ref uint OpCode)
        {
            bool retVal = this.MonitorBgThread(ref OpCode, 10);
            return retVal;
        }

        /// <summary>
        /// Stops the current operation and ends MonitorBgThread's loop at its next check; does
        /// nothing once m_OpCode is 0.
        /// </summary>
        public void BgThreadAbort()
        {
            DFUThreadContext tc = new DFUThreadContext();
            if (this.m_OpCode != 0)
            {
                dfuPrt.NativeMethods.STDFUPRT_StopOperation(this.m_OpCode, ref tc);
                this.m_MonitorBgStayInLoop = false;
            }

        }
        /// <summary>
        /// Builds one line from the operation name and the context's status fields and passes it,
        /// with the context, to OnDfuStatusChange. Status and state print as two hex digits and the
        /// address as hex without prefix; for example bStatus 0 and bState 5 print as "Status: 00
        /// State: 05". If the code has no DFUPrtOper name, Enum.GetName returns null and the line
        /// starts with just the separator.
        /// </summary>
        private void ReportStatus(ref DFUThreadContext ctx)
        {

            DFUPrtOper opCode = (DFUPrtOper)ctx.Operation;
            string operation = Enum.GetName(typeof(DFUPrtOper), opCode);
            const string separator = " ";
            string dfuState = "Status: {0} State: {1} Block: {2} Length: {3} Add: {4:X} - Percent done: {5}  ";
            string statusRep;
            string formattedString;
            DfuInfoEventArgs udiArgs;
            object [] args ={
                                ctx.LastDFUStatus.bStatus.ToString("X2"), ctx.LastDFUStatus.bState.ToString("X2"), 
								ctx.CurrentNBlock, ctx.CurrentLength,  ctx.CurrentAddress,
								ctx.Percent
							};

            statusRep = operation + separator + string.Format(dfuState, args);

            // Skipped when nobody has subscribed, so no event args are built.
            if (OnDfuStatusChange != null)
            {
                udiArgs = new DfuInfoEventArgs(statusRep, ref ctx);
                OnDfuStatusChange(this, udiArgs);
            }
            return;

        }
        /// <summary>
        /// Forwards text to OnStatusTextChange when set; callers pass an empty string to clear the
        /// previous message.
        /// </summary>
        private void UpdateStatusText( string text)
        {
            if (OnStatusTextChange != null)
            {
                OnStatusTextChange(this, text);
            }
        }

        private string GetInterfaceStringDescriptor(IntPtr hDevice, UInt32 index)
        {

            uint cbReceived;
            StringBuilder wszSerialNumber = new StringBuilder(80);
            // Reads the string descriptor at index into an 80-character buffer; the returned value
            // is checked as a success code.
            cbReceived = dfu.NativeMethods.STDFU_GetStringDescriptor(ref hDevice, index, wszSerialNumber, 80 );
            CheckErrorDfu(cbReceived, "Cannot get USB serial number");
            return wszSerialNumber.ToString(0, wszSerialNumber.Length);
        }

        private void CheckError(UInt32 errCodeReceived, UInt32 errCodeNoError, string errMsg)
        {
            //**This function check for error and set internal data accordingly.
            string msg1;
            // Frame 0 is CheckError and frame 1 the CheckError* or HandleError wrapper, so frame 2
            // is the method that called the wrapper, and its name goes into the message together
            // with the received code as eight hex digits.
            StackFrame stackFrame = new StackFrame(2, true);
            MethodBase callingMethodName = stackFrame.GetMethod();
            string methodName = callingMethodName != null ? callingMethodName.Name : "";
            if (errCodeReceived != errCodeNoError)
            {
                msg1 = "dfuWrapper." + methodName + ": " + errCodeReceived.ToString("X8") + " " + errMsg;
                throw new System.ApplicationException(msg1);
            }
        }
        private void CheckErrorFiles(UInt32 errCode, string msg)
        {
            // The CheckError* wrappers differ only in name; all use 0x12340000 as the success
            // code.
            const uint ERROR_NONE = 0x12340000;

            CheckError(errCode, ERROR_NONE, msg);

        }
        private void CheckErrorPrt(UInt32 errCode, string msg)
        {
            const uint ERROR_NONE = 0x12340000;
            CheckError(errCode, ERROR_NONE, msg);
        }
        private void CheckErrorDfu(UInt32 errCode, string msg)
        {
            const uint ERROR_NONE = 0x12340000;
            CheckError(errCode, ERROR_NONE, msg);
        }
        private void HandleError(string msg)
        {
            // Always throws: 0 never equals 1, so the message carries code 00000000 and the name
            // of HandleError's caller.
            CheckError(0, 1, msg);
        }
        #region Properties and Misc

        /// <summary>
        /// Add a dfu device to the list. Connect should have been called before this
        /// functiion.
        /// </summary>
        /// <param name="di">Device information class</param>
        public void Add(DfuInfo di)
        {
            // Stores the object as given; adding the same object twice gives two entries.
            m_DfuDeviceList.Add(di);
        }
        public void Clear()
        {
            m_DfuDeviceList.Clear();
        }

        public int ConnectedDFUDevices
        {
            get
            {
                return m_DfuDeviceList.Count;
            }
        }
        public ArrayList GetDeviceList
        {
            get
            {
                // Returns the internal list itself, so changes made through it affect this
                // instance.
                return m_DfuDeviceList;
            }

        }
        public bool CanUpload
        {
            get
            {
                // These capability properties report the flags last written by PrepareDevice.
                return m_OptCanUpload;
            }
        }
        public bool CanUpgrade
        {
            get
            {
                // Upgrade capability is the DFU download bit.
                return m_OptCanDnload;
            }
        }
        public bool CanAccel
        {
            get
            {
                return m_OptCanAccel;
            }
        }

        public bool CanDetach
        {
            get
            {
                return m_OptCanDetach;
            }
        }
        public bool CanManifest
        {
            get
            {
                return m_OptCanManifestTolerant;
            }

        }
        #endregion

    }

}
