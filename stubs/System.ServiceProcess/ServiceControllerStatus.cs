// Stand-in for a Windows host: the state of a service in the Windows service manager, part of the
// System.ServiceProcess stand-in (see ServiceController.cs for how services are recorded).

namespace System.ServiceProcess
{
    /// <summary>
    /// The state of a service; names and values are those of the framework's enum, and they are
    /// the words written in a service entry (see <see cref="ServiceController"/>).
    /// </summary>
    public enum ServiceControllerStatus
    {
        Stopped = 1,
        StartPending = 2,
        StopPending = 3,
        Running = 4,
        ContinuePending = 5,
        PausePending = 6,
        Paused = 7
    }
}
