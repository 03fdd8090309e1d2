/*
 * Tells which union member of USB_NODE_INFORMATION holds valid data.
 */
namespace Jalbevio.Development.dfuLib
{
    public enum USB_HUB_NODE
    {
        UsbHub,
        UsbMIParent
    }
}
