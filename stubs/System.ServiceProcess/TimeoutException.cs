// Stand-in for a Windows host: the exception the Windows service controller throws when
// WaitForStatus runs out of time, part of the System.ServiceProcess stand-in.

namespace System.ServiceProcess
{
    /// <summary>
    /// Like the framework's, a SystemException and not a System.TimeoutException.
    /// </summary>
    public class TimeoutException : SystemException
    {
        public TimeoutException(string message) : base(message) { }
    }
}
