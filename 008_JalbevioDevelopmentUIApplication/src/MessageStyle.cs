namespace Jalbevio.Development.UIApplication
{
    /// <summary>
    /// Message layouts, given to MessageFrame.SetBody as the number of lines the body starts below
    /// the heading (one, as MessageFrame.Update does), with or without an icon or image beside it.
    /// </summary>
    public enum MessageStyle
    {
        HEAD_WOICON_BODY = 1,
        HEAD_WIMAGE_BODY = 1
    }
}
