// Stand-in for a Windows host: the Windows service manager, as seen through the framework's
// System.ServiceProcess.ServiceController, which Mono does not implement. LantaLia reads, starts
// and stops its LPR server's service with it (ServiceControl.cs, MainForm.UpdateServiceStatusThread,
// TestStartStopService.cs).
//
// The services of this machine are files in the folder named by the environment variable
// LANTALIA_SERVICES: a service is installed when the folder holds a file named after it; the
// file's first line is the service's state (a ServiceControllerStatus name, e.g. Stopped or
// Running) and an optional second line its display name. A service that is not installed, or
// the variable unset, makes a controller throw InvalidOperationException on use, as the
// framework's does.
using System.IO;
using System.Threading;

namespace System.ServiceProcess
{
    /// <summary>
    /// Controls a service recorded in the LANTALIA_SERVICES folder: reads its state, starts and
    /// stops it, and waits for a state.
    /// </summary>
    public class ServiceController
    {
        private const int PollMilliseconds = 250;
        private readonly string _serviceName;

        public ServiceController(string name)
        {
            _serviceName = name;
        }

        public string ServiceName
        {
            get { return _serviceName; }
        }

        public string DisplayName
        {
            get
            {
                string[] lines = ReadEntry();
                return lines.Length > 1 && lines[1].Trim() != "" ? lines[1].Trim() : _serviceName;
            }
        }

        public ServiceControllerStatus Status
        {
            get
            {
                string state = ReadEntry()[0].Trim();
                ServiceControllerStatus status;
                if (!Enum.TryParse(state, true, out status) || !Enum.IsDefined(typeof(ServiceControllerStatus), status))
                    throw new InvalidOperationException(string.Format("Service {0} has the unknown state '{1}'.", _serviceName, state));
                return status;
            }
        }

        /// <summary>
        /// Every service recorded in the folder; none when the variable is unset.
        /// </summary>
        public static ServiceController[] GetServices()
        {
            string folder = Environment.GetEnvironmentVariable("LANTALIA_SERVICES");
            if (string.IsNullOrEmpty(folder) || !Directory.Exists(folder))
                return new ServiceController[0];
            string[] files = Directory.GetFiles(folder);
            ServiceController[] services = new ServiceController[files.Length];
            for (int i = 0; i < files.Length; i++)
                services[i] = new ServiceController(Path.GetFileName(files[i]));
            return services;
        }

        /// <summary>
        /// Starts a stopped service; any other state throws, as a running service does.
        /// </summary>
        public void Start()
        {
            if (Status != ServiceControllerStatus.Stopped)
                throw new InvalidOperationException(string.Format("Cannot start service {0} on computer '.'.", _serviceName));
            WriteState(ServiceControllerStatus.Running);
        }

        /// <summary>
        /// Stops a service; a stopped one throws.
        /// </summary>
        public void Stop()
        {
            if (Status == ServiceControllerStatus.Stopped)
                throw new InvalidOperationException(string.Format("Cannot stop {0} service on computer '.'.", _serviceName));
            WriteState(ServiceControllerStatus.Stopped);
        }

        public void WaitForStatus(ServiceControllerStatus desiredStatus)
        {
            WaitForStatus(desiredStatus, TimeSpan.MaxValue);
        }

        /// <summary>
        /// Reads the state every 250 ms until it is the given one, or throws TimeoutException when
        /// the time passes first.
        /// </summary>
        public void WaitForStatus(ServiceControllerStatus desiredStatus, TimeSpan timeout)
        {
            DateTime start = DateTime.UtcNow;
            while (Status != desiredStatus)
            {
                if (DateTime.UtcNow - start > timeout)
                    throw new TimeoutException("Time out has expired and the operation has not been completed.");
                Thread.Sleep(PollMilliseconds);
            }
        }

        /// <summary>
        /// The state is read from the entry at each use, so there is nothing cached to drop.
        /// </summary>
        public void Refresh() { }

        public void Close() { }

        private string EntryPath
        {
            get
            {
                string folder = Environment.GetEnvironmentVariable("LANTALIA_SERVICES");
                string path = string.IsNullOrEmpty(folder) || _serviceName.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0
                    ? null : Path.Combine(folder, _serviceName);
                if (path == null || !File.Exists(path))
                    throw new InvalidOperationException(string.Format("Service {0} was not found on computer '.'.", _serviceName));
                return path;
            }
        }

        private string[] ReadEntry()
        {
            string[] lines = File.ReadAllLines(EntryPath);
            return lines.Length > 0 ? lines : new[] { "" };
        }

        /// <summary>
        /// Rewrites the first line; the new text is written aside and moved over the entry, so the
        /// status poll never reads half a file.
        /// </summary>
        private void WriteState(ServiceControllerStatus state)
        {
            string path = EntryPath;
            string[] lines = ReadEntry();
            lines[0] = state.ToString();
            string temporary = path + ".tmp";
            File.WriteAllLines(temporary, lines);
            File.Replace(temporary, path, null);
        }
    }
}
