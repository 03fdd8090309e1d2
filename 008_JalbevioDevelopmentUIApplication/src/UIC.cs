namespace Jalbevio.Development.UIApplication
{
    /// <summary>
    /// Display state codes of the instrument's two soft keys, sent with
    /// ServiceMethods.MF_EnableSoftKey(left, right), which limits them to 0..2. MAIN_SCREEN and
    /// SHUTDOWN_SK are the left and right keys while the terminal is connected, SHUTDOWN_DI and
    /// EXIT_SK the ones it leaves when it shuts down. No file gives the instrument's numbers; these
    /// are 0 for the normal state and 1 and 2 for the shutdown and exit states.
    /// </summary>
    public enum UIC
    {
        MAIN_SCREEN = 0,
        SHUTDOWN_SK = 1,
        SHUTDOWN_DI = 1,
        EXIT_SK = 2
    }
}
