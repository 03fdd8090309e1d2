/*
 * Power descriptor fields: capability flags, event notification, latency times for D1 to D3, a
 * power unit and consumption figures for D0 to D2.
 */
using System;

namespace Jalbevio.Development.dfuLib
{
    public struct USB_POWER_DESCRIPTOR
    {
        public byte bLength;
        public byte bDescriptorType;
        public byte bCapabilitiesFlags;
        public UInt16 EventNotification;
        public UInt16 D1LatencyTime;
        public UInt16 D2LatencyTime;
        public UInt16 D3LatencyTime;
        public byte PowerUnit;
        public UInt16 D0PowerConsumption;
        public UInt16 D1PowerConsumption;
        public UInt16 D2PowerConsumption;
    }
}
