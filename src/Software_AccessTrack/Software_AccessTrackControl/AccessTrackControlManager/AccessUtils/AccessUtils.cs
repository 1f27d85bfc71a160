namespace AccessUtils
{
    /// <summary>Utilities shared by AccessTrack</summary>
    public static class AccessUtils
    {
        /// <summary>Log of the program</summary>
        public static readonly log4net.ILog Log = log4net.LogManager.GetLogger(typeof(AccessUtils));
    }
}
