namespace PELVOVAN.Internal.Core
{
    using System;

    /// <summary>
    /// Lock State Event arguments.
    /// </summary>
    internal class LockTextControlEventArgs : EventArgs
    {
        /// <summary>
        /// Lock control state.
        /// </summary>
        private bool lockState;

        /// <summary>
        /// Type of the audio focus.
        /// </summary>
        private AudioFocusType audioFocusType;

        /// <summary>
        /// Initializes a new instance of the <see cref="LockTextControlEventArgs"/> class.
        /// </summary>
        public LockTextControlEventArgs()
        {
        }

        /// <summary>
        /// Gets or sets the lock state of the control.
        /// </summary>
        public bool LockState
        {
            // Lock state as set by the sender; this class applies no rule to it.
            get { return lockState; }
            set { lockState = value; }
        }

        /// <summary>
        /// Gets or sets the type of the audio focus when it is gets the lock.One of AllAudio or OnlyRecBtn
        /// </summary>
		/// <value>The type of the audio focus.</value>
        public AudioFocusType AudioFocusType
        {
            // Audio focus applied while the text control is locked.
            get { return this.audioFocusType; }
            set { this.audioFocusType = value; }
        }
    }
}
