using System;

namespace Jalbevio.Development.dfuLib
{
    /// <summary>
    /// Error codes returned by the native firmware-file routines; every value is an Int32 so it can
    /// be compared directly with native return values.
    /// </summary>
    public static class DFUFilesConstants
    {
        /// <summary>
        /// Base for the file error codes; each error is this base plus a small offset, e.g.
        /// BADSUFFIX is 0x12346000 + 2 = 0x12346002.
        /// </summary>
        public const Int32 STDFUFILES_ERROR_OFFSET = 0x12346000;

        /// <summary>
        /// Success is 0x12340000, not zero and not part of the offset range, so checks must compare
        /// against this constant rather than test for zero.
        /// </summary>
        public const Int32 STDFUFILES_NOERROR = 0x12340000;
        public const Int32 STDFUFILES_BADSUFFIX = (STDFUFILES_ERROR_OFFSET + 2);
        public const Int32 STDFUFILES_UNABLETOOPENFILE = (STDFUFILES_ERROR_OFFSET + 3);
        public const Int32 STDFUFILES_UNABLETOOPENTEMPFILE = (STDFUFILES_ERROR_OFFSET + 4);
        public const Int32 STDFUFILES_BADFORMAT = (STDFUFILES_ERROR_OFFSET + 5);
        public const Int32 STDFUFILES_BADADDRESSRANGE = (STDFUFILES_ERROR_OFFSET + 6);
        public const Int32 STDFUFILES_BADPARAMETER = (STDFUFILES_ERROR_OFFSET + 8);
        public const Int32 STDFUFILES_UNEXPECTEDERROR = (STDFUFILES_ERROR_OFFSET + 10);
        public const Int32 STDFUFILES_FILEGENERALERROR = (STDFUFILES_ERROR_OFFSET + 13);
    }

    /// <summary>
    /// Typed view of a subset of the file error codes; other values such as BADADDRESSRANGE still
    /// arrive as plain Int32 and cast to values with no named member.
    /// </summary>
    public enum dfuFilesErrors
    {
        STDFUFILES_NOERROR = DFUFilesConstants.STDFUFILES_NOERROR,
        STDFUFILES_BADSUFFIX = DFUFilesConstants.STDFUFILES_BADSUFFIX,
        STDFUFILES_UNABLETOOPENFILE = DFUFilesConstants.STDFUFILES_UNABLETOOPENFILE,
        STDFUFILES_UNABLETOOPENTEMPFILE = DFUFilesConstants.STDFUFILES_UNABLETOOPENTEMPFILE,
        STDFUFILES_BADFORMAT = DFUFilesConstants.STDFUFILES_BADFORMAT
    }

    public static class UsbConstants
    {
        /// <summary>
        /// The string descriptor length field is a single byte, so no string descriptor can exceed
        /// 255 bytes.
        /// </summary>
        public const Int32 MAXIMUM_USB_STRING_LENGTH = 255;
        //
        // GET_STATUS bit values
        //
        public const Int32 USB_GETSTATUS_SELF_POWERED = 0x01;
        public const Int32 USB_GETSTATUS_REMOTE_WAKEUP_ENABLED = 0x02;

        //
        // Descriptor types
        //
        public const Int32 USB_DEVICE_DESCRIPTOR_TYPE = 0x01;
        public const Int32 USB_CONFIGURATION_DESCRIPTOR_TYPE = 0x02;
        public const Int32 USB_STRING_DESCRIPTOR_TYPE = 0x03;
        public const Int32 USB_INTERFACE_DESCRIPTOR_TYPE = 0x04;
        public const Int32 USB_ENDPOINT_DESCRIPTOR_TYPE = 0x05;
        public const Int32 USB_POWER_DESCRIPTOR_TYPE = 0x06;

        /// <summary>
        /// This is C macro text kept as a string, not a usable expression; the device type goes in
        /// the high byte, e.g. type 0x03 and index 2 give 0x0302.
        /// </summary>
        public const String USB_DESCRIPTOR_MAKE_TYPE_AND_INDEX = "(d,i) ((USHORT)((USHORT)d<<8 | i))";

