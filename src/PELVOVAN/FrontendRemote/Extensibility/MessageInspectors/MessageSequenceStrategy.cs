/*
 * Defines the sequencing contract shared by both message inspectors. The client inspector calls
 * Increment for each outgoing request under its request lock. The dispatch inspector calls
 * Validate for each incoming request and treats any exception it throws as a sequencing failure.
 */
using System;
using System.Linq;
using System.ServiceModel;
using System.ServiceModel.Dispatcher;
using System.ServiceModel.Channels;
using System.Collections.Concurrent;
using PELVOVAN.Internal.Core.DataTransferObjects;
using PELVOVAN.Reporting.FrontendRemote.Interfaces;

namespace PELVOVAN.FrontendRemote.Extensibility.MessageInspectors
{
    /// <summary>
    /// MessageSequenceStrategy base class
    /// </summary>
    internal abstract class MessageSequenceStrategy
    {
        /// <summary>
        /// Increments this instance.
        /// </summary>
        public abstract void Increment(ref Message request, ref MessageCorrelator result);

        /// <summary>
        /// Validates the specified response.
        /// </summary>
        public abstract MessageCorrelator Validate(ref Message request, string sessionId, string contextType);

        /// <summary>
        /// Determines whether [is callback].
        /// </summary>
        protected bool IsCallback(string value)
        {
            Type interfaceType = typeof(IRemoteRecognizerEvents);
            var members = interfaceType.GetMembers();
            foreach (var member in members)
            {
                // Substring test rather than equality, so any text that contains a member name of
                // IRemoteRecognizerEvents, such as a full action URI, counts as a callback.
                if (value.Contains(member.Name))
                {
                    return true;
                }
            }

            return false;
        }
    }
}
