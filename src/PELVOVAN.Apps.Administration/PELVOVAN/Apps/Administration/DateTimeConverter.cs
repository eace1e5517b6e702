namespace PELVOVAN.Apps.Administration
{
    using System;
    using System.Globalization;
    using System.Linq;
    using System.Windows.Data;

    /// <summary>
    /// Date and time conversion class.
    /// </summary>
    public sealed class DateTimeConverter : IValueConverter
    {
        #region Methods
        // ---------------------------------------------------------------------------
        /// <summary>
        /// Convert a date and time from UTC to local time.
        /// </summary>
        /// <param name="value">Date and time.</param>
        /// <param name="targetType">Result type.</param>
        /// <param name="parameter">Conversion parameters.</param>
        /// <param name="culture">Display language settings.</param>
        /// <returns>Converted date and time.</returns>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // ToLocalTime treats an Unspecified kind as UTC and leaves a Local value unchanged. At
            // UTC+9, 00:00 UTC displays as 09:00.
            if (value is DateTime)
            {
                return ((DateTime)value).ToLocalTime();
            }

            // Values that are not DateTime, including null, pass through unchanged.
            return value;
        }

        // ---------------------------------------------------------------------------
        /// <summary>
        /// Convert local time to UTC.
        /// </summary>
        /// <param name="value">Date and time.</param>
        /// <param name="targetType">Result type.</param>
        /// <param name="parameter">Conversion parameters.</param>
        /// <param name="culture">Display language settings.</param>
        /// <returns>Converted date and time.</returns>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is DateTime)
            {
                // ToUniversalTime treats an Unspecified kind as local time and leaves a Utc value
                // unchanged.
                return ((DateTime)value).ToUniversalTime();
            }

            return value;
        }
        #endregion
    }
}
