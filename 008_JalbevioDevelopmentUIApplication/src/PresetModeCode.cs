namespace Jalbevio.Development.UIApplication
{
    /// <summary>
    /// Mode ids that the mode components give PresetManager to find their presets (the
    /// UI_Mode.CM_ numbering).
    /// </summary>
    public static class PresetModeCode
    {
        public const int REVERSE_MODE = (int)Jalbevio.Development.E4Remote.UI_Mode.CM_REVERSE;
    }
}
