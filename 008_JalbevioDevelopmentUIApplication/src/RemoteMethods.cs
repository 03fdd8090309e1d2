namespace Jalbevio.Development.E4Remote
{
    /// <summary>
    /// Mode ids of the instrument's modes as the terminal's mode components give them to
    /// PresetManager (the UI_Mode.CM_ numbering).
    /// </summary>
    public static class RemoteMethods
    {
        public const int UIC_ADVANCED = (int)UI_Mode.CM_ADVANCED;
    }
}
