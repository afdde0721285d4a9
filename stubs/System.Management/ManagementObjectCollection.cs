// Stand-in for a Windows host: the result of a WMI request (System.Management, which Mono does
// not implement), enumerated by LantaLia as ManagementObject.

using System.Collections;
using System.Collections.Generic;

namespace System.Management
{
    /// <summary>
    /// The instances a WMI request gave, in the order it gave them.
    /// </summary>
    public class ManagementObjectCollection : IEnumerable, IDisposable
    {
        private readonly List<ManagementObject> _objects;

        internal ManagementObjectCollection(IEnumerable<ManagementObject> objects)
        {
            _objects = new List<ManagementObject>(objects);
        }

        /// <summary>
        /// Enumerates the instances.
        /// </summary>
        public IEnumerator GetEnumerator()
        {
            return _objects.GetEnumerator();
        }

        /// <summary>
        /// Nothing to release: the instances are held in memory.
        /// </summary>
        public void Dispose() { }
    }
}
