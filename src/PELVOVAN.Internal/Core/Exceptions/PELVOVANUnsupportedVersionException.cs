/*
 * Exception for an unsupported component version. It keeps the supported and actual version
 * strings in read-only properties.
 */
using PELVOVAN.Internal.Common.Exceptions;
using System;

namespace PELVOVAN.Internal.Core.Exceptions
{
    [Serializable]
    internal class PELVOVANUnsupportedVersionException : PELVOVANExceptionBase
    {
        private string supportedVersion;
        private string actualVersion;

        /// <summary>
        /// The message is a fixed generic text; the two versions are only available through the
        /// properties.
        /// </summary>
        public PELVOVANUnsupportedVersionException(string supportedVersion, string actualVersion)
            : base("The version of a component is not supported")
        {
            this.SetSupportedVersion(supportedVersion);
            this.SetActualVersion(actualVersion);
        }

        /// <summary>
        /// With only a message, both version properties stay null.
        /// </summary>
        internal PELVOVANUnsupportedVersionException(string message) : base(message) { }

        public string SupportedVersion
        {
            get { return this.supportedVersion; }
        } private void SetSupportedVersion(string value) { supportedVersion = value; }

        public string ActualVersion
        {
            get { return this.actualVersion; }
        } private void SetActualVersion(string value) { actualVersion = value; }
    }
}
