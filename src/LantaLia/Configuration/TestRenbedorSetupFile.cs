using System;

using VideoOS.Analytics.Config;

namespace LantaLia.Configuration
{
    class TestRenbedorSetupFile : ConnectionTest
    {
        /// <summary>
        /// Gets the description of the ConnectionTest.
        /// </summary>
        /// <value>Description of the ConnectionTest.</value>
        public override string TestDescription
        {
            get
            {
                return Properties.Resources.TestRenbedorSetupFile;
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="TestRenbedorSetupFile"/> class.
        /// </summary>
        /// <param name="connectionInfo">The connection info.</param>
        /// <param name="testDirector">The test director.</param>
        public TestRenbedorSetupFile(DataStorage.ConnectionInfo connectionInfo, TestDirector testDirector)
            : base(connectionInfo, testDirector)
        {
            testDirector.RegisterTestCase(this);
        }

        /// <summary>
        /// Executes the connection test, checking that the setup file for the connection exists.
        /// </summary>
        /// <param name="resultFromPrevious">The test status from previous connection test.</param>
        /// <returns>The status for this connection test.</returns>
        protected override TestStatus DoExecuteTest(TestStatus resultFromPrevious)
        {
            // The result status of this connection test.
            TestStatus status = TestStatus.Succeeded;

            // The setup file is expected as <connection name>.txt in the configuration folder,
            // with spaces in the name turned into underscores, e.g. "Gate 1" becomes Gate_1.txt.
            string filePath = ConfToolGlobals.ConfigurationPath;

            string name = _connectionInfo.Name;
            name = name.Replace(" ", "_");

            string fullName = System.IO.Path.Combine(filePath, name + ".txt");

            // Check if file exist
            if (System.IO.File.Exists(fullName) == false)
            {
                // The error text names the file without its folder.
                _errorDescription = String.Format(Properties.Resources.TestRenbedorSetupFileFailed, name + ".txt");
                status = TestStatus.Failed;
            }
            return status;
        }
    }
}
