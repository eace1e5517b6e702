/*
 * Holds one playlist entry for the player: a section name, a start offset and a length as TimeSpan
 * values, and the AudioPlayerActions value tied to that entry. Each property reads and writes its
 * backing field directly, with no validation.
 */
using System;

namespace PELVOVAN.Internal.Core
{
    /// <summary>
    /// A playlist item for the player
    /// </summary>
    internal class PlayListItem
    {
        string _sectionName;
        public string SectionName
        {
            get { return _sectionName; }
            set { _sectionName = value; }
        }
        TimeSpan _start;
        public TimeSpan Start
        {
            get { return _start; }
            set { _start = value; }
        }
        TimeSpan _length;
        public TimeSpan Length
        {
            get { return _length; }
            set { _length = value; }
        }
        AudioPlayerActions _action;
        public AudioPlayerActions Action
        {
            get { return _action; }
            set { _action = value; }
        }
    }
}