        //
        // Endpoint transfer types (USB_ENDPOINT_DESCRIPTOR.bmAttributes)
        //
        public const Int32 USB_ENDPOINT_TYPE_MASK = 0X03;
        public const Int32 USB_ENDPOINT_TYPE_CONTROL = 0X00;
        public const Int32 USB_ENDPOINT_TYPE_ISOCHRONOUS = 0X01;
        public const Int32 USB_ENDPOINT_TYPE_BULK = 0X02;
        public const Int32 USB_ENDPOINT_TYPE_INTERRUPT = 0X03;

        //
        // Configuration descriptor attributes
        //
        public const Int32 USB_CONFIG_POWERED_MASK = 0XC0;
        public const Int32 USB_CONFIG_BUS_POWERED = 0X80;
        public const Int32 USB_CONFIG_SELF_POWERED = 0X40;
        public const Int32 USB_CONFIG_REMOTE_WAKEUP = 0X20;

        //
        // Endpoint descriptor bEndpointAddress values
        //
        public const Int32 USB_ENDPOINT_DIRECTION_MASK = 0X80;
        public const String USB_ENDPOINT_DIRECTION_OUT = "(addr) (!((addr) & USB_ENDPOINT_DIRECTION_MASK))";
        public const String USB_ENDPOINT_DIRECTION_IN = "(addr) ((addr) & USB_ENDPOINT_DIRECTION_MASK)";

        //
        // Standard Request Codes
        //
        public const Int32 USB_REQUEST_GET_STATUS = 0;
        public const Int32 USB_REQUEST_CLEAR_FEATURE = 1;
        public const Int32 USB_REQUEST_SET_FEATURE = 3;
        public const Int32 USB_REQUEST_SET_ADDRESS = 5;
        public const Int32 USB_REQUEST_GET_DESCRIPTOR = 6;
        public const Int32 USB_REQUEST_SET_DESCRIPTOR = 7;
        public const Int32 USB_REQUEST_GET_CONFIGURATION = 8;
        public const Int32 USB_REQUEST_SET_CONFIGURATION = 9;
        public const Int32 USB_REQUEST_GET_INTERFACE = 10;
        public const Int32 USB_REQUEST_SET_INTERFACE = 11;
        public const Int32 USB_REQUEST_SYNC_FRAME = 12;

        //
        // Device Classes
        //
        //
        // refer to www.usb.org for a list of all the device class codes.
        //
        public const Int32 USB_DEVICE_CLASS_RESERVED = 0X00;
        public const Int32 USB_DEVICE_CLASS_AUDIO = 0X01;
        public const Int32 USB_DEVICE_CLASS_COMMUNICATIONS = 0X02;
        public const Int32 USB_DEVICE_CLASS_HUMAN_INTERFACE = 0X03;
        public const Int32 USB_DEVICE_CLASS_MONITOR = 0X04;
        public const Int32 USB_DEVICE_CLASS_PHYSICAL_INTERFACE = 0X05;
        public const Int32 USB_DEVICE_CLASS_POWER = 0X06;
        public const Int32 USB_DEVICE_CLASS_PRINTER = 0X07;
        public const Int32 USB_DEVICE_CLASS_STORAGE = 0X08;
        public const Int32 USB_DEVICE_CLASS_HUB = 0X09;
        public const Int32 USB_DEVICE_CLASS_VENDOR_SPECIFIC = 0XFF;

        //
        // Device feature selectors
        //
        public const Int32 USB_FEATURE_ENDPOINT_STALL = 0X00;
        public const Int32 USB_FEATURE_REMOTE_WAKEUP = 0X01;
        public const Int32 USB_FEATURE_POWER_D0 = 0X02;
        public const Int32 USB_FEATURE_POWER_D1 = 0X03;
        public const Int32 USB_FEATURE_POWER_D2 = 0X04;
        public const Int32 USB_FEATURE_POWER_D3 = 0X05;

        public const Int32 USB_SUPPORT_D0_COMMAND = 0X01;
        public const Int32 USB_SUPPORT_D1_COMMAND = 0X02;
        public const Int32 USB_SUPPORT_D2_COMMAND = 0X04;
        public const Int32 USB_SUPPORT_D3_COMMAND = 0X08;
        public const Int32 USB_SUPPORT_D1_WAKEUP = 0X10;
        public const Int32 USB_SUPPORT_D2_WAKEUP = 0X20;
    }

