using System.ServiceModel.Channels;
using PELVOVAN.FrontendRemote.Extensibility.MessageInspectors;
using PELVOVAN.Internal.Core.DataTransferObjects;

namespace PELVOVAN.Reporting.FrontendRemote.MessageInspectors
{
    /// <summary>
    /// Strategy used when sequencing is off: nothing is stamped and nothing is checked.
    /// </summary>
    internal class NoSequencing : MessageSequenceStrategy
    {
        public override void Increment(ref Message request, ref MessageCorrelator messageInfo)
        {
            // THIS METHOD DOES NOTHING, BUT IT NEEDS TO EXIST FOR STRATEGY PATTERN HANDLING
        }

        /// <summary>
        /// Callers must allow a null correlator when this strategy is in use.
        /// </summary>
        public override MessageCorrelator Validate(ref Message request, string remoteEndpointKey,
            string endpointTypeServiceOrClient)
        {
            // THIS METHOD DOES NOTHING, BUT IT NEEDS TO EXIST FOR STRATEGY PATTERN HANDLING
            return null;
        }
    }
}
