// Stand-in for a Windows host: the exception the Windows service controller throws when
// WaitForStatus runs out of time, part of the System.ServiceProcess stand-in.

namespace System.ServiceProcess
{
    /// <summary>
    /// Thrown by <see cref="ServiceController.WaitForStatus(ServiceControllerStatus, TimeSpan)"/>
    /// when the service does not reach the state in time. Like the framework's, it is a
    /// SystemException and not a System.TimeoutException.
    /// </summary>
    public class TimeoutException : SystemException
    {
        public TimeoutException()
            : base()
        {
        }

        public TimeoutException(string message)
            : base(message)
        {
        }

        public TimeoutException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
