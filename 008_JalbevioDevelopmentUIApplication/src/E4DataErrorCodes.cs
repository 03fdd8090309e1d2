namespace Jalbevio.Development.UIApplication
{
    /// <summary>
    /// Status codes of an instrument transaction, as RapException.StatusCode carries them; the
    /// method classes treat 0 as success.
    /// </summary>
    public enum E4DataErrorCodes
    {
        SUCCESS = 0
    }
}
