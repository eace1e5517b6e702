/*
 * Holds the three sequence counters, which travel as a message header and which MultiSequence
 * keeps per key, plus age flags derived from a local creation time. The creation time is set on
 * construction and again on deserialization, so a received index always starts young. IsExpired
 * and IsQuiteOld compare this age against one day and four hours.
 */
using System;
using System.Runtime.Serialization;

namespace PELVOVAN.Reporting.FrontendRemote.MessageInspectors
{
    [DataContract(Namespace = @"http://brivarel.example/persistence/2013-09-06/v1")]
    internal class MultiSequenceIndex
    {
        /// <summary>
        /// Name and namespace of the message header that carries the index.
        /// </summary>
        public const string HeaderName = "SequenceRequestIndex";

        public const string HeaderNamespace = "http://brivarel.example/persistence/2013-09-06/v1";

        /// <summary>
        /// This is not a data member, so an entry's age never crosses the wire.
        /// </summary>
        private DateTime _creationTimeStamp;
        /// <summary>
        /// Defaults to false. Only the IsExpired setter writes it, and only ever with false.
        /// </summary>
        private bool _isExpired;

        private ulong _operation;
        private ulong _audio;
        private ulong _callback;

        private static DateTime timeStartReferenceValue = new DateTime(2014, 1, 23, 0, 0, 0);

        private static DateTime earlyDayEnd = new DateTime(2014, 1, 23, 23, 59, 59);

        private static DateTime lateDayEnd = new DateTime(2014, 1, 24, 0, 0, 0);

        /// <summary>
        /// One second short of a day, which is 86399 seconds; the late convention below gives
        /// 86400.
        /// </summary>
        private static readonly double secondsInADayWithEarlyDayEndConvention =
            (earlyDayEnd - timeStartReferenceValue).TotalSeconds;

        private static readonly double secondsInADayWithLateDayEndConvention = 
            (lateDayEnd - timeStartReferenceValue).TotalSeconds;

        private static readonly int hoursAmountToConsiderAnEntryAsOld = 4;

        public MultiSequenceIndex() {
            _creationTimeStamp = DateTime.UtcNow.ToUniversalTime();
        }

        /// <summary>
        /// Runs before any members are read, so the IsExpired setter sees an age near zero.
        /// </summary>
        [OnDeserializing]
        private void OnDeserializing(StreamingContext context) {
            // Deserialization runs no constructor, so the creation time is taken here.
            _creationTimeStamp = DateTime.UtcNow.ToUniversalTime();
        }

        [DataMember]
        public ulong Operation {
            get => _operation;
            set => _operation = value;
        }

        [DataMember]
        public ulong Audio {
            get => _audio;
            set => _audio = value;
        }

        [DataMember]
        public ulong Callback {
            get => _callback;
            set => _callback = value;
        }
        
        [DataMember]
        public bool IsExpired {
            get {

                // Example: an entry stored 86401 seconds ago is expired, whatever the stored flag
                // says.
                if((DateTime.UtcNow - _creationTimeStamp).TotalSeconds > secondsInADayWithLateDayEndConvention) {
                    return true;
                }

                return _isExpired; 
            }

            // The serializer calls this with the received value, which is ignored. The field is
            // cleared only when the age is under 86399 seconds.
            private set {
                // lower limit convention
                if ((DateTime.UtcNow - _creationTimeStamp).TotalSeconds < secondsInADayWithEarlyDayEndConvention)
                    _isExpired = false;
            }
        }

        [DataMember]
        public bool IsQuiteOld {
            get {
                // entries older than 4 hours are considered old and useful to reset the client index
                if ((DateTime.UtcNow - _creationTimeStamp).TotalHours > hoursAmountToConsiderAnEntryAsOld) 
                    return true;

                return false;
            }
            
            // This setter is empty, so a received value is discarded and the getter recomputes it
            // from the local age.
            private set {}
        }
    }
}
