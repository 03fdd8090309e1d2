/*
 * NodeType selects which overlapping member of u is meaningful.
 */
namespace Jalbevio.Development.dfuLib
{
    public struct USB_NODE_INFORMATION
    {
        public USB_HUB_NODE NodeType;

        public Union_HUB_Info_MI_PARENT_Info u;
    }
}
