using System;
using PELVOVAN.Internal.Activation;

namespace PELVOVAN.Internal.Common
{
    public static partial class PELVOVANContainer
    {
        private static readonly Lazy<ActivationInternal1911> activation = new Lazy<ActivationInternal1911>(() => new ActivationInternal1911());

        /// <summary>
        /// The activation (licence) checks of the process.
        /// </summary>
        public static ActivationInternal1911 Activation => activation.Value;
    }
}
