using System;

namespace PELVOVAN.Reporting
{
    /// <summary>
    /// Provides information about an event that previews recognition.
    /// </summary>
    /// <seealso cref="System.EventArgs" />
    public sealed class RecognitionPreviewsEventArgs : EventArgs
    {
        /// <summary>
        /// Gets or sets the recognized string.
        /// </summary>
        public string Text
        { get; set; }

        /// <summary>
        /// Returns a <see cref="System.String" /> that represents this instance.
        /// </summary>
        /// <returns>
        /// A <see cref="System.String" /> that represents this instance.
        /// </returns>
        public override string ToString()
        {
            // Text may be null, which prints as empty brackets.
            return string.Format("RecognitionPreviewsEventArgs. Base:[{0}], Text:[{1}]",
                base.ToString(), Text);
        }
    }
}
