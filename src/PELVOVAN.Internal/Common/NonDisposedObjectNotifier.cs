using System;
using System.Diagnostics;

namespace PELVOVAN.Internal.Common
{
    /// <summary>
    /// What is known about a disposable object when it is created, kept to report it when it is
    /// found not disposed.
    /// </summary>
    internal sealed class NonDisposedObjectNotifier
    {
        public NonDisposedObjectNotifier(object instance)
        {
            CreationTime = DateTime.UtcNow;
            Type = instance.GetType().AssemblyQualifiedName;
            InstanceToString = instance.ToString();
            CreationStack = new StackTrace(1, true).ToString();
        }

        public DateTime CreationTime { get; }

        public string Type { get; }

        public string InstanceToString { get; }

        public string CreationStack { get; }
    }
}
