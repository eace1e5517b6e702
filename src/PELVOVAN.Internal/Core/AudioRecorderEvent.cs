namespace PELVOVAN.Internal.Core
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// Holds one entry of the recording event log. WarningOrError marks entries that are warnings
    /// or errors.
    /// </summary>
    [Serializable]
    internal sealed class AudioRecorderEvent
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="AudioRecorderEvent"/> class.
        /// </summary>
        public AudioRecorderEvent()
        {
            this.TimeStamp = DateTime.MinValue;
            this.Description = string.Empty;
            this.WarningOrError = false;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="AudioRecorderEvent"/> class.
        /// </summary>
        /// <param name="timeStamp">Time event happened</param>
        /// <param name="description">Description of the event</param>
        /// <param name="errorOrWarning">Is it an error</param>
        public AudioRecorderEvent(DateTime timeStamp, string description, bool errorOrWarning)
        {
            this.TimeStamp = timeStamp;
            this.Description = description;
            this.WarningOrError = errorOrWarning;
        }

        /// <summary>
        /// Gets or sets the time the event happened.
        /// </summary>
        public DateTime TimeStamp { get; set; }

        /// <summary>
        /// Gets or sets a description of the event.
        /// </summary>
        public string Description { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the event should be consider an error.
        /// </summary>
        public bool WarningOrError { get; set; }
    }

    /// <summary>
    /// A display form of recorder events: one description together with the times it occurred.
    /// </summary>
    [Serializable]
    internal sealed class AudioRecorderEventDisplay
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="AudioRecorderEventDisplay"/> class.
        /// </summary>
        public AudioRecorderEventDisplay()
        {
            this.Description = string.Empty;
            this.Occurrences = new List<string>();
            this.WarningOrError = false;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="AudioRecorderEventDisplay"/> class.
        /// </summary>
        /// <param name="description">Description of the event</param>
        /// <param name="occurrences">When did it happen</param>
        /// <param name="errorOrWarning">Is it an error</param>
        public AudioRecorderEventDisplay(string description, IEnumerable<string> occurrences, bool errorOrWarning)
        {
            this.Description = description;
            this.Occurrences = occurrences;
            this.WarningOrError = errorOrWarning;
        }

        /// <summary>
        /// Gets or sets a description of the event.
        /// </summary>
        public string Description { get; set; }

        /// <summary>
        /// Gets or sets the times the event happened.
        /// </summary>
        public IEnumerable<string> Occurrences { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the event should be consider an error.
        /// </summary>
        public bool WarningOrError { get; set; }
    }
}
