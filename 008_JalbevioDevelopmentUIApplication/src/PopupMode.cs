namespace Jalbevio.Development.UIApplication
{
    /// <summary>
    /// Popup display modes handed to MainFrame.SetPopupMode, named by what the popup is for. Each is
    /// one of MainFrame's MODE_ values: plain questions and notices use the normal look, info popups
    /// the help look and warnings the warning look.
    /// </summary>
    public static class PopupMode
    {
        public const int NONE = MainFrame.MODE_NORMAL;
        public const int NORMAL = MainFrame.MODE_NORMAL;
        public const int INFO_OK = MainFrame.MODE_HELP;
        public const int ACTION = MainFrame.MODE_WARNING;
        public const int ALERT = MainFrame.MODE_WARNING;
    }
}
