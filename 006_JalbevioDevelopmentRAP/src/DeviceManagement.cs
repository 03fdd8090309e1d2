using System;

using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace Jalbevio.Development.RAP
{
    /// <summary>
    /// Summary description for DeviceManagement.
    /// </summary>
    internal sealed class DeviceManagement
    {

        // --- Constructor ---
        public DeviceManagement()
        {
        }

        // --- Definitions used in calls to setupapi.dll and user32.dll ---
        //the following API call uses CharSet.Auto suffix if MarshalAs attributes are utilized, MUST be placed on the definition not on the function call
        [DllImport("user32.dll", SetLastError= true, CharSet= System.Runtime.InteropServices.CharSet.Auto)]
        internal static extern IntPtr RegisterDeviceNotification(
            IntPtr hRecipient,
            IntPtr NotificationFilter,
            Int32 Flags);

        [DllImport("setupapi.dll", SetLastError = true)]
        internal static extern Int32 SetupDiCreateDeviceInfoList(
            ref System.Guid ClassGuid,
            Int32 hwndParent);

        [DllImport("setupapi.dll", SetLastError = true)]
        internal static extern Int32 SetupDiDestroyDeviceInfoList(
            IntPtr DeviceInfoSet);
        [DllImport("setupapi.dll", SetLastError = true)]
        internal static extern bool SetupDiEnumDeviceInterfaces(
            IntPtr DeviceInfoSet,
            IntPtr DeviceInfoData,
            ref System.Guid InterfaceClassGuid,
            Int32 MemberIndex,
            ref SP_DEVICE_INTERFACE_DATA DeviceInterfaceData);
        //the following API call uses CharSet.Auto suffix if MarshalAs attributes are utilized, MUST be placed on the definition not on the function call
        [DllImport("setupapi.dll", SetLastError = true, CharSet = System.Runtime.InteropServices.CharSet.Auto)]
        internal static extern IntPtr SetupDiGetClassDevs(
            ref System.Guid ClassGuid,
            IntPtr Enumerator,
            IntPtr hwndParent,
            Int32 Flags);
        //the following API call uses CharSet.Auto suffix if MarshalAs attributes are utilized, MUST be placed on the definition not on the function call
        [DllImport("setupapi.dll", SetLastError = true, CharSet = System.Runtime.InteropServices.CharSet.Auto)]
        internal static extern bool SetupDiGetDeviceInterfaceDetail(
            IntPtr DeviceInfoSet,
            ref SP_DEVICE_INTERFACE_DATA DeviceInterfaceData,
            IntPtr DeviceInterfaceDetailData,
            Int32 DeviceInterfaceDetailDataSize,
            ref Int32 RequiredSize,
            IntPtr DeviceInfoData);
        [DllImport("user32.dll", SetLastError= true)]
        internal static extern bool UnregisterDeviceNotification(
            IntPtr Handle);

        // --- Constants ---
        internal const Int32 DBT_DEVTYP_DEVICEINTERFACE = 5;
        internal const Int32 DBT_DEVTYP_HANDLE = 6;
        /// <summary>
        /// wParam values of WM_DEVICECHANGE. Both carry a broadcast header in LParam that
        /// DeviceNameMatch can read.
        /// </summary>
        internal const Int32 DBT_DEVICEARRIVAL = 0x8000;
        internal const Int32 DBT_DEVICEREMOVECOMPLETE = 0x8004;
        internal const Int32 DEVICE_NOTIFY_ALL_INTERFACE_CLASSES = 4;
        internal const Int32 DEVICE_NOTIFY_SERVICE_HANDLE = 1;
        internal const Int32 DEVICE_NOTIFY_WINDOW_HANDLE = 0x0; 
        /// <summary>
        /// DIGCF_PRESENT limits the set to devices attached now. DIGCF_DEVICEINTERFACE makes the
        /// GUID an interface class rather than a setup class.
        /// </summary>
        internal const Int32 DIGCF_PRESENT = 0x2;
        internal const Int32 DIGCF_DEVICEINTERFACE = 0x10; 
        internal const Int32 WM_DEVICECHANGE = 0x219;

        // --- Structures ---
        [StructLayout(LayoutKind.Sequential)]
        internal class DEV_BROADCAST_DEVICEINTERFACE
        {
            internal Int32 dbcc_size;
            internal Int32 dbcc_devicetype;
            internal Int32 dbcc_reserved;
            internal Guid dbcc_classguid;
            /// <summary>
            /// Holds only the first name character, since registration sends no name.
            /// Marshal.SizeOf gives 32 bytes: 12 header, 16 GUID, 2 for this field and 2 padding.
            /// </summary>
            internal short dbcc_name;
        }

        /// <summary>
        /// Layout for reading arrival and removal messages. CharSet.Auto makes dbcc_name marshal as
        /// 2-byte characters on Windows NT-based systems, matching the halving in DeviceNameMatch.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
        internal class DEV_BROADCAST_DEVICEINTERFACE_1
        {
            internal Int32 dbcc_size;
            internal Int32 dbcc_devicetype;
            internal Int32 dbcc_reserved;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16, ArraySubType = UnmanagedType.U1)]
            internal byte[] dbcc_classguid;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 255)]
            internal char[] dbcc_name;
        }

        [StructLayout(LayoutKind.Sequential)]
        internal class DEV_BROADCAST_HDR
        {        
            internal Int32 dbch_size;
            internal Int32 dbch_devicetype;
            internal Int32 dbch_reserved;
        };

        internal struct SP_DEVICE_INTERFACE_DATA
        {
            internal Int32 cbSize;
            internal System.Guid InterfaceClassGuid;
            internal Int32 Flags;
            internal IntPtr Reserved;
        }

        internal struct SP_DEVICE_INTERFACE_DETAIL_DATA
        {
            internal Int32 cbSize;
            internal string DevicePath;
        }

        internal struct SP_DEVINFO_DATA
        {
            internal Int32 cbSize;
            internal System.Guid ClassGuid;
            internal Int32 DevInst;
            internal Int32 Reserved; 
           
        }

        /// <summary>
        /// m.LParam must point to a device broadcast header, as it does for WM_DEVICECHANGE with
        /// DBT_DEVICEARRIVAL or DBT_DEVICEREMOVECOMPLETE; it is read without a null check.
        /// </summary>
        internal bool DeviceNameMatch(Message m, string mydevicePathName)
        {
            // The dbcc_name field of a device broadcast message contains a
            // null-terminated string containing the device name. For
            // Human Interface Devices, this is  the device path name.
            // Compare the name of the newly attached device with the name of the device
            // the application is accessing (mydevicePathName).
            try
            {
                DEV_BROADCAST_DEVICEINTERFACE_1 devBroadcastDeviceInterface = new DEV_BROADCAST_DEVICEINTERFACE_1();
                DEV_BROADCAST_HDR devBroadcastHeader = new DEV_BROADCAST_HDR();

                // Get the device broadcast header and verify 
                // the message is for a device interface.
                Marshal.PtrToStructure(m.LParam, devBroadcastHeader);
                // Only device-interface broadcasts carry dbcc_name. Handle broadcasts and all
                // other types end in false.
                if (devBroadcastHeader.dbch_devicetype == DBT_DEVTYP_DEVICEINTERFACE)
                {
                    // The device is a device interface. Copy the data to 
                    // a DEV_BROADCAST_DEVICEINTERFACE structure, then use the name field (dbcc_name) to create a string.
                    // Name is the last field so subtract its size and sizeof(int) from the total to get the buffer size in bytes.
                    // The number of characters is the buffer size divided by the size of each character (2 bytes).
                    int numChars = Convert.ToInt32((devBroadcastHeader.dbch_size - 32) / 2);
                    devBroadcastDeviceInterface.dbcc_name = new char[numChars + 1];
                    Marshal.PtrToStructure(m.LParam, devBroadcastDeviceInterface);                  
                    // Only numChars characters are taken, so the terminating null stays out of the
                    // compared string.
                    String nameString = new string(devBroadcastDeviceInterface.dbcc_name, 0, numChars);

                    // Compare the name of the newly attached device with the name of the device
                    // the application is accessing (mydevicePathName).
                    if (String.Compare(nameString, mydevicePathName, true) == 0)
                    {
                        return true;
                    }
                    else
                    {                     
                        return false;
                    }
                    
                }
                    return false;
            }
            
            catch (Exception)
            {
                throw;
            }
           
        }
        /// <summary>
        /// Fills devicePathName from index 0 with the paths of attached devices exposing the myGuid
        /// interface class. The caller sizes the array, which caps how many interfaces are
        /// enumerated. It must have at least one element, because the loop stores into index 0
        /// before the length is checked.
        /// </summary>
        internal UInt32 FindDeviceFromGuid(
            System.Guid myGuid, 
            ref String[] devicePathName)
        {            
            Int32 requiredSize = 0;
            IntPtr detailDataBuffer = System.IntPtr.Zero;      
            IntPtr deviceInfoSet = new IntPtr();
            Boolean lastDevice = false;
            SP_DEVICE_INTERFACE_DATA deviceInterfaceData = new SP_DEVICE_INTERFACE_DATA();
            UInt32 numberOfDevice = 0;
            try
            {
                //
                // Get information about all the installed devices for the specified
                // device interface class.
                //

                deviceInfoSet = SetupDiGetClassDevs(
                      ref myGuid,
                      IntPtr.Zero,
                      IntPtr.Zero,
                      DIGCF_PRESENT | DIGCF_DEVICEINTERFACE);
                //
                // Iterate through all the devices in the device information set until there
                // are no more devices left to examine.

                numberOfDevice = 0;
               
                // Must hold the marshaled size of the structure before the first call: 28 bytes on
                // 32-bit, 32 on 64-bit.
                deviceInterfaceData.cbSize = Marshal.SizeOf(deviceInterfaceData);
                do
                {

                    //
                    // Access the next device in the device information set
                    // by retrieving the next device interface.

                    Boolean success= SetupDiEnumDeviceInterfaces(
                     deviceInfoSet,
                     IntPtr.Zero,
                     ref myGuid,
                     (int)numberOfDevice,
                     ref deviceInterfaceData);

                    //
                    // If there are no more devices in the information set, go ahead
                    // and exit the function.
              
                    if (success == false)
                    {
                        // Any failure is taken as the end of the list, not only the no-more-items
                        // case.
                        lastDevice = true;
                    }
                    else
                    {                      
                        //
                        // Get information about the device interface
                        // such as its path name.
                        // Call SetupDiGetDeviceInterfaceDetail once with no buffer
                        // allocated to retrieve the required buffer size.

                        success = SetupDiGetDeviceInterfaceDetail(
                              deviceInfoSet,
                              ref deviceInterfaceData,
                              IntPtr.Zero,
                              0,
                              ref requiredSize,
                              IntPtr.Zero);

                        // Allocate memory for the buffer that receives the device information.
                        detailDataBuffer = Marshal.AllocHGlobal(requiredSize);

                        // Place cbSize in the first four bytes of the block of allocated memory.
                        // For 32-bit systems, cbSize contains the number of bytes. 
                        Marshal.WriteInt32(detailDataBuffer,(IntPtr.Size ==4)? (4 + Marshal.SystemDefaultCharSize):8 );

                        // Call SetupDiGetDeviceInterfaceDetail again.
                        // This time, pass a pointer to DataBuffer
                        // and the returned required buffer size.

                        success = SetupDiGetDeviceInterfaceDetail(
                            deviceInfoSet,
                            ref deviceInterfaceData,
                            detailDataBuffer,
                            requiredSize,
                            ref requiredSize,
                            IntPtr.Zero);

                        // Get the device path name.
                        // Skip over cbsize (4 bytes) to get the address of the devicePathName.
                        IntPtr pDevicePathName;                                               
                        // The path starts right after the 4-byte cbSize on both 32- and 64-bit;
                        // only the cbSize value written above differs, 6 on 32-bit with 2-byte
                        // characters and 8 on 64-bit. ToInt32 is used only for 4-byte pointers
                        // because it throws OverflowException for a 64-bit address that does not
                        // fit.
                        if (IntPtr.Size==4)
                            pDevicePathName = new IntPtr(detailDataBuffer.ToInt32()+4);
                        else
                            pDevicePathName = new IntPtr(detailDataBuffer.ToInt64()+ 4);

                        // Get the String containing the devicePathName.
                        devicePathName[numberOfDevice] = Marshal.PtrToStringAuto(pDevicePathName);                        

                        // Free the buffer before the next device allocates its own.
                        Marshal.FreeHGlobal(detailDataBuffer);
                        // Zeroed so the finally block does not free this buffer a second time.
                        detailDataBuffer = IntPtr.Zero;
                    }
                    // Increments for each interface found, so the next call asks for the following
                    // interface.
                    if (lastDevice == false)
                        numberOfDevice++;

                }while((lastDevice==false) && (numberOfDevice <(UInt32)(devicePathName.Length)));
                return numberOfDevice;
            }
            catch (Exception)
            {
                throw;
            }
            
            finally
            {
                //
                // Free the memory reserved for PSP_DEVICE_INTERFACE_DETAIL_DATA.
                if (detailDataBuffer != IntPtr.Zero)
                    Marshal.FreeHGlobal(detailDataBuffer);

                //
                // Call SetupDiDestroyDeviceInfoList to destroy the device information set and free all associated memory.
                if (deviceInfoSet != IntPtr.Zero)
                    SetupDiDestroyDeviceInfoList(deviceInfoSet);              

            } // end finally
           
        }
        /// <summary>
        /// Asks Windows to send WM_DEVICECHANGE to the window formHandle when a device of interface
        /// class classGuid arrives or is removed. Returns false when registration fails. The handle
        /// returned in deviceNotificationHandle is what StopReceivingDeviceNotifications needs
        /// later.
        /// </summary>
        internal Boolean RegisterForDeviceNotifications(
            String devicePathName,
            IntPtr formHandle,
            Guid classGuid,
            ref IntPtr deviceNotificationHandle)
        {
            //
            // Request to receive messages when a device is attached or removed.
            // Also see UnregisterDeviceNotification. 
            DEV_BROADCAST_DEVICEINTERFACE devBroadcastDeviceInterface = new DEV_BROADCAST_DEVICEINTERFACE();
            IntPtr devBroadcastDeviceInterfaceBuffer = new IntPtr();
            Int32 size = 0;
            try
            {
                size = Marshal.SizeOf(devBroadcastDeviceInterface);
                // dbcc_size must equal the marshaled size, 32 bytes, for Windows to read the
                // filter.
                devBroadcastDeviceInterface.dbcc_size = size;
                devBroadcastDeviceInterface.dbcc_devicetype = DBT_DEVTYP_DEVICEINTERFACE;
                devBroadcastDeviceInterface.dbcc_reserved = 0;
                devBroadcastDeviceInterface.dbcc_classguid = classGuid;
                // The filter goes into unmanaged memory because RegisterDeviceNotification takes a
                // pointer. The finally block frees it on every path.
                devBroadcastDeviceInterfaceBuffer = Marshal.AllocHGlobal(size);
                Marshal.StructureToPtr(devBroadcastDeviceInterface, devBroadcastDeviceInterfaceBuffer, true);

                // DEVICE_NOTIFY_WINDOW_HANDLE says formHandle is a window handle. Messages reach
                // its window procedure on the thread that owns that window.
                deviceNotificationHandle = RegisterDeviceNotification(formHandle, devBroadcastDeviceInterfaceBuffer, DEVICE_NOTIFY_WINDOW_HANDLE);
                Marshal.PtrToStructure(devBroadcastDeviceInterfaceBuffer, devBroadcastDeviceInterface);
                if (deviceNotificationHandle == IntPtr.Zero)
                {                    
                    return false;
                }
                else
                {                   
                    return true;
                }               
                        

            }
            catch (Exception)
            {
                
                throw;
            }
           
            finally
            {
                // Free the memory allocated previously by AllocHGlobal.
                if (devBroadcastDeviceInterfaceBuffer != IntPtr.Zero)
                    Marshal.FreeHGlobal(devBroadcastDeviceInterfaceBuffer);
            }
           
        }
        /// <summary>
        /// deviceNotificationHandle must come from RegisterForDeviceNotifications. The result of
        /// the unregister call is ignored.
        /// </summary>
        internal void StopReceivingDeviceNotifications( IntPtr deviceNotificationHandle)
        {          
            try
            {
                //
                // Stop receiving device notifications.
               UnregisterDeviceNotification(deviceNotificationHandle);
               
            }
            catch (Exception)
            {              
                throw;
            }
           

        }          
    }
   

}
