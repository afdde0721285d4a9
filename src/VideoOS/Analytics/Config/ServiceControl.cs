using System;

using System.ServiceProcess;
using System.Diagnostics;
using System.Threading;
using System.Windows.Forms;
using System.Management;

using Properties = LantaLia.Configuration.Properties;

namespace VideoOS.Analytics.Config
{
    public class ServiceControl
    {
        /// <summary>
        /// Get the status of a service.
        /// </summary>
        /// <param name="serviceName">The name of the service</param>
        /// <param name="maxTime">Max time to wait</param>
        /// <returns>The service status</returns>
        public static ServiceStatus GetServiceStatus(string serviceName, int maxTime)
        {
            ServiceStatus status = ServiceStatus.Error;
            ServiceController ctrl = null;

            try
            {
                ctrl = new ServiceController(serviceName);

                // Polls once a second, so maxTime is roughly the wait in seconds; zero or less
                // skips the loop and returns Error without reading the status.
                for (int i = 0; i < maxTime; i++)
                {
                    ServiceControllerStatus st = ctrl.Status;

                    if (st == ServiceControllerStatus.Stopped)
                    {
                        status = ServiceStatus.Stopped;
                        break;
                    }
                    else if (st == ServiceControllerStatus.Running)
                    {
                        status = ServiceStatus.Running;
                        break;
                    }

                    // Pending states such as StartPending or StopPending keep polling; only
                    // Stopped or Running end the loop early. The controller keeps the status it
                    // read until it is refreshed.
                    Thread.Sleep(1000);
                    ctrl.Refresh();
                }
            }
            catch (Exception ex)
            {
                // Any failure, including a service name that does not exist, is reported as Error
                // rather than thrown.
                Trace.WriteLine(ex.ToString());
                status = ServiceStatus.Error;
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

        /// <summary>
        /// Get the status of a service.
        /// </summary>
        /// <param name="serviceName">The name of the service</param>
        /// <returns>The service status</returns>
        public static ServiceStatus GetServiceStatus(string serviceName)
        {
            // Uses the default of 20 polls, so a service stuck in a pending state can block the
            // caller for about 20 seconds.
            return GetServiceStatus(serviceName, _defaultWaitForStatus);
        }

        /// <summary>
        /// Start a service.
        /// </summary>
        /// <param name="serviceName">The name of the service</param>
        /// <returns>Service status</returns>
        public static ServiceStatus StartService(string serviceName)
        {
            ServiceController ctrl = null;

            // Check the status before starting
            ServiceStatus status = GetServiceStatus(serviceName);

            // A running service is left alone and Running is returned without showing any message.
            if (status != ServiceStatus.Running)
            {
                try
                {
                    ctrl = new ServiceController(serviceName);

                    // Start the service
                    ctrl.Start();

                    // Wait until the service is running            		
                    ctrl.WaitForStatus(ServiceControllerStatus.Running, new TimeSpan(0, 0, 30));
                    // The controller is closed and nulled before the status check, so the finally
                    // block does not close it a second time.
                    ctrl.Close();
                    ctrl = null;

                    // Now get the status
                    status = GetServiceStatus(serviceName);

                    if (status != ServiceStatus.Running)
                    {
                        // The status is read again with a fresh controller rather than trusted
                        // from WaitForStatus.
                        MessageBox.Show(Properties.Resources.FailedToStartService + " " + serviceName,
                                        Properties.Resources.ServiceDlgCaption,
                                        MessageBoxButtons.OK,
                                        MessageBoxIcon.Warning);
                    }
                }
                catch (Exception ex)
                {
                    // Replaces the local machine name "." in the framework message with a readable
                    // local computer text.
                    string msg = ex.Message.Replace("computer '.'", Properties.Resources.LocalComputer);

                    MessageBox.Show(Properties.Resources.FailedToStartService + " " + serviceName + "\n\n" + msg,
                                    Properties.Resources.ServiceDlgCaption,
                                    MessageBoxButtons.OK,
                                    MessageBoxIcon.Warning);

                    // Failures are shown to the user here; callers only see Error and get no
                    // exception.
                    status = ServiceStatus.Error;
                }
                finally
                {
                    if (ctrl != null)
                    {
                        ctrl.Close();
                    }
                }
            }

            return status;
        }

        /// <summary>
        /// Stop a service.
        /// </summary>
        /// <param name="serviceName">The name of the service</param>
        /// <returns>Service status</returns>
        public static ServiceStatus StopService(string serviceName)
        {
            ServiceController ctrl = null;

            // Check the status before stopping
            ServiceStatus status = GetServiceStatus(serviceName);

            // An already stopped service is left alone; any other state, including Error, still
            // attempts a stop.
            if (status != ServiceStatus.Stopped)
            {
                try
                {
                    ctrl = new ServiceController(serviceName);

                    // Stop the service
                    ctrl.Stop();

                    try
                    {
                        // Wait until the service is stopped            		
                        ctrl.WaitForStatus(ServiceControllerStatus.Stopped,
                                           new TimeSpan(0, 0, 30));
                    }
                    catch (System.ServiceProcess.TimeoutException)
                    {
                        /*
                         * This is needed since the NetTcpActivator service process
                         * will take time to shut down. This kills the process if 
                         * it is not shut down by itself.
                         * 
                         * It will wait 30 seconds anyway before killing it, to allow
                         * the process to complete the termination.
                         */
                        KillService(serviceName);
                    }

                    // Reached after either a normal stop or a kill, so the status below decides
                    // success in both cases.
                    ctrl.Close();
                    ctrl = null;

                    // Since the service may be a local system process we will 
                    // not be able to determine its exist yet, even though it may
                    // be terminated. Therefor we wait for 1/10th a second to be
                    // able to see if it stopped.
                    Thread.Sleep(100);

                    // Now get the status
                    status = GetServiceStatus(serviceName);

                    if (status != ServiceStatus.Stopped)
                    {
                        MessageBox.Show(Properties.Resources.FailedToStopService + " " + serviceName,
                                        Properties.Resources.ServiceDlgCaption,
                                        MessageBoxButtons.OK,
                                        MessageBoxIcon.Warning);
                    }
                }
                catch (Exception ex)
                {
                    string msg = ex.Message.Replace("computer '.'", Properties.Resources.LocalComputer);

                    MessageBox.Show(Properties.Resources.FailedToStopService + " " + serviceName + "\n\n" + msg,
                                    Properties.Resources.ServiceDlgCaption,
                                    MessageBoxButtons.OK,
                                    MessageBoxIcon.Warning);

                    status = ServiceStatus.Error;
                }
                finally
                {
                    if (ctrl != null)
                    {
                        ctrl.Close();
                    }
                }
            }

            return status;
        }

        /// <summary>
        /// Stop and then start a service.
        /// </summary>
        /// <param name="serviceName">The name of the service</param>
        /// <returns>Service status</returns>
        public static bool RestartService(string serviceName)
        {
            // The stop result is ignored, so a failed stop still goes on to a start attempt.
            bool restartOk = true;

            // Stop the service
            StopService(serviceName);

            // Start the service
            ServiceStatus status = StartService(serviceName);

            // Only a final Running status counts as success; the message boxes from both steps may
            // already have been shown.
            restartOk = (status == ServiceStatus.Running);

            return restartOk;
        }

        /// <summary>
        /// Check if a service exists.
        /// </summary>
        /// <param name="name">The name of the service</param>
        /// <returns>if exists return true, else false.</returns>
        public static bool ServiceExists(string name)
        {
            bool exists = false;
            ServiceController[] list = ServiceController.GetServices();
            // Comparison is case-insensitive and matches either the service name or the display
            // name.
            name = name.ToUpper();

            for (int i = 0; i < list.Length; i++)
            {
                ServiceController s = list[i];
                string sn = s.ServiceName.ToUpper();
                string dn = s.DisplayName.ToUpper();
                if ((sn == name) || (dn == name))
                {
                    exists = true;
                    break;
                }
            }
            foreach (ServiceController service in list)
                service.Close();

            return exists;
        }

        /// <summary>
        /// Wait for a service.
        /// </summary>
        /// <param name="name">The name of the service</param>
        /// <param name="status">The status to wait for</param>
        /// <param name="timeOut">TimeOut in second</param>
        /// <returns>if failed return false, else true.</returns>
        public static bool WaitForService(string name, ServiceStatus status, int timeOut)
        {
            bool result = true;

            try
            {
                ServiceControllerStatus statusEnum;

                switch (status)
                {
                    case ServiceStatus.Running:
                        statusEnum = ServiceControllerStatus.Running;
                        break;
                    case ServiceStatus.Stopped:
                        statusEnum = ServiceControllerStatus.Stopped;
                        break;
                    default:
                        // Thrown inside the outer try, so an unsupported status returns false
                        // instead of propagating.
                        throw new System.ArgumentException("Only 'Stopped' and 'Running' are valid arguments", "status");
                }

                ServiceController sc = new ServiceController(name);

                try
                {
                    // Zero or a negative timeout waits with no limit, which is what both wrappers
                    // below use.
                    if (timeOut <= 0)
                    {
                        sc.WaitForStatus(statusEnum);
                    }
                    else
                    {
                        // One second is 10,000,000 ticks, so a timeout of 30 becomes 300,000,000
                        // ticks; the cast to long keeps large values from overflowing int.
                        TimeSpan timeout = new TimeSpan((long)timeOut * 10000000);
                        sc.WaitForStatus(statusEnum, timeout);
                    }
                }
                catch (Exception)
                {
                    // A timeout or any controller error is reported only as false.
                    result = false;
                }
                finally
                {
                    sc.Close();
                }
            }
            catch (Exception)
            {
                result = false;
            }

            return result;
        }

        /// <summary>
        /// Wait for a service to run.
        /// </summary>
        /// <param name="name">The name of the service</param>
        /// <returns>if failed return false, else true.</returns>
        public static bool WaitForServiceToRun(string name)
        {
            return WaitForService(name, ServiceStatus.Running, 0);
        }

        /// <summary>
        /// Wait for a service to stopo run.
        /// </summary>
        /// <param name="name">The name of the service</param>
        /// <returns>if failed return false, else true.</returns>
        public static bool WaitForServiceToStop(string name)
        {
            return WaitForService(name, ServiceStatus.Stopped, 0);
        }

        /// <summary>
        /// Private constructor so the class is used only through its static members.
        /// </summary>
        private ServiceControl() { }

        private static void KillService(string serviceName)
        {
            // Backslashes and single quotes are escaped so the name stays inside the quoted WQL
            // string literal.
            string safeName = serviceName.Replace("\\", "\\\\").Replace("'", "\\'");
            string queryString = String.Format("SELECT ProcessId FROM Win32_Service WHERE Name='{0}'", safeName);
            using (ManagementObjectSearcher search = new ManagementObjectSearcher(queryString))
            using (ManagementObjectCollection objects = search.Get())
            foreach (ManagementObject obj in objects)
            using (obj)
            {
                try
                {
                    // A process that has already exited, or a ProcessId of 0 for a stopped
                    // service, ends in one of the ignored exceptions below.
                    UInt32 pid = (UInt32)obj["ProcessId"];
                    using (Process p = Process.GetProcessById((int)pid))
                        p.Kill();
                }
                catch (ArgumentException)
                { }
                catch (System.ComponentModel.Win32Exception)
                { }        // On missing privilegies
                catch (System.InvalidOperationException)
                { }
            }
        }

        private static readonly int _defaultWaitForStatus = 20;
    }
}
