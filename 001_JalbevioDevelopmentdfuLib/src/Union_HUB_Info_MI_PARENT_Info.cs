/*
 * Overlays hub and interface-count information at offset zero; only the member named by the node
 * type is valid.
 */
using System.Runtime.InteropServices;

namespace Jalbevio.Development.dfuLib
{
    [StructLayout(LayoutKind.Explicit)]
    public struct Union_HUB_Info_MI_PARENT_Info
    {
        [FieldOffset(0)] public USB_HUB_INFORMATION HubInformation;
        [FieldOffset(0)] public USB_MI_PARENT_INFORMATION MiParentInformation;
    }
}
