/*
 * Listens on the configured Transact source port for about 15 seconds, waiting for the Transact
 * service to connect. When it connects, sends one sample transaction as XML stamped with the
 * current time and ended by a zero byte. Skipped after a failed or skipped previous test.
 * DoExecuteTest closes the client and listener itself. FinalizeTest does the same, and its null
 * checks let it run whether or not the test got that far.
 */
using System;
using System.Net.Sockets;

namespace LantaLia.Configuration
{
    internal class TestTransactSendData : ConnectionTest
    {
        /// <summary>
        /// Kept in fields so FinalizeTest can release them even if DoExecuteTest throws partway.
        /// </summary>
        TcpClient _client;
        TcpListener _listener;
        /// <summary>
        /// {0} is replaced by the timestamp in DoExecuteTest; every other value is sent unchanged.
        /// </summary>
        const string _data = @"<Transaction>
<Timestamp>{0}</Timestamp>
<AnalyticsServerAddr>10.10.10.180:5050</AnalyticsServerAddr>
<AnalyticsServerID>097f761c-0749-469a-8a92-06b262b47de0</AnalyticsServerID>
<AnalyticsData>
  <ConnectionName>Test</ConnectionName>
  <AnalyticsType>RenbedorLPR</AnalyticsType>
  <Text>TEST LPR</Text>
  <SourceServerID>380C4B2F-BEF6-4992-8C97-21F75C0727CA</SourceServerID>
  <SourceID>769C0EC8-1F8F-41A4-AA3A-DEFD2EF87A04</SourceID>
  <RuleConfidence>999</RuleConfidence>
  <Specifics>
    <LicensePlateSpecific>
      <Name>TEST LPR</Name>
      <Nationality>TEST</Nationality>
    </LicensePlateSpecific>
  </Specifics>
</AnalyticsData>
</Transaction>";
        public override string TestDescription { get { return Properties.Resources.TestTransactSendData; } }

        public TestTransactSendData(DataStorage.ConnectionInfo connectionInfo, TestDirector testDirector) 
                                        : base(connectionInfo, testDirector) {
            testDirector.RegisterTestCase(this);
        }

        public override void FinalizeTest()
        {
            if (_listener != null)
            {
                _listener.Stop();
            }
            if (_client != null)
            {
                _client.Close();
            }
        }

        protected override TestStatus DoExecuteTest(TestStatus resultFromPrevious)
        {
            TestStatus testStatus = TestStatus.Succeeded;
            bool accepted = false;

            if (resultFromPrevious == TestStatus.Failed || resultFromPrevious == TestStatus.Skipped)
            {
                return TestStatus.Skipped;
            }
            // Throws if the configured port is not a number.
            int port = Int32.Parse(_connectionInfo.TransactSource.Port);

            // The int constructor listens on all local addresses.
            _listener = new TcpListener(port);
            _listener.Start();
            // Polls Pending once a second instead of calling the blocking accept, so the test
            // gives up after 15 attempts, roughly 15 seconds.
            for (int i = 0; i < 15; i++)
            {
                if (_listener.Pending())
                {
                    _client = _listener.AcceptTcpClient();
                    accepted = true;
                    break;
                }
                System.Threading.Thread.Sleep(1000);
            }
            if (accepted == false)
            {
                testStatus = TestStatus.Failed;
                _errorDescription = Properties.Resources.TestTransactSendDataFailed;
            }
            else
            {
                var data = string.Format(_data, DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss.fffzzz"));
                // Each character is cast to one byte, so only characters below 256 arrive intact;
                // the extra trailing zero byte ends the message.
                var sendData = new byte[data.Length + 1];
                int i;
                for (i = 0; i < data.Length; i++)
                    sendData[i] = (byte)data[i];
                sendData[data.Length] = 0;
                var bytesSent = _client.Client.Send(sendData);
                // Succeeds only if every byte, the text length plus the terminator, was sent.
                testStatus = bytesSent == data.Length + 1 ? TestStatus.Succeeded : TestStatus.Failed;
            }

            if (_client != null)
            {
                _client.Close();
            }
            _listener.Stop();
            return testStatus;
        }
    }
}