    /// <summary>
    /// Status codes from the native DFU driver; success is 0x12340000, and errors count up from it,
    /// e.g. STDFU_DESCRIPTORNOTFOUND is 0x12340000 + 20.
    /// </summary>
    public enum DFUErrors
    {
        STDFU_NOERROR = 0x12340000,
        STDFU_MEMORY = (0x12340000 + 1),
        STDFU_BADPARAMETER = (0x12340000 + 2),
        STDFU_NOTIMPLEMENTED = (0x12340000 + 3),
        STDFU_ENUMFINISHED = (0x12340000 + 4),
        STDFU_OPENDRIVERERROR = (0x12340000 + 5),
        STDFU_ERRORDESCRIPTORBUILDING = (0x12340000 + 6),
        STDFU_PIPECREATIONERROR = (0x12340000 + 7),
        STDFU_PIPERESETERROR = (0x12340000 + 8),
        STDFU_PIPEABORTERROR = (0x12340000 + 9),
        STDFU_STRINGDESCRIPTORERROR = (0x12340000 + 10),
        STDFU_DRIVERISCLOSED = (0x12340000 + 11),
        STDFU_VENDOR_RQ_PB = (0x12340000 + 12),
        STDFU_ERRORWHILEREADING = (0x12340000 + 13),
        STDFU_ERRORBEFOREREADING = (0x12340000 + 14),
        STDFU_ERRORWHILEWRITING = (0x12340000 + 15),
        STDFU_ERRORBEFOREWRITING = (0x12340000 + 16),
        STDFU_DEVICERESETERROR = (0x12340000 + 17),
        STDFU_CANTUSEUNPLUGEVENT = (0x12340000 + 18),
        STDFU_INCORRECTBUFFERSIZE = (0x12340000 + 19),
        STDFU_DESCRIPTORNOTFOUND = (0x12340000 + 20),
        STDFU_PIPESARECLOSED = (0x12340000 + 21),
        STDFU_PIPESAREOPEN = (0x12340000 + 22),
        STDFU_TIMEOUTWAITINGFORRESET = (0x12340000 + 23)
    }

    /// <summary>
    /// Request identifiers carry the code in the top byte, e.g. STDFU_RQ_OPEN is 0x0A in the top
    /// byte of 0x0A000000.
    /// </summary>
    enum DFURequests
    {
        // Descriptors
        STDFU_RQ_GET_DEVICE_DESCRIPTOR = 0x02000000,
        STDFU_RQ_GET_DFU_DESCRIPTOR = 0x03000000,
        STDFU_RQ_GET_STRING_DESCRIPTOR = 0x04000000,
        STDFU_RQ_GET_NB_OF_CONFIGURATIONS = 0x05000000,
        STDFU_RQ_GET_CONFIGURATION_DESCRIPTOR = 0x06000000,
        STDFU_RQ_GET_NB_OF_INTERFACES = 0x07000000,
        STDFU_RQ_GET_NB_OF_ALTERNATES = 0x08000000,
        STDFU_RQ_GET_INTERFACE_DESCRIPTOR = 0x09000000,
        STDFU_RQ_OPEN = 0x0A000000,
        STDFU_RQ_CLOSE = 0x0B000000,
        STDFU_RQ_DETACH = 0x0C000000,
        STDFU_RQ_DOWNLOAD = 0x0D000000,
        STDFU_RQ_UPLOAD = 0x0E000000,
        STDFU_RQ_GET_STATUS = 0x0F000000,
        STDFU_RQ_CLR_STATUS = 0x10000000,
        STDFU_RQ_GET_STATE = 0x11000000,
        STDFU_RQ_ABORT = 0x12000000,
        STDFU_RQ_SELECT_ALTERNATE = 0x13000000,
        STDFU_RQ_AWAITINGPNPUNPLUGEVENT = 0x14000000,
        STDFU_RQ_AWAITINGPNPPLUGEVENT = 0x15000000,
        STDFU_RQ_IDENTIFYINGDEVICE = 0x16000000
    }
    public enum DFUPrtOper
    {
        OPERATION_DETACH    =   0,
        OPERATION_RETURN    =   1,
        OPERATION_UPLOAD    =   2,
        OPERATION_ERASE     =   3,
        OPERATION_UPGRADE   =   4,
        /// <summary>
        /// Kept far from the real operations 0 to 4 so a no-op can never be taken for one of them.
        /// </summary>
        OPERATION_NOOP = 1000
    }

