/*
 * The two leading bytes found in every USB descriptor: length and type.
 */
namespace Jalbevio.Development.dfuLib
{
    public struct USB_COMMON_DESCRIPTOR
    {
        public byte bLength;
        public byte bDescriptorType;
    }
}
