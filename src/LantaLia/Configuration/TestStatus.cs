namespace LantaLia.Configuration
{
    /// <summary>
    /// Status values for the Test
    /// </summary>
    public enum TestStatus
    {
        /// <summary>
        /// Test is still in progress
        /// </summary>
        InProgress,
        /// <summary>
        /// The test was successfully executed and passed.
        /// </summary>
        Succeeded,
        /// <summary>
        /// The test was executed but failed.
        /// </summary>
        Failed,
        /// <summary>
        /// Values are numbered by position, so Skipped is 3; inserting members above shifts stored
        /// numbers.
        /// </summary>
        Skipped,
        /// <summary>
        /// Cancelled is 4, the highest value.
        /// </summary>
        Cancelled
    }
}
