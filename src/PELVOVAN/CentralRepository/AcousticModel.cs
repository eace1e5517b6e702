using System;
using PELVOVAN.Internal.Common;
using PELVOVAN.Internal.DataManagement.SharedClasses;

namespace PELVOVAN.CentralRepository
{
    /// <summary>
    /// An acoustic model assigned to a user: one per speech recognition language and input
    /// device. It wraps the acoustic profile of the data layer.
    /// </summary>
    public sealed class AcousticModel
    {
        public AcousticModel(SpeechRecognitionLanguage language, InputDevice deviceType)
            : this(new AcousticProfile())
        {
            this.Language = language;
            this.DeviceType = deviceType;
        }

        internal AcousticModel(AcousticProfile profile)
        {
            if (profile == null)
            {
                throw new ArgumentNullException(nameof(profile));
            }

            this.InternalProfile = profile;
        }

        internal AcousticProfile InternalProfile { get; private set; }

        public SpeechRecognitionLanguage Language
        {
            get { return (SpeechRecognitionLanguage)(int)this.InternalProfile.Language; }
            set { this.InternalProfile.Language = (SRLanguage)(int)value; }
        }

        public InputDevice DeviceType
        {
            get { return ToPublic(this.InternalProfile.DeviceType); }
            set { this.InternalProfile.DeviceType = ToInternal(value); }
        }

        public long MaterialUsedForAdaptation
        {
            get { return this.InternalProfile.MaterialUsedForAdaptationSeconds; }
        }

        public int Version
        {
            get { return this.InternalProfile.Version; }
        }

        internal SRLanguage InternalLanguage
        {
            get { return this.InternalProfile.Language; }
        }

        internal InputDeviceType InternalDeviceType
        {
            get { return this.InternalProfile.DeviceType; }
        }

        /// <summary>
        /// The data layer knows microphone (16 kHz) and telephony (8 kHz, narrowband) recordings;
        /// a mobile device records narrowband as well.
        /// </summary>
        internal static InputDevice ToPublic(InputDeviceType deviceType)
        {
            return deviceType == InputDeviceType.Telephony ? InputDevice.Telephone8kHz : InputDevice.Microphone16kHz;
        }

        internal static InputDeviceType ToInternal(InputDevice device)
        {
            return device == InputDevice.Microphone16kHz ? InputDeviceType.Microphone : InputDeviceType.Telephony;
        }

        public override string ToString()
        {
            return string.Format("{0} {1}", this.Language, this.DeviceType);
        }
    }
}
