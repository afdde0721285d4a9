using System;
using System.Collections.Generic;

namespace LantaLia.Configuration
{
    /// <summary>
    /// One check of a connection's links. ExecuteTest tells the observer that the test started,
    /// runs DoExecuteTest with the result of the test before, and reports the outcome: an exception
    /// makes the test Failed with its message, and FinalizeTest runs in every case. Once the
    /// director is cancelled, a test that has not run yet ends Cancelled.
    /// </summary>
    internal abstract class ConnectionTest
    {
        protected DataStorage.ConnectionInfo _connectionInfo;
        protected string _errorDescription;
        private readonly TestDirector _testDirector;

        public abstract string TestDescription { get; }

        public string ErrorDescription { get { return _errorDescription; } }

        public TestStatus Status { get; private set; }

        public ITestObserver Observer { get; set; }

        protected ConnectionTest(DataStorage.ConnectionInfo connectionInfo, TestDirector testDirector)
        {
            _connectionInfo = connectionInfo;
            _testDirector = testDirector;
            Status = TestStatus.InProgress;
        }

        public TestStatus ExecuteTest(TestStatus resultFromPrevious)
        {
            if (_testDirector != null && _testDirector.Cancelled)
            {
                Status = TestStatus.Cancelled;
            }
            else
            {
                if (Observer != null)
                    Observer.TestStarted();
                try
                {
                    Status = DoExecuteTest(resultFromPrevious);
                }
                catch (Exception ex)
                {
                    _errorDescription = ex.Message;
                    Status = TestStatus.Failed;
                }
                finally
                {
                    FinalizeTest();
                }
            }
            if (Observer != null)
                Observer.TestCompleted(Status);
            return Status;
        }

        protected abstract TestStatus DoExecuteTest(TestStatus resultFromPrevious);

        public virtual void FinalizeTest() { }
    }

    /// <summary>
    /// Runs its tests in the order they were added, handing each one the result of the one
    /// before; its own result is that of the last test.
    /// </summary>
    internal class ConnectionTestComposite : ConnectionTest
    {
        private readonly List<ConnectionTest> _tests = new List<ConnectionTest>();

        public ConnectionTestComposite(DataStorage.ConnectionInfo connectionInfo, TestDirector testDirector)
            : base(connectionInfo, testDirector) { }

        public override string TestDescription { get { return ""; } }

        public void AddTest(ConnectionTest test)
        {
            _tests.Add(test);
        }

        protected override TestStatus DoExecuteTest(TestStatus resultFromPrevious)
        {
            TestStatus result = resultFromPrevious;
            foreach (ConnectionTest test in _tests)
                result = test.ExecuteTest(result);
            return result;
        }
    }

    /// <summary>
    /// Knows every leaf test of one run, in the order they registered, and whether the run was
    /// cancelled.
    /// </summary>
    internal class TestDirector
    {
        private readonly List<ConnectionTest> _testCases = new List<ConnectionTest>();

        public IList<ConnectionTest> TestCases { get { return _testCases; } }

        public bool Cancelled { get; private set; }

        public void RegisterTestCase(ConnectionTest test)
        {
            _testCases.Add(test);
        }

        public void Cancel()
        {
            Cancelled = true;
        }
    }
}
