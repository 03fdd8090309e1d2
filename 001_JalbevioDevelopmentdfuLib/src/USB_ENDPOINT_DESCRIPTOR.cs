/*
 * Endpoint descriptor fields; bmAttributes masked with USB_ENDPOINT_TYPE_MASK gives the transfer
 * type.
 */
using System;

namespace Jalbevio.Development.dfuLib
{
    public struct USB_ENDPOINT_DESCRIPTOR
    {
        public byte bLength;
        public byte bDescriptorType;
        public byte bEndpointAddress;
        public byte bmAttributes;
        public UInt16 wMaxPacketSize;
        public byte bInterval;
    }
}
