// Stand-in for a Windows host: the Windows service manager, as seen through the framework's
// System.ServiceProcess.ServiceController, which Mono does not implement. LantaLia reads, starts
// and stops its LPR server service with it (ServiceControl.cs, MainForm.UpdateServiceStatusThread,
// TestStartStopService.cs).
//
// The services of this machine are files in the folder named by the environment variable
// LANTALIA_SERVICES:
//   - a service is installed when the folder holds a file named after it (the service name);
//     names starting with '.' are not services (the stand-in writes its temporary files so);
//   - the file's first line is the service's state, one of the ServiceControllerStatus names
//     (Stopped, StartPending, StopPending, Running, ContinuePending, PausePending, Paused);
//   - an optional second line is the display name (the service name when it is missing or blank);
//     further lines are kept as they are.
// Example: a file "LprServer" holding "Stopped\nFabrikam LPR Server\n".
// Start writes Running and Stop writes Stopped (the rest of the file is kept); Status reads the
// file on every call, so another program may change the state (say, to StartPending and later
// Running) while a WaitForStatus polls it. With the variable unset, or the folder missing, no
// service is installed: GetServices gives none, and a controller throws InvalidOperationException
// ("Service <name> was not found on computer '.'.") on use, as the framework does.

using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Threading;

namespace System.ServiceProcess
{
    /// <summary>
    /// Controls a service recorded in the LANTALIA_SERVICES folder (see the file header): reads its
    /// state and display name, starts and stops it, and waits for a state. The service is looked up
    /// by service name (ignoring case) or, failing that, by display name, like the framework's.
    /// </summary>
    public class ServiceController
    {
        private const string ServicesVariable = "LANTALIA_SERVICES";
        private const string MachineName = ".";
        private const int PollMilliseconds = 250;

        // Framework message texts.
        private const string NoServiceText = "Service {0} was not found on computer '{1}'.";
        private const string CannotStartText = "Cannot start service {0} on computer '{1}'.";
        private const string CannotStopText = "Cannot stop {0} service on computer '{1}'.";
        private const string TimeoutText = "Time out has expired and the operation has not been completed.";

        // Windows error codes and texts given as the inner exception, as the framework does.
        private const int ErrorServiceAlreadyRunning = 1056;
        private const int ErrorServiceDoesNotExist = 1060;
        private const int ErrorServiceCannotAcceptControl = 1061;
        private const int ErrorServiceNotActive = 1062;

        private readonly string _requestedName;

        // The name of the entry the requested name resolved to; null until it is looked up.
        private string _entryName;

        /// <summary>
        /// Creates a controller for a service on this machine; the service is looked up when it is
        /// first used, not here.
        /// </summary>
        /// <param name="name">The service name or the display name.</param>
        public ServiceController(string name)
        {
            if (string.IsNullOrEmpty(name))
            {
                throw new ArgumentException(string.Format("Invalid value '{0}' for parameter '{1}'.", name, "name"));
            }

            _requestedName = name;
        }

        private ServiceController(string name, string entryName)
        {
            _requestedName = name;
            _entryName = entryName;
        }

        /// <summary>
        /// Gets the service name of the entry (as the entry spells it).
        /// </summary>
        public string ServiceName
        {
            get
            {
                return ReadEntry().Name;
            }
        }

        /// <summary>
        /// Gets the display name: the entry's second line, or the service name.
        /// </summary>
        public string DisplayName
        {
            get
            {
                return ReadEntry().DisplayName;
            }
        }

        /// <summary>
        /// Gets the state recorded in the entry, read afresh on every call.
        /// </summary>
        public ServiceControllerStatus Status
        {
            get
            {
                return ReadEntry().State;
            }
        }

        /// <summary>
        /// Lists the services recorded in the LANTALIA_SERVICES folder, ordered by name; none when
        /// the variable is unset or the folder missing.
        /// </summary>
        public static ServiceController[] GetServices()
        {
            string folder = GetFolder();

            if (folder == null || !Directory.Exists(folder))
            {
                return new ServiceController[0];
            }

            string[] names = ListEntryNames(folder);
            Array.Sort(names, StringComparer.OrdinalIgnoreCase);

            ServiceController[] services = new ServiceController[names.Length];
            for (int i = 0; i < names.Length; i++)
            {
                services[i] = new ServiceController(names[i], names[i]);
            }

            return services;
        }

