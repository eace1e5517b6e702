using System;
using PELVOVAN.Internal.Activation;
using PELVOVAN.Internal.DataManagement.Core;

namespace PELVOVAN.Internal.Common
{
    public static partial class PELVOVANContainer
    {
        private static readonly Lazy<ActivationInternal1911> activation = new Lazy<ActivationInternal1911>(() =>
        {
            var result = new ActivationInternal1911();
            result.ActivationInternalInit1911(DataManagementConfiguration.ClientConnection.ConnectionString, DataManagementConfiguration.ServerConnection.ConnectionString);
            return result;
        });

        /// <summary>
        /// The activation (licence) checks of the process, on the configured local cache and central repository.
        /// </summary>
        public static ActivationInternal1911 Activation => activation.Value;
    }
}
