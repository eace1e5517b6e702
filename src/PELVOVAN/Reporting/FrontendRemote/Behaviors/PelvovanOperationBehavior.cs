using System;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;
using PELVOVAN.Reporting.FrontendRemote.MessageFormatters;

namespace PELVOVAN.Reporting.FrontendRemote.Behaviors
{
    /// <summary>
    /// Operation behavior that installs the message formatters.
    /// </summary>
    internal class PelvovanOperationBehavior : IOperationBehavior
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="PelvovanOperationBehavior"/> class.
        /// </summary>
        public PelvovanOperationBehavior()
        {
        }

        /// <summary>
        /// Implements a modification or extension of the client across an operation.
        /// </summary>
        /// <param name="operationDescription">The operation being examined. Use for examination only. If the operation description is modified, the results are undefined.</param>
        /// <param name="parameters">The <see cref="T:System.ServiceModel.Channels.BindingParameterCollection"/> that holds custom objects to configure the binding stack. Otherwise, <see langword="null"/>.</param>
        public void AddBindingParameters(OperationDescription operationDescription, System.ServiceModel.Channels.BindingParameterCollection parameters)
        {
        }

        /// <summary>
        /// Implements a modification or extension of the client across an operation.
        /// </summary>
        /// <param name="operationDescription">The operation being examined. Use for examination only. If the operation description is modified, the results are undefined.</param>
        /// <param name="clientOperation">The run-time object that exposes customization properties for the operation described by <paramref name="operationDescription"/>.</param>
        public void ApplyClientBehavior(OperationDescription operationDescription, ClientOperation clientOperation)
        {
            // The existing formatter is wrapped, not replaced, so the default serialization still
            // runs inside the wrapper.
            clientOperation.Formatter = new PelvovanClientMessageFormatter(clientOperation.Formatter, clientOperation.Action, clientOperation.ReplyAction);
        }

        /// <summary>
        /// Implements a modification or extension of the service across an operation.
        /// </summary>
        /// <param name="operationDescription">The operation being examined. Use for examination only. If the operation description is modified, the results are undefined.</param>
        /// <param name="dispatchOperation">The runtime object that exposes customization properties for the operation described by <paramref name="operationDescription"/>.</param>
        public void ApplyDispatchBehavior(OperationDescription operationDescription, DispatchOperation dispatchOperation)
        {
            // The dispatch formatter is wrapped the same way on the service side.
            dispatchOperation.Formatter = new PelvovanDispatchMessageFormatter(dispatchOperation.Formatter, dispatchOperation.Action, dispatchOperation.ReplyAction);
        }

        /// <summary>
        /// Implements a modification or extension of the service across an operation.
        /// </summary>
        /// <param name="operationDescription">The operation being examined. Use for examination only. If the operation description is modified, the results are undefined.</param>
        public void Validate(OperationDescription operationDescription)
        {
        }
    }
}
