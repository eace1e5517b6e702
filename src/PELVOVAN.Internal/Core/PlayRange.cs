/*
 * Mutable record of a recognized range as tracked during playback. It stores the result object
 * with its Guid, a start and count in elements, a separate start and count for playlist elements,
 * an audio length, the section name and the time playback started. Every property is a plain
 * pass-through to its field with no checks, so callers must keep starts and counts consistent
 * themselves.
 */
using System;

namespace PELVOVAN.Internal.Core
{
    /// <summary>
    /// Recognized ranges during player
    /// </summary>
    internal class PlayRange
    {
        /// <summary>
        /// Typed as object, so whatever is stored here must be cast back by the reader.
        /// </summary>
        object _sapiRcgResult;
        public object SapiRcgResult
        {
            get { return _sapiRcgResult; }
            set { _sapiRcgResult = value; }
        }

        Guid _resultId;
        public Guid ResultId
        {
            get { return _resultId; }
            set { _resultId = value; }
        }

        int _elementStart;
        public int ElementStart
        {
            get { return _elementStart; }
            set { _elementStart = value; }
        }
        int _elementCount;
        public int ElementCount
        {
            get { return _elementCount; }
            set { _elementCount = value; }
        }

        /// <summary>
        /// Kept apart from ElementStart and ElementCount, so a range can carry one position in
        /// elements and another in playlist elements.
        /// </summary>
        int _pl_elementStart;
        public int PlayListElementStart
        {
            get { return _pl_elementStart; }
            set { _pl_elementStart = value; }
        }
        int _pl_elementCount;
        public int PlayListElementCount
        {
            get { return _pl_elementCount; }
            set { _pl_elementCount = value; }
        }

        long _audiolength;
        public long AudioLength
        {
            get { return _audiolength; }
            set { _audiolength = value; }
        }

        string _sectionName;
        public string SectionName
        {
            get { return _sectionName; }
            set { _sectionName = value; }
        }

        DateTime _playbackStarted;
        public DateTime PlaybackStarted
        {
            get { return _playbackStarted; }
            set { _playbackStarted = value; }
        }
    }
}
