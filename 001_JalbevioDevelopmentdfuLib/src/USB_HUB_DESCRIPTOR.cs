/*
 * Hub descriptor: port count, characteristics, power-on delay and control current, then the
 * removable and power masks held as one 64-character fixed string.
 */
using System;
using System.Runtime.InteropServices;

namespace Jalbevio.Development.dfuLib
{
    public struct USB_HUB_DESCRIPTOR
    {

        public byte bDescriptorLength;
        public byte bDescriptorType;
        public byte bNumberOfPorts;
        public UInt16 wHubCharacteristics;
        public byte bPowerOnToPowerGood;
        public byte bHubControlCurrent;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
        public string bRemoveAndPowerMask;
    }
}
