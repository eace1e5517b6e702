using System;
using System.Collections.Generic;
using System.Linq;
using PELVOVAN.Exceptions;
using PELVOVAN.Internal.Common;
using PELVOVAN.Internal.Core;

namespace PELVOVAN.Reporting
{
    /// <summary>
    /// Represents an audio playback device, allows control over its parameters.
    /// </summary>
    public sealed class PlaybackDevice : AudioDevice
    {
        /// <summary>
        /// Wraps a device already obtained from SoundControl, so no name lookup or availability
        /// check is repeated.
        /// </summary>
        internal PlaybackDevice(AudioDeviceEx device)
            : base(device)
        {
        }

        /// <summary>
        /// Creates a new instance of <see cref="PlaybackDevice"/>.
        /// </summary>
        public PlaybackDevice()
        {
        }

        /// <summary>
        /// Creates a new instance of <see cref="PlaybackDevice"/>. For settings that don't support
        /// deep modification, it represents a device based on the provided values.
        /// </summary>
        /// <param name="name">
        /// System's registered name for the device. The name is case sensitive.
        /// </param>
        /// <param name="description">Device's description. It's case sensitive</param>
        /// <exception cref="PELVOVANAudioDeviceException">
        /// Thrown when the audio device doesn't exist or is disabled.
        /// </exception>
        public PlaybackDevice(string name, string description)
            : base(GetPlaybackDevice(name, description))
        {
        }

        /// <summary>
        /// Gets the volume. Range [0,100].
        /// </summary>
        /// <value>Valid values between 0 and 100.</value>
        /// <exception cref="PELVOVANAudioDeviceException">
        /// Thrown when the device is not available.
        /// </exception>
        public int Volume
        {
            get
            {
                try
                {
                    // Each read goes to the device mixer, so the value reflects any change made
                    // outside this object.
                    return ToCoreAudioDevice().Mixer.Volume;
                }
                catch (Exception exception)
                {
                    PELVOVANContainer.CurrentLog.Error("get_Volume failed with error:", exception);
                    // Rethrown unchanged after logging so callers see the original exception type.
                    throw;
                }
            }
            set
            {
                try
                {
                    // No range check is made here; values outside 0 to 100 are passed to the mixer
                    // as given.
                    ToCoreAudioDevice().Mixer.Volume = value;
                }
                catch (Exception exception)
                {
                    PELVOVANContainer.CurrentLog.Error("set_Volume failed with error:", exception);
                    throw;
                }
            }
        }

        /// <summary>
        /// Gets the mute state. <see langword="True"/> when sound is muted, 
        /// otherwise <see langword="False"/>.
        /// </summary>
        /// <value>
        /// When <see langword="True"/>, mutes the sound; 
        /// otherwise <see langword="False"/> is muted.
        /// </value>
        /// <remarks>Not supported in this version, set functionality doesn't work.</remarks>
        public bool Mute
        {
            get
            {
                return IsMuted;
            }
            set
            {
                // Always throws; only the getter is usable.
                throw new PELVOVANInternalErrorException(
                    "Setting the Mute property is not supported in this version.");
            }
        }

        /// <summary>
        /// Gets a list of devices that comply with PELVOVAN.
        /// </summary>
        /// <value>A list representing PELVOVAN-compliant playback devices; otherwise empty.</value>
        /// <exception cref="PELVOVANInternalErrorException">Thrown when an internal error occurs.</exception>
        public static IEnumerable<PlaybackDevice> EnumerateCompliantDevices()
        {
            try
            {
                // The query is deferred: devices are wrapped only when the caller enumerates, so a
                // failure raised during enumeration escapes this try block and is not logged here.
                return SoundControl.Instance.GetCompliantDevices(DeviceType.AudioOutput).
                    Select(device => new PlaybackDevice(device));
            }
            catch (Exception exception)
            {
                PELVOVANContainer.CurrentLog.Error("EnumerateCompliantDevices failed with error:", exception);
                throw;
            }
        }

        /// <summary>
        /// Checks if a device is enabled. Throws an exception if the device is not enabled.
        /// </summary>
        /// <param name="name">
        /// System's registered name for the device. Name is case sensitive.
        /// </param>
        /// <param name="description">Device's description. It's case sensitive.</param>
        /// <exception cref="PELVOVANAudioDeviceException">
        /// Thrown when the device is not enabled.
        /// </exception>
        public static void ValidatePlaybackDevice(string name, string description)
        {
            // Only reports availability; nothing is returned, so callers must still construct a
            // device to use it.
            if (!SoundControl.Instance.ValidatePlaybackDevice(name, description))
            {
                throw new PELVOVANAudioDeviceException(
                        AudioDeviceExceptionReasons.NotAvailable,
                        name,
                        description,
                        DeviceTypes.AudioOutput);
            }
        }

        /// <summary>
        /// Resolves the device before the base constructor runs, so a missing or disabled device
        /// fails construction instead of producing a device without a backing object.
        /// </summary>
        private static AudioDeviceEx GetPlaybackDevice(string name, string description)
        {
            var device = SoundControl.Instance.GetPlaybackDevice(name, description);

            // A null lookup result means no enabled device matched both name and description.
            if (device == null)
            {
                throw new PELVOVANAudioDeviceException(
                        AudioDeviceExceptionReasons.NotAvailable,
                        name,
                        description,
                        DeviceTypes.AudioOutput);
            }

            return device;
        }
    }
}