        /// <summary>
        /// Starts a stopped service: its state becomes Running. Throws InvalidOperationException
        /// when the service is in any other state, or not installed.
        /// </summary>
        public void Start()
        {
            Entry entry = ReadEntry();

            if (entry.State != ServiceControllerStatus.Stopped)
            {
                throw new InvalidOperationException(
                    string.Format(CannotStartText, entry.Name, MachineName),
                    new Win32Exception(ErrorServiceAlreadyRunning, "An instance of the service is already running."));
            }

            WriteState(entry, ServiceControllerStatus.Running);
        }

        /// <summary>
        /// Stops a service: its state becomes Stopped. Throws InvalidOperationException when the
        /// service is already stopped, is starting or stopping, or is not installed.
        /// </summary>
        public void Stop()
        {
            Entry entry = ReadEntry();

            if (entry.State == ServiceControllerStatus.Stopped)
            {
                throw new InvalidOperationException(
                    string.Format(CannotStopText, entry.Name, MachineName),
                    new Win32Exception(ErrorServiceNotActive, "The service has not been started."));
            }

            if (entry.State == ServiceControllerStatus.StartPending || entry.State == ServiceControllerStatus.StopPending)
            {
                throw new InvalidOperationException(
                    string.Format(CannotStopText, entry.Name, MachineName),
                    new Win32Exception(ErrorServiceCannotAcceptControl, "The service cannot accept control messages at this time."));
            }

            WriteState(entry, ServiceControllerStatus.Stopped);
        }

        /// <summary>
        /// Waits, with no time limit, until the service is in the given state.
        /// </summary>
        public void WaitForStatus(ServiceControllerStatus desiredStatus)
        {
            WaitForStatus(desiredStatus, TimeSpan.MaxValue);
        }

        /// <summary>
        /// Reads the state every 250 ms until it is the given one; throws
        /// <see cref="TimeoutException"/> when the time passes first.
        /// </summary>
        public void WaitForStatus(ServiceControllerStatus desiredStatus, TimeSpan timeout)
        {
            if (!Enum.IsDefined(typeof(ServiceControllerStatus), desiredStatus))
            {
                throw new InvalidEnumArgumentException("desiredStatus", (int)desiredStatus, typeof(ServiceControllerStatus));
            }

            Stopwatch watch = Stopwatch.StartNew();

            while (Status != desiredStatus)
            {
                if (watch.Elapsed > timeout)
                {
                    throw new TimeoutException(TimeoutText);
                }

                Thread.Sleep(PollMilliseconds);
            }
        }

        /// <summary>
        /// Disconnects the controller from its service; a later use looks the service up again.
        /// </summary>
        public void Close()
        {
            _entryName = null;
        }

        private static string GetFolder()
        {
            string folder = Environment.GetEnvironmentVariable(ServicesVariable);
            return string.IsNullOrEmpty(folder) ? null : folder;
        }

        private static bool IsEntryName(string name)
        {
            return !string.IsNullOrEmpty(name)
                && name[0] != '.'
                && name.IndexOf('\\') < 0
                && name.IndexOfAny(Path.GetInvalidFileNameChars()) < 0;
        }

        private static string[] ListEntryNames(string folder)
        {
            string[] paths = Directory.GetFiles(folder);
            string[] names = new string[paths.Length];
            int count = 0;

            foreach (string path in paths)
            {
                string name = Path.GetFileName(path);
                if (IsEntryName(name))
                {
                    names[count++] = name;
                }
            }

            Array.Resize(ref names, count);
            return names;
        }

        private InvalidOperationException NotFound(string reason)
        {
            string inner = "The specified service does not exist as an installed service.";
            if (reason != null)
            {
                inner += " (" + reason + ")";
            }

            return new InvalidOperationException(
                string.Format(NoServiceText, _requestedName, MachineName),
                new Win32Exception(ErrorServiceDoesNotExist, inner));
        }

