/*
 * Hub descriptor plus a byte flagging whether the hub is bus powered.
 */
namespace Jalbevio.Development.dfuLib
{
    public struct USB_HUB_INFORMATION
    {
        public USB_HUB_DESCRIPTOR HubDescriptor;
        public byte HubIsBusPowered;
    }
}
