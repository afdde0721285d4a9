using System;
using System.Net.Sockets;

namespace LantaLia.Configuration
{
    class TestTransactConnection : ConnectionTest
    {
        private TcpClient _client = null;
        private TcpListener _listener = null;

        /// <summary>
        /// Gets the description of the ConnectionTest.
        /// </summary>
        /// <value>Description of the ConnectionTest.</value>
        public override string TestDescription
        {
            get
            {
                return Properties.Resources.TestTransactConnection;
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="TestTransactConnection"/> class.
        /// </summary>
        /// <param name="connectionInfo">The connection info.</param>
        /// <param name="testDirector">The test director.</param>
        public TestTransactConnection(DataStorage.ConnectionInfo connectionInfo, TestDirector testDirector)
            : base(connectionInfo, testDirector)
        {
            testDirector.RegisterTestCase(this);
        }

        /// <summary>
        /// Finalizes the test
        /// </summary>
        public override void FinalizeTest()
        {
            // Releases the socket and client if DoExecuteTest threw before it could clean up.
            if (_listener != null)
            {
                _listener.Stop();
            }

            if (_client != null)
            {
                _client.Close();
            }
        }

        /// <summary>
        /// Executes the connection test, seeing if we can make a connection to a specific port.
        /// </summary>
        /// <param name="resultFromPrevious">The test status from previous connection test.</param>
        /// <returns>The status for this connection test.</returns>
        protected override TestStatus DoExecuteTest(TestStatus resultFromPrevious)
        {
            // The result status of this connection test.
            TestStatus status = TestStatus.Succeeded;
            bool found = false;
            // Throws if the configured port is not a valid integer.
            int port = int.Parse(_connectionInfo.TransactSource.Port);

            // Make a listening socket on the port specified in the connection info
            _listener = new TcpListener(port);
            _listener.Start();

            // Test for a number of seconds in case system2.exe fails and needs to time out
            for (int i = 0; i < 15; i++)
            {
                if (_listener.Pending())
                {
                    _client = _listener.AcceptTcpClient();
                    found = true;
                    _client.Close();
                    break;
                }

                System.Threading.Thread.Sleep(1000);
            }

            if (found == false)
            {
                status = TestStatus.Failed;
                _errorDescription = String.Format(Properties.Resources.TestTransactConnectionFailed, port);
            }

            // Stops listening here so the port is freed even when FinalizeTest is not called.
            _listener.Stop();
            // Return our status result.
            return status;
        }
    }
}
