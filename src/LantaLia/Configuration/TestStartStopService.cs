using System;
using System.ServiceProcess;

using VideoOS.Analytics.Config;

namespace LantaLia.Configuration
{
    class TestStartStopService : ConnectionTest
    {
        /// <summary>
        /// Gets the description of the ConnectionTest.
        /// </summary>
        /// <value>Description of the ConnectionTest.</value>
        public override string TestDescription
        {
            get
            {
                return Properties.Resources.TestStartStopService;
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="TestStartStopService"/> class.
        /// </summary>
        /// <param name="connectionInfo">The connection info.</param>
        /// <param name="testDirector">The test director.</param>
        public TestStartStopService(DataStorage.ConnectionInfo connectionInfo, TestDirector testDirector)
            : base(connectionInfo, testDirector)
        {
            testDirector.RegisterTestCase(this);
        }

        /// <summary>
        /// Executes the connection test, seeing if the service can be started and stopped.
        /// </summary>
        /// <param name="resultFromPrevious">The test status from previous connection test.</param>
        /// <returns>The status for this connection test.</returns>
        protected override TestStatus DoExecuteTest(TestStatus resultFromPrevious)
        {
            // The result status of this connection test.
            TestStatus status = TestStatus.Succeeded;

            ServiceStatus serStatus = ServiceControl.GetServiceStatus(ConfToolGlobals.ServiceName, 5);
            // Error also covers a service name that cannot be found, since GetServiceStatus turns
            // that into Error.
            if (serStatus == ServiceStatus.Error || serStatus == ServiceStatus.NotFound)
            {
                _errorDescription = Properties.Resources.TestStartStopServiceFailed;
                return TestStatus.Failed;
            }

            ServiceController ctrl = null;
            try
            {
                // Connect to the service
                ctrl = new ServiceController(ConfToolGlobals.ServiceName);
                if (ctrl != null)
                {
                    // Start throws if the service is already running, so that case ends in the
                    // catch below and fails the test.
                    ctrl.Start();

                    // Wait until the service is running            		
                    ctrl.WaitForStatus(ServiceControllerStatus.Running,
                                       new TimeSpan(0, 0, 5));

                    // Now get the status
                    if (ctrl.Status != ServiceControllerStatus.Running)
                    {
                        _errorDescription = Properties.Resources.TestStartStopServiceFailed;
                        status = TestStatus.Failed;
                    }
                    else
                    {
                        // Stop the service
                        ctrl.Stop();
                        // A WaitForStatus timeout throws and lands in the catch below, so the
                        // explicit status check only matters when the wait returns.
                        ctrl.WaitForStatus(ServiceControllerStatus.Stopped,
                                           new TimeSpan(0, 0, 20));     // NetTcpActivator is very slow when it closes
                                                                        // xprot comm module

                        // Now get the status
                        if (ctrl.Status != ServiceControllerStatus.Stopped)
                        {
                            _errorDescription = Properties.Resources.TestStartStopServiceFailed;
                            status = TestStatus.Failed;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // The exception message becomes the error description, with the local machine "."
                // shown in readable form.
                _errorDescription = ex.Message.Replace("computer '.'", Properties.Resources.LocalComputer);
                status = TestStatus.Failed;
            }
            finally
            {
                if (ctrl != null)
                {
                    ctrl.Close();
                }
            }

            return status;
        }
    }
}
