/*
 * Declares StdCall entry points into the native STDFU.DLL for querying USB and DFU descriptors and
 * for driving DFU transfers and state on an opened device. A handle obtained from STDFU_Open is
 * passed by reference to the other calls and released with STDFU_Close, and every call reports its
 * outcome through a uint return value rather than through exceptions.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace Jalbevio.Development.dfuLib
{
    internal class dfu
    {
        public class NativeMethods
        {
            [DllImport("STDFU.DLL", CallingConvention = CallingConvention.StdCall) ]
            public static extern uint STDFU_GetDeviceDescriptor(ref IntPtr phDle, ref USB_DEVICE_DESCRIPTOR pDesc);
            
            /// <summary>
            /// pDFUInterfaceNum and pNbOfAlternates are outputs; the interface number can be
            /// narrowed to the byte that STDFU_Detach expects.
            /// </summary>
            [DllImport("STDFU.DLL", CallingConvention = CallingConvention.StdCall) ]
            public static extern uint STDFU_GetDFUDescriptor(ref IntPtr phDevice, ref uint pDFUInterfaceNum, ref uint pNbOfAlternates, ref DFU_FUNCTIONAL_DESCRIPTOR pDesc);

            
            /// <summary>
            /// szString is marshalled as an ANSI string, so the StringBuilder should have at least
            /// nStringLength capacity for the native code to fill.
            /// </summary>
            [DllImport("STDFU.DLL", CallingConvention = CallingConvention.StdCall) ]
            public static extern uint STDFU_GetStringDescriptor(ref IntPtr phDle, uint Index, 
                [MarshalAs(UnmanagedType.LPStr)] StringBuilder szString, uint nStringLength);
            
            [DllImport("STDFU.DLL", CallingConvention = CallingConvention.StdCall) ]
            public static extern uint STDFU_GetNbOfConfigurations(ref IntPtr phDle, ref uint pNbOfConfigs);
            
            [DllImport("STDFU.DLL", CallingConvention = CallingConvention.StdCall) ]
            public static extern uint STDFU_GetConfigurationDescriptor(ref IntPtr phDle, uint nConfigIdx, ref USB_CONFIGURATION_DESCRIPTOR pDesc);
            
            [DllImport("STDFU.DLL", CallingConvention = CallingConvention.StdCall) ]
            public static extern uint STDFU_GetNbOfInterfaces(ref IntPtr phDle, uint nConfigIdx, ref uint pNbOfInterfaces);
            
            [DllImport("STDFU.DLL", CallingConvention = CallingConvention.StdCall) ]
            public static extern uint STDFU_GetNbOfAlternates(ref IntPtr phDle, uint nConfigIdx, uint nInterfaceIdx, 
                                          ref uint pNbOfAltSets);
            
            /// <summary>
            /// The config, interface and alternate indexes here line up with those taken by
            /// STDFU_SelectCurrentConfiguration.
            /// </summary>
            [DllImport("STDFU.DLL", CallingConvention = CallingConvention.StdCall) ]
            public static extern uint STDFU_GetInterfaceDescriptor(ref IntPtr phDle, uint nConfigIdx, 
                                        uint nInterfaceIdx, uint nAltSetIdx, 
                                        ref USB_INTERFACE_DESCRIPTOR pDesc);

             /// <summary>
             /// On success phDevice receives the handle that every other device call in this class
             /// takes by reference.
             /// </summary>
             [DllImport("STDFU.DLL", CallingConvention = CallingConvention.StdCall) ]
             public static extern uint STDFU_Open(string szDevicePath, ref IntPtr phDevice);
            
             [DllImport("STDFU.DLL", CallingConvention = CallingConvention.StdCall) ]
             public static extern uint STDFU_Close(ref IntPtr phDevice);
            
             [DllImport("STDFU.DLL", CallingConvention = CallingConvention.StdCall) ]
             public static extern uint STDFU_Detach(ref IntPtr phDevice, byte DFUInterfaceNumber);
            
             [DllImport("STDFU.DLL", CallingConvention = CallingConvention.StdCall) ]
             public static extern uint STDFU_SelectCurrentConfiguration(ref IntPtr phDevice, uint nConfigIdx, uint nInterfaceIdx, uint nAltSetIdx);

             /// <summary>
             /// pBuffer is a raw pointer, so the caller must supply unmanaged or pinned memory
             /// holding at least nBytes; nBlock is the 16-bit block number sent with the transfer.
             /// </summary>
             [DllImport("STDFU.DLL", CallingConvention = CallingConvention.StdCall) ]
             public static extern uint STDFU_Dnload(ref IntPtr phDevice,  IntPtr pBuffer, uint nBytes, ushort nBlock);
            
             /// <summary>
             /// Same buffer rule as STDFU_Dnload, but the device's data is written into pBuffer.
             /// </summary>
             [DllImport("STDFU.DLL", CallingConvention = CallingConvention.StdCall) ]
             public static extern uint STDFU_Upload(ref IntPtr phDevice,  IntPtr pBuffer, uint nBytes, ushort nBlock);
            
             [DllImport("STDFU.DLL", CallingConvention = CallingConvention.StdCall) ]
             public static extern uint STDFU_Getstatus(ref IntPtr phDevice, ref DFUSTATUS DfuStatus);
            
             [DllImport("STDFU.DLL", CallingConvention = CallingConvention.StdCall) ]
             public static extern uint STDFU_Clrstatus(ref IntPtr phDevice);
            
             /// <summary>
             /// pState is a bare pointer, so it must point to writable unmanaged memory that the
             /// native call can store the state in.
             /// </summary>
             [DllImport("STDFU.DLL", CallingConvention = CallingConvention.StdCall) ]
             public static extern uint STDFU_Getstate(ref IntPtr phDevice,IntPtr pState);
            
             [DllImport("STDFU.DLL", CallingConvention = CallingConvention.StdCall) ]
             public static extern uint STDFU_Abort(ref IntPtr phDevice);
         }
    }
}
