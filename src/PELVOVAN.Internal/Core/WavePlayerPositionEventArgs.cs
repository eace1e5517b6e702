namespace PELVOVAN.Internal.Core
{
    using System;

    /// <summary>
    /// Where a wave player (or winding) has got to, and the level of the audio played there.
    /// </summary>
    internal class WavePlayerPositionEventArgs : EventArgs
    {
        public TimeSpan Position { get; set; }

        /// <summary>
        /// Peak level of the audio just played, in decibels (0 is full scale); -50 for silence.
        /// </summary>
        public float AudioLevelDb { get; set; }
    }
}
