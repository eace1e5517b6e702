/*
 * Event data carrying the SpMikeEventId of a device button event.
 */
using System;
using PELVOVAN;

namespace ReportingControlDevices
{
    public class SpMikeButtonEventArgs : EventArgs
    {
        public SpMikeEventId EventId { get; set; }
    }
}
