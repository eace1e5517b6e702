#region Using Directives

using log4net;
using SapiWrapperClr;

#endregion

namespace PELVOVAN.Internal.Common
{
    /// <summary>
    /// Concrete class for Sapi log implementation.
    /// </summary>
    internal class SapiLog : LogBridge, ISapiLog
    {
        #region Constructors

        /// <summary>
        /// Initializes a new instance of the SapiLog class.
        /// </summary>
        public SapiLog(PELVOVANLog log)
            : base(log)
        {
            // Done.
        }

        #endregion

        #region ISapiLog Members

        /// <summary>
        /// Gets or sets a value indicating whether logging of details is enabled.
        /// </summary>
        public bool LogDetailsEnabled
        {
            get
            {
                // Whether details are logged depends only on the log configuration for the SAPI
                // area.
                return LogDetailsEnabledForArea(CommonConstants.SapiLogArea);
            }

            // The setter does nothing, so the engine cannot change logging levels. Only the log
            // configuration can.
            set
            {
                // Not supported.
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether it should log alternatives.
        /// </summary>
        public bool LogAlternativesEnabled
        {
            get
            {
                return LogDetailsEnabledForArea(CommonConstants.SapiAlternativeLogArea);
            }

            set
            {
                // Not supported.
            }
        }

        /// <summary>
        /// Log details.
        /// </summary>
        /// <param name="details">The details to log.</param>
        public void Details(object details)
        {
            // Engine detail messages always go to the SAPI area, whatever the caller wanted.
            this.Details(CommonConstants.SapiLogArea, details);
        }

        #endregion
    }
}
