using System;

namespace PELVOVAN.Exceptions
{
    /// <summary>
    /// Describes reasons why an audio device exception can occur.
    /// </summary>
    /// <remarks>
    /// The reason identifies the cause of the exception
    /// </remarks>
    public enum AudioDeviceExceptionReasons
    {
        /// <summary>
        /// Error using the recorder or player
        /// </summary>
        /// <remarks>
        /// Invoking the recorders Start or players play may cause the object to throw an <see cref="AudioDeviceException"/>
        /// </remarks>
        Error,
        /// <summary>
        /// Audio device has not been set
        /// </summary>
        /// <remarks>
        /// Invoking AudioCheckDevice at an audio device or Start/Play may cause the object to throw an <see cref="AudioDeviceException"/>
        /// </remarks>
        NotSet,
        /// <summary>
        /// Audio device is not available
        /// </summary>
        /// <remarks>
        /// Invoking AudioCheckDevice at an audio device or Start/Play may cause the object to throw an <see cref="AudioDeviceException"/>
        /// </remarks>
        NotAvailable,
        /// <summary>
        /// Audio device is not suitable
        /// </summary>
        /// <remarks>
        /// Invoking AudioCheckDevice at an audio device or Start/Play may cause the object to throw an <see cref="AudioDeviceException"/>
        /// </remarks>
        NotSuitable,
        /// <summary>
        /// Audio input device is not suitable because of calibration data.
        /// </summary>
        /// <remarks>
        /// Invoking AudioCheckDevice at an audio device or Start/Play may cause the object to throw an <see cref="AudioDeviceException"/>
        /// </remarks>
        CalibrationDataSetOnAnotherMachine,
        /// <summary>
        /// Audio device is muted
        /// </summary>
        IsMuted
    }

    /// <summary>
    /// Describes reasons why a connection exception can occur.
    /// </summary>
    public enum ConnectionFailures
    {
        /// <summary>
        /// Pelvovan remote connection has an unknown failure
        /// </summary>
        Unknown,
        /// <summary>
        /// Pelvovan remote connection communication failed because endpoint was not found
        /// </summary>
        EndpointNotFound,
        /// <summary>
        /// Pelvovan remote connection communication failed because of permission restriction
        /// </summary>
        PermissionDenied,
        /// <summary>
        /// Pelvovan remote connection communication failed because of timeout
        /// </summary>
        Timeout,
        /// <summary>
        /// Pelvovan remote connection communication failed because of an exclusive operation is in progress
        /// </summary>
        ExclusiveOperationInProgress,
        /// <summary>
        /// Pelvovan remote connection communication failed because of a general communication error
        /// </summary>
        ChannelFaulted,
        /// <summary>
        /// Pelvovan remote connection communication failed because of a version error
        /// </summary>
        ClientServerContractMismatch,
        /// <summary>
        /// Pelvovan remote logon failed because of speex codec usage setting was not the same for client an PELVOVAN.
        /// </summary>
        UseSpeexSettingDifferent,
        /// <summary>
        /// Pelvovan remote logon failed because of the maximum number of cursors is already used.
        /// </summary>
        MaxConnectionsReached
    }

    /// <summary>
    /// Enumerates reasons for device exception
    /// </summary>
    [Flags]
    public enum DeviceTypes
    {
        /// <summary>
        /// Device type is unknown
        /// </summary>
        Unknown         = 0x0,

        /// <summary>
        /// Audio input device
        /// </summary>
        AudioInput      = 0x1,

        /// <summary>
        /// Audio output device
        /// </summary>
        AudioOutput     = 0x2,

        /// <summary>
        /// audio input file device
        /// </summary>
        AudioInputFile  = 0x4
    }
}