    public enum DFUOPS
    {
        UNDEFINED = 0,
        RETURN = 1,
        // UPLOAD, ERASE and UPGRADE are the native operation codes of DFUPrtOper, passed to the
        // filter and launch calls as RETURN is.
        UPLOAD = 2,
        ERASE = 3,
        UPGRADE = 4,
        EASYUPDATE = 2,
        UPDATE = 3,
        VERIFY = 4,
        GETSIZE = 5,
        SAVE = 6,
        WAITMORE = 7,
        PREPARE = 8,
        PROGRAM_CORE = 10,
        BOOTUPDATE = 9
    };

    /// <summary>
    /// Values follow in order from 0, so each member's position defines the status byte the device
    /// reports; inserting a member shifts every later value.
    /// </summary>
    public enum DFUStatus
    {
        STATUS_OK = 0x00,      // No error condition is present.
        STATUS_errTARGET,      // File is not targeted for use by this device.
        STATUS_errFILE,        // File is for this device but fails some vendor-specific
                               //  verification test.
        STATUS_errWRITE,       // Device is unable to write memory.
        STATUS_errERASE,       // Memory erase function failed.
        STATUS_errCHECK_ERASE, // Memory erase check failed.
        STATUS_errPROG,        // Program memory function failed.
        STATUS_errVERIFY,      // Programmed memory failed verification.
        STATUS_errADDRESS,     // Cannot program memory due to received address that is
                               //  out of range.
        STATUS_errNOTDONE,     // Received DFU_DNLOAD with wLength = 0, but device does
                               //  not think it has all of the data yet.
        STATUS_errFIRMWARE,    // Device's firmware is corrupt. It cannot return to
                               //  run-time (non-DFU) operations.
        STATUS_errVENDOR,      // iString indicates a vendor-specific error.
        STATUS_errUSBR,        // Device detected unexpected USB reset signaling.
        STATUS_errPOR,         // Device detected unexpected power on reset.
        STATUS_errUNKNOWN,     // Something went wrong, but the device does not know what
                               //  it was.
        STATUS_errSTALLEDPKT   // Device stalled an unexpected request.
    }

    /// <summary>
    /// Members up to STATE_DFU_ERROR run from 0 to 10; the upload sync and busy states jump to 0x91
    /// and 0x92, so a device state cannot be turned into an index into this list.
    /// </summary>
    public enum DFUStates
    {
        STATE_IDLE = 0, // Device up but not connected
        STATE_DETACH,   // Device up via HID
        STATE_DFU_IDLE,
        STATE_DFU_DOWNLOAD_SYNC,
        STATE_DFU_DOWNLOAD_BUSY,
        STATE_DFU_DOWNLOAD_IDLE,
        STATE_DFU_MANIFEST_SYNC,
        STATE_DFU_MANIFEST,
        STATE_DFU_MANIFEST_WAIT_RESET,
        STATE_DFU_UPLOAD_IDLE,
        STATE_DFU_ERROR,
        STATE_DFU_UPLOAD_SYNC = 0x91,
        STATE_DFU_UPLOAD_BUSY
    }

    public enum ErrorStatus
    {
        NO_ERROR = 0,
        FLASH_SIZE_MISMATCH,
        DFU_EXCEPTION,
        DFU_EXCEPTION_ABORT
    }

    /// <summary>
    /// Status kept for each attached device as it moves through an update; members take implicit
    /// values, so order matters to anything that stores them as numbers.
    /// </summary>
    public enum DeviceStatus
    {
        NEW = 0,        // The device has just been connected on the USB bus
        REMOTE_NEW,     // The device has been detected as being brand new (no flash code or Legacy bootloader)
        REMOTE_INITIALIZED, // The device has been detected as being legacy released (PNP and WDM form)
        DFU_TRANSIT,    // Transitory status between two DFU states
        DFU_SCHEDULED,  // Device requires a DFU transaction
        DFU_RETURN,     // Device requires a return to non-bootloader operation
        DFU_UPGRADED,   // Device has been upgraded
        DFU_BOOTLOADER_UPGRADED,   // Device's bootloader got upgraded.
        DFU_BOOTLOADER_CURRENT,   // Device's bootloader is current.
        DFU_NOOP,       // No operation to do (operation may have been done already or target been ignored)
        DFU_WAIT_BOOTLOADER_RESTART, // After an operation where we don't expect a physical reset but we wait for a detach-attach sequence
        DFU_ERROR       // An Error occured while having last operation done (has to be restarted manually)
    }
}
