namespace vdScrollableControl
{
    /// <summary>
    /// Provides the startup diagnostics switch.
    /// </summary>
    public static class Dump
    {
        /// <summary>
        /// Always returns true; assigned values are ignored.
        /// </summary>
        public static bool StartUp
        {
            // The getter never reads stored state, so callers always see diagnostics on.
            get
            {
                return true;
            }
            // Assignments are accepted for compatibility with callers but have no effect.
            set
            {
            }
        }
    }
}
