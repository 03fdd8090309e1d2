namespace Jalbevio.Development.UIApplication
{
    /// <summary>
    /// Structure to hold soft key definition
    /// </summary>
    public class SoftKeyDef
    {
        public bool Enabled { get; set; }
        public string Text { get; set; }
        public SoftKeyHandler Handler { get; set; }

        /// <summary>
        /// A press on a disabled key, or one with no handler, still counts as handled. The event is
        /// consumed and does not propagate.
        /// </summary>
        public bool FireHandler()
        {
            // Run command if enabled
            if (this.Enabled && this.Handler != null)
            {
                this.Handler();
            }
            return true;
        }
    }
}
