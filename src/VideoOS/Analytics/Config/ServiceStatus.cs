namespace VideoOS.Analytics.Config
{
    /// <summary>
    /// Service status values
    /// </summary>
    public enum ServiceStatus
    {
        /// <summary>
        /// Status was not recognised
        /// </summary>
        Unknown,
        /// <summary>
        /// Service returned error when asked to start
        /// </summary>
        Error,
        /// <summary>
        /// Service has stopped
        /// </summary>
        Stopped,
        /// <summary>
        /// Service is running
        /// </summary>
        Running,
        /// <summary>
        /// Service is not installed
        /// </summary>
        NotFound
    }
}
