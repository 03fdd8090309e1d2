namespace Jalbevio.Development.UIApplication
{
    /// <summary>
    /// Clock formats as TerminalSystemData.TimeFormat stores them (TextSelectors.TIME_ values).
    /// </summary>
    public enum TIME_FORMAT
    {
        FORMAT_12HOUR = TextSelectors.TIME_12HR_FORMAT,
        FORMAT_24HOUR = TextSelectors.TIME_24HR_FORMAT
    }
}
