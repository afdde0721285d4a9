/*
 * Builds the Transact tests in order: connection, provider, then send data; the later two skip
 * themselves when given a failed or skipped previous result.
 */
namespace LantaLia.Configuration
{
    internal class TransactTests : ConnectionTestComposite
    {
        public TransactTests(DataStorage.ConnectionInfo connectionInfo, TestDirector testDirector) 
                            : base(connectionInfo, null)
        {
            AddTest(new TestTransactConnection(connectionInfo, testDirector));
            AddTest(new TestTransactProvider(connectionInfo, testDirector));
            AddTest(new TestTransactSendData(connectionInfo, testDirector));
        }
    }
}