        /// <summary>
        /// Finds the entry of the service: the remembered one, else a file named as asked
        /// (ignoring case), else a file whose display name is as asked.
        /// </summary>
        private string ResolvePath(string folder)
        {
            if (_entryName != null)
            {
                string known = Path.Combine(folder, _entryName);
                if (File.Exists(known))
                {
                    return known;
                }

                _entryName = null;
            }

            if (!IsEntryName(_requestedName))
            {
                return null;
            }

            string[] names = ListEntryNames(folder);

            foreach (string name in names)
            {
                if (string.Equals(name, _requestedName, StringComparison.Ordinal))
                {
                    _entryName = name;
                    return Path.Combine(folder, name);
                }
            }

            foreach (string name in names)
            {
                if (string.Equals(name, _requestedName, StringComparison.OrdinalIgnoreCase))
                {
                    _entryName = name;
                    return Path.Combine(folder, name);
                }
            }

            foreach (string name in names)
            {
                Entry entry = TryParse(Path.Combine(folder, name), name);
                if (entry != null && string.Equals(entry.DisplayName, _requestedName, StringComparison.OrdinalIgnoreCase))
                {
                    _entryName = name;
                    return entry.Path;
                }
            }

            return null;
        }

        private Entry ReadEntry()
        {
            string folder = GetFolder();
            if (folder == null)
            {
                throw NotFound(ServicesVariable + " is not set");
            }

            if (!Directory.Exists(folder))
            {
                throw NotFound(ServicesVariable + " folder " + folder + " does not exist");
            }

            string path = ResolvePath(folder);
            if (path == null)
            {
                throw NotFound(null);
            }

            string text;
            try
            {
                text = File.ReadAllText(path);
            }
            catch (FileNotFoundException)
            {
                _entryName = null;
                throw NotFound(null);
            }

            return Parse(path, Path.GetFileName(path), text);
        }

        private static Entry TryParse(string path, string name)
        {
            try
            {
                return Parse(path, name, File.ReadAllText(path));
            }
            catch (IOException)
            {
                return null;
            }
            catch (UnauthorizedAccessException)
            {
                return null;
            }
            catch (InvalidOperationException)
            {
                return null;
            }
        }

        private static Entry Parse(string path, string name, string text)
        {
            int lineEnd = text.IndexOf('\n');
            string stateLine = (lineEnd < 0 ? text : text.Substring(0, lineEnd)).Trim();
            string rest = lineEnd < 0 ? string.Empty : text.Substring(lineEnd);

            ServiceControllerStatus state;
            if (!Enum.TryParse(stateLine, true, out state) || !Enum.IsDefined(typeof(ServiceControllerStatus), state))
            {
                throw new InvalidOperationException(string.Format(
                    "The entry {0} of service {1} holds '{2}' where a state is expected ({3}).",
                    path, name, stateLine, string.Join(", ", Enum.GetNames(typeof(ServiceControllerStatus)))));
            }

            string displayName = name;
            if (rest.Length > 0)
            {
                int secondEnd = rest.IndexOf('\n', 1);
                string secondLine = (secondEnd < 0 ? rest.Substring(1) : rest.Substring(1, secondEnd - 1)).Trim();
                if (secondLine.Length > 0)
                {
                    displayName = secondLine;
                }
            }

            Entry entry = new Entry();
            entry.Path = path;
            entry.Name = name;
            entry.State = state;
            entry.DisplayName = displayName;
            entry.Rest = rest;
            return entry;
        }

        /// <summary>
        /// Rewrites the entry's first line with the new state, keeping the rest of the file; the
        /// new text is written aside and moved over the entry, so a reader never sees half a file.
        /// </summary>
        private void WriteState(Entry entry, ServiceControllerStatus state)
        {
            string folder = Path.GetDirectoryName(entry.Path);
            string temporary = Path.Combine(folder, "." + entry.Name + "." + Guid.NewGuid().ToString("N") + ".tmp");

            try
            {
                File.WriteAllText(temporary, state.ToString() + entry.Rest, new UTF8Encoding(false));
                File.Replace(temporary, entry.Path, null);
            }
            catch (FileNotFoundException)
            {
                // The entry went away between reading and writing: the service was uninstalled.
                _entryName = null;
                throw NotFound(null);
            }
            finally
            {
                if (File.Exists(temporary))
                {
                    File.Delete(temporary);
                }
            }
        }

        /// <summary>
        /// One service entry as read from its file.
        /// </summary>
        private sealed class Entry
        {
            public string Path;
            public string Name;
            public ServiceControllerStatus State;
            public string DisplayName;
            public string Rest;
        }
    }
}
