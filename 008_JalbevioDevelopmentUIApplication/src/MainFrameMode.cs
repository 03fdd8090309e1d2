namespace Jalbevio.Development.UIApplication
{
    /// <summary>
    /// Main frame modes handed to MainFrame.SetPopupMode by the instrument recovery dialogs: NORMAL
    /// while they wait on the instrument, POPUP while they ask the user about a failure.
    /// </summary>
    public static class MainFrameMode
    {
        public const int NORMAL = MainFrame.MODE_NORMAL;
        public const int POPUP = MainFrame.MODE_WARNING;
    }
}
