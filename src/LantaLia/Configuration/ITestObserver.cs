namespace LantaLia.Configuration
{
    /// <summary>
    /// Defines all the actions related to notifying a Test about the state changes.
    /// </summary>
    internal interface ITestObserver
    {
        /// <summary>
        /// Called by Test when the Test is started
        /// </summary>
        void TestStarted();

        /// <summary>
        /// Called by Test when the Test completed
        /// </summary>
        void TestCompleted(TestStatus status);
    }
}
