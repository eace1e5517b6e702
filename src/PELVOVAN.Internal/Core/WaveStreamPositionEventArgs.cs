namespace PELVOVAN.Internal.Core
{
    using System;

    /// <summary>
    /// The position a wave stream has reached.
    /// </summary>
    internal class WaveStreamPositionEventArgs : EventArgs
    {
        public TimeSpan Position { get; set; }
    }
}
