using System.Collections.Concurrent;
using System.Linq;

namespace PELVOVAN.Internal.Core
{
    /// <summary>
    /// This class allows for global queuing and handling of events that the device generates (such as from an input stream).
    /// </summary>
    static class SerializedEventsQueue
    {
        /// <summary>
        /// Process-wide value shared by all callers; plain read and write with no locking.
        /// </summary>
        private static int m_Instance = 0;

        /// <summary>
        /// One queue for the whole process; ConcurrentQueue lets producer and consumer threads
        /// enqueue and dequeue without extra locking.
        /// </summary>
        private static readonly ConcurrentQueue<DeviceControlEvent> m_Events = new ConcurrentQueue<DeviceControlEvent>();

        public static int Instance
        {
            get { return SerializedEventsQueue.m_Instance; }
            set { SerializedEventsQueue.m_Instance = value; }
        }

        public static ConcurrentQueue<DeviceControlEvent> Events
        {
            get { return SerializedEventsQueue.m_Events; } 
        }  
    }
}
