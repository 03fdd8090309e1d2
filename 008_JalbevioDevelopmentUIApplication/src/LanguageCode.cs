namespace Jalbevio.Development.UIApplication
{
    /// <summary>
    /// Language codes: the index in the language list (UicSetupLanguage, TerminalSettings.SetAppLanguage),
    /// stored in the user settings and sent to the instrument. Brazilian Portuguese is not in the
    /// list; it follows the list's last entry.
    /// </summary>
    public enum LanguageCode
    {
        ENGLISH = 0,
        GERMAN = 1,
        SPANISH = 2,
        FRENCH = 3,
        CHINESE = 4,
        JAPANESE = 5,
        PORTUGUESE_BRAZIL = 6
    }
}
