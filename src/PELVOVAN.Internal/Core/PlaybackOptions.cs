namespace PELVOVAN.Internal.Core
{
    using System;
    using System.ComponentModel;

    /// <summary>
    /// Playback settings of a reporting session: synchronizing with the text cursor, the audio
    /// backspace interval and the playback speed. A change is announced, so an open session can
    /// take it over.
    /// </summary>
    internal sealed class PlaybackOptions : INotifyPropertyChanged
    {
        private bool synchronizeWithTextCursor;

        private TimeSpan audioBackspaceInterval = TimeSpan.Zero;

        private float playbackSpeed = 1.0f;

        public event PropertyChangedEventHandler PropertyChanged;

        public bool SynchronizeWithTextCursor
        {
            get { return this.synchronizeWithTextCursor; }
            set
            {
                this.synchronizeWithTextCursor = value;
                this.OnPropertyChanged("SynchronizeWithTextCursor");
            }
        }

        public TimeSpan AudioBackspaceInterval
        {
            get { return this.audioBackspaceInterval; }
            set
            {
                this.audioBackspaceInterval = value;
                this.OnPropertyChanged("AudioBackspaceInterval");
            }
        }

        /// <summary>
        /// Playback speed as a factor of the recorded speed (1 is as recorded); it must be above 0.
        /// </summary>
        public float PlaybackSpeed
        {
            get { return this.playbackSpeed; }
            set
            {
                if (!(value > 0))
                {
                    throw new ArgumentOutOfRangeException("PlaybackSpeed", value, "The playback speed must be greater than 0.");
                }

                this.playbackSpeed = value;
                this.OnPropertyChanged("PlaybackSpeed");
            }
        }

        private void OnPropertyChanged(string propertyName)
        {
            PropertyChangedEventHandler handler = this.PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
