namespace PELVOVAN.Internal.Core
{
    using System;
    using System.Collections.Concurrent;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.IO;
    using System.Linq;
    using System.Runtime.InteropServices;
    using System.Text;
    using System.Threading;

    using PELVOVAN.Internal.Common;
    using PELVOVAN.Internal.Common.Exceptions;
    using PELVOVAN.Internal.Core.Helpers;
    using PELVOVAN.Internal.Core.Interfaces;
    using NAudio;
    using NAudio.Wave;
    using NAudio.Wave;

    /// <summary>
    /// Audio recorder used to record data from devices that are open.
    /// </summary>
    internal sealed class AudioRecorder : IDisposable
    {
        #region Constants and Statics

        /// <summary>
        /// Number of recording buffers handed to the device.
        /// </summary>
        private const int NumberBuffers = 3;

        /// <summary>
        /// Holds the value of the recording interval for a single iteration.
        /// </summary>
        private static int recordingInterval = 0;

        /// <summary>
        /// For synchronization/thread safety.
        /// </summary>
        private static readonly object Lock = new object();

        #endregion Constants and Statics

        #region Fields

        /// <summary>
        /// The recording buffers.
        /// </summary>
        private readonly AudioBufferData[] audioBufferCollection = new AudioBufferData[NumberBuffers];

        /// <summary>
        /// The wave input used for recording.
        /// </summary>
        private readonly IWaveIn waveInWrapper;

        /// <summary>
        /// The callback handed to the wave input.
        /// </summary>
        private readonly WaveCallback callback;

        /// <summary>
        /// The synchronization context the recorder was created on.
        /// </summary>
        private readonly SynchronizationContext syncContext;

        /// <summary>
        /// Signaled when recorded data is available.
        /// </summary>
        private readonly AutoResetEvent recordingCallbackEvent = new AutoResetEvent(false);

        /// <summary>
        /// Signaled when the recorder is to be closed.
        /// </summary>
        private readonly AutoResetEvent closeWaveRecorderEvent = new AutoResetEvent(false);

        /// <summary>
        /// Signaled when the speech engine finished with a buffer.
        /// </summary>
        private readonly AutoResetEvent speechEngineBufferCompleted = new AutoResetEvent(false);

        /// <summary>
        /// Queue of recorded buffer headers and the time they were received.
        /// </summary>
        private readonly ConcurrentQueue<Tuple<IntPtr, DateTime>> recordingCallbackQueue = new ConcurrentQueue<Tuple<IntPtr, DateTime>>();

        /// <summary>
        /// The device used for recording.
        /// </summary>
        private readonly int deviceToUse;

        /// <summary>
        /// The procedure of the recording thread.
        /// </summary>
        private readonly ThreadStart recordingThreadMethod;

        /// <summary>
        /// The recording thread.
        /// </summary>
        private Thread recordingThread;

        /// <summary>
        /// The thread logging the recording callback timings.
        /// </summary>
        private Thread callbackLoggerThread;

        /// <summary>
        /// Optional logger of the recorded sound.
        /// </summary>
        private SoundLogger soundLogger;

        /// <summary>
        /// Statistics of the recorded data.
        /// </summary>
        private DataTotalSizeInBytes dataTotalSizeInBytes;

        /// <summary>
        /// Time and size of every recording callback.
        /// </summary>
        private List<Tuple<DateTime, int>> recordingCallbacks;

        /// <summary>
        /// Events that happened during the recording.
        /// </summary>
        private List<AudioRecorderEvent> registeredRecordingEvents = new List<AudioRecorderEvent>();

        #endregion Fields

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="AudioRecorder"/> class.
        /// </summary>
        /// <remarks>
        /// Creates a new recording instance. Reads the Recording Callback
        /// with the audio stream and writes it using the parameter defined
        /// and passed in constructor.
        /// </remarks>
        /// <param name="deviceToUse">A value corresponding to the device to be used for recording.</param>
        /// <param name="stream">An open stream where recorded data will be written to.</param>
        public AudioRecorder(int deviceToUse, AudioStreamWriter stream)
            : this(stream)
        {
            this.deviceToUse = deviceToUse;
            this.waveInWrapper = new WaveInWrapper();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="AudioRecorder"/> class.
        /// </summary>
        /// <remarks>
        /// Creates a new recording instance for loopback testing. Reads the Recording Callback
        /// with the audio stream and writes it using the parameter defined
        /// and passed in constructor.
        /// </remarks>
        /// <param name="file">A wave data file to read from</param>
        /// <param name="stream">An open stream where recorded data will be written to.</param>
        public AudioRecorder(string file, AudioStreamWriter stream)
            : this(stream)
        {
            this.deviceToUse = -1;
            this.waveInWrapper = new WaveInFromFile(file);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="AudioRecorder"/> class.
        /// </summary>
        /// <remarks>
        /// Private constructor for sharing common behavior between other constructors.
        /// </remarks>
        /// <param name="stream">An open stream where recorded data will be written to.</param>
        private AudioRecorder(AudioStreamWriter stream)
        {
            if (stream == null)
            {
                throw new ArgumentException("ArgumentCannotBeNull", "stream");
            }

            // Captured here so RecordingStarted can be posted back to the creating thread; it is
            // null when the recorder is created on a thread without a context, and the event is
            // then raised on the recording thread.
            this.syncContext = SynchronizationContext.Current;

            // initialize the callback function
            this.callback = new WaveCallback(
                (handler, msg, userData, waveHeader, message) =>
                    {
                        try
                        {
                            // This callback runs on a thread owned by the wave input, so it only
                            // queues the header and signals events; the work happens on the
                            // recording thread.
                            if ((WaveInterop.WaveMessage)msg == WaveInterop.WaveMessage.WaveDone)
                            {
                                PELVOVANContainer.CurrentLog.Debug("Wave message: WaveInterop.WaveMessage.WaveDone / PELVOVAN_SAPI_AUDIO_ON");
                                this.speechEngineBufferCompleted.Set();
                            }
                            else if ((WaveInterop.WaveMessage)msg == WaveInterop.WaveMessage.WaveInData)
                            {
                                // The receive time is taken here, not when the buffer is dequeued,
                                // so the callback timing statistics reflect when the device
                                // delivered the data rather than how busy the recording thread
                                // was.
                                this.recordingCallbackQueue.Enqueue(new Tuple<IntPtr, DateTime>(waveHeader, DateTime.UtcNow));
                                this.recordingCallbackEvent.Set();
                            }
                            else if ((WaveInterop.WaveMessage)msg == WaveInterop.WaveMessage.Close)
                            {
                                PELVOVANContainer.CurrentLog.Debug("Wave message: WaveInterop.WaveMessage.Close / PELVOVAN_SAPI_AUDIO_OFF");
                                this.closeWaveRecorderEvent.Set();
                            }
                        }
                        catch (Exception ex)
                        {
                            // An exception is logged and swallowed because it would otherwise
                            // escape into the wave input's callback thread.
                            PELVOVANContainer.CurrentLog.Error("ErrorInRecordingCallback", ex);
                        }
                    });

            this.recordingThreadMethod = new ThreadStart(
                () =>
                    {
                        Exception captureException = null;

                        // The wait allows just under two buffer durations before counting a
                        // timeout. For example, a 100 ms buffer gives a timeout of 190 ms.
                        int recordingCallbackEventTimeout = (int)((double)recordingInterval * 1.9);

                        // The order of these handles fixes the meaning of each index returned by
                        // WaitAny below. WaitAny reports the lowest signaled index, so queued data
                        // is always handled before a close or a speech-complete signal.
                        WaitHandle[] handles = new WaitHandle[3];
                        handles[0] = this.recordingCallbackEvent;
                        handles[1] = this.closeWaveRecorderEvent;
                        handles[2] = this.speechEngineBufferCompleted;
                        bool stoppedRecording = false;
                        int consecutiveTimeouts = 0;

                        try
                        {
                            // start recording
                            this.waveInWrapper.Start();

                            // The statistics begin here, so the time to the first callback is
                            // measured from the moment Start returns.
                            this.dataTotalSizeInBytes = new DataTotalSizeInBytes(DateTime.UtcNow, WaveStream.WriteFormat);

                            // First event
                            this.registeredRecordingEvents.Add(new AudioRecorderEvent(DateTime.UtcNow, "Microphone Open", false));

                            PELVOVANContainer.CurrentLog.Info("AudioRecorder: recording loop started");

                            // Returns null unless sound dumping is configured; every use below
                            // checks for null.
                            this.soundLogger = SoundLogger.CreateLogger();

                            bool keepRunning = true;
                            bool firstTime = true;
                            while (keepRunning)
                            {
                                int waitIndex = WaitHandle.WaitAny(handles, recordingCallbackEventTimeout);

                                // check time spent in this iteration
                                Stopwatch stopwatch = Stopwatch.StartNew();

                                if (waitIndex == 0)
                                {
                                    // reset the counter of the number of consecutive timeouts on recordingCallbackEvent
                                    // we have a flush of recorded data
                                    consecutiveTimeouts = 0;

                                    if (firstTime)
                                    {
                                        firstTime = false;
                                        // RecordingStarted is raised on the first delivery of data
                                        // rather than at Start, so listeners are told only once
                                        // sound is actually arriving.
                                        this.FireStartingCallbackEvent();
                                    }

                                    // write audio into file: Dequeue the buffers to write into the speech document
                                    this.DequeueRecordingBuffers(stoppedRecording == false);

                                    // All buffers being done while recording is still expected
                                    // means the device has no buffer left to fill, so capture has
                                    // stalled and this is treated as a failure.
                                    if (this.AllBuffersDone())
                                    {
                                        if (!stoppedRecording)
                                        {
                                            string message = "All recording buffers were returned while still recording";
                                            this.registeredRecordingEvents.Add(new AudioRecorderEvent(DateTime.UtcNow, message, true));
                                            throw new PELVOVANExceptionBase(message, null, true);
                                        }

                                        PELVOVANContainer.CurrentLog.Debug("AudioRecorder: all recording buffers returned, stopping recording");
                                        keepRunning = false;
                                    }
                                }
                                else if (waitIndex == 1)
                                {
                                    PELVOVANContainer.CurrentLog.Debug("AudioRecorder: closeWaveRecorderEvent");

                                    stoppedRecording = true;
                                    // Reset makes the device return every pending buffer marked
                                    // done. Those arrive as ordinary data callbacks and end the
                                    // loop through AllBuffersDone.
                                    this.waveInWrapper.Reset();
                                }
                                else if (waitIndex == 2)
                                {
                                    // WaveDone is not expected from an input device while
                                    // recording, so receiving it here is treated as a failure.
                                    string message = "Speech Complete event received while still recording";
                                    this.registeredRecordingEvents.Add(new AudioRecorderEvent(DateTime.UtcNow, message, true));
                                    throw new PELVOVANExceptionBase(message, null, true);
                                }
                                else if (waitIndex == WaitHandle.WaitTimeout)
                                {
                                    string message = string.Format(
                                        "Timeout occurred, expected WaveIn MME callback within {0}ms (buffer duration {1}ms)",
                                        recordingCallbackEventTimeout,
                                        recordingInterval);

                                    this.registeredRecordingEvents.Add(new AudioRecorderEvent(DateTime.UtcNow, message, true));
                                    PELVOVANContainer.CurrentLog.Warn(message);

                                    // A single missed callback is only logged. Once stopping, two
                                    // in a row end the loop, because the device may never return
                                    // its last buffers. While still recording, the seventh in a
                                    // row raises an error.
                                    consecutiveTimeouts++;
                                    if (consecutiveTimeouts > 1 && stoppedRecording)
                                    {
                                        PELVOVANContainer.CurrentLog.Debug("AudioRecorder: Stopping recording after a timeout while stopping");
                                        keepRunning = false;
                                    }
                                    else if (consecutiveTimeouts > 6)
                                    {
                                        string timeoutMessage = "Stopping recording after several recordingCallbackEvent timeouts";
                                        this.registeredRecordingEvents.Add(new AudioRecorderEvent(DateTime.UtcNow, timeoutMessage, true));
                                        throw new PELVOVANExceptionBase(timeoutMessage, null, true);
                                    }
                                }
                                else
                                {
                                    string message = "Unexpected wait handle signaled while recording";
                                    this.registeredRecordingEvents.Add(new AudioRecorderEvent(DateTime.UtcNow, message, true));
                                    throw new PELVOVANExceptionBase(message, null, true);
                                }

                                stopwatch.Stop();

                                // This measures only the handling time after the wait, not the
                                // wait itself. For a 100 ms interval, a debug line is logged above
                                // 100 ms and a warning above 150 ms.
                                if (stopwatch.ElapsedMilliseconds > recordingInterval)
                                {
                                    if (stopwatch.ElapsedMilliseconds > (recordingInterval * 1.5))
                                    {
                                        PELVOVANContainer.CurrentLog.Warn(
                                            $"AudioRecorder: DequeueRecordingBuffers (WaitHandleIndex = {waitIndex}) took {stopwatch.ElapsedMilliseconds}ms (expected < {recordingInterval}ms)");
                                    }
                                    else
                                    {
                                        PELVOVANContainer.CurrentLog.Debug(
                                            $"AudioRecorder: DequeueRecordingBuffers (WaitHandleIndex = {waitIndex}) took {stopwatch.ElapsedMilliseconds}ms (expected < {recordingInterval}ms)");
                                    }
                                }
                            }

                            // There is still sound to be played but we have stopped recording beacause we finished. Lets wait
                            // for a total of 40 ms 2 times the grammar timer resolution so that we don't clip the last bit of sound
                            int emptyBufferLength = (int)(0.04 * WaveStream.WriteFormat.AverageBytesPerSecond);
                            // The final argument marks this as the last write, unlike the
                            // per-buffer writes, which pass false.
                            WaveStream.Write(new byte[emptyBufferLength], 0, emptyBufferLength, true);
                        }
                        catch (Exception ex)
                        {
                            string errorCode = "ErrorInAudioRecorderThreadProcedure";
                            PELVOVANContainer.CurrentLog.Error("AudioRecorder: recordingThreadMethod error: " + errorCode, ex);

                            var mmException = ex as MmException;

                            // but we don't stop recording for some cases, for example
                            // if the program had no access to microphone - we do not stop
                            bool shouldStopRecording = mmException == null || mmException.Result != MmResult.InvalidHandle
                                                       && mmException.Result != MmResult.NoDriver;

                            if (mmException != null)
                            {
                                this.registeredRecordingEvents.Add(
                                    new AudioRecorderEvent(
                                        DateTime.UtcNow,
                                        $"{errorCode} (MMException {mmException.Result})",
                                        true));
                            }
                            else
                            {
                                this.registeredRecordingEvents.Add(new AudioRecorderEvent(DateTime.UtcNow, errorCode, true));
                            }

                            // Do Unprepare buffers must be called almost immediatly after stop
                            if (shouldStopRecording)
                            {
                                try
                                {
                                    PELVOVANContainer.CurrentLog.Info("AudioRecorder: recordingThreadMethod Unprepare buffers");

                                    // The device is reset before unpreparing, because a buffer
                                    // still held by the device cannot be unprepared.
                                    this.waveInWrapper.Reset();
                                    foreach (var buffer in this.audioBufferCollection)
                                    {
                                        this.waveInWrapper.UnprepareBuffer(buffer.PointerToHeaderStructure());
                                    }
                                }
                                catch (Exception innerEx)
                                {
                                    // This is only logged, so the original exception is still the
                                    // one reported through RecordingStopped.
                                    PELVOVANContainer.CurrentLog.Info(string.Format("AudioRecorder: Exception trying to unprepare buffers {0}", innerEx.Message));
                                }
                            }

                            this.ResetPartialInitializedRecording(errorCode);

                            captureException = ex;
                        }
                        finally
                        {
                            PELVOVANContainer.CurrentLog.Info("AudioRecorder: recordingThreadMethod finishing");

                            // The wave input is disposed on this thread whichever way the loop
                            // ends. Dispose later calls Dispose on it again.
                            this.waveInWrapper.Dispose();

                            if (this.soundLogger != null)
                            {
                                this.soundLogger.WriteContentsToFile();
                                this.soundLogger.Dispose();
                                this.soundLogger = null;
                            }

                            if (this.AudioLevelChanged != null)
                            {
                                // The level is forced to zero, so a meter does not stay at the
                                // last value once capture ends.
                                this.AudioLevelChanged(this, new AudioLevelEventArgs() { AudioLevel = 0 });
                            }

                            this.FireRecordingStoppedCallbackEvent(captureException);
                        }
                    });

            this.SetWaveStream(stream);
            // This is the duration of one buffer in whole milliseconds. For example, a frame of
            // 3200 bytes at 32000 bytes per second gives 100 ms. The integer division truncates,
            // and the value is static, so it is shared by every instance.
            recordingInterval = 1000 * WaveStream.RecordingFrameSize / WaveStream.WriteFormat.AverageBytesPerSecond;

            // initialize the buffers
            for (int index = 0; index < NumberBuffers; index++)
            {
                // Every buffer holds one recording frame, which is what makes recordingInterval
                // the expected time between callbacks.
                this.audioBufferCollection[index] = new AudioBufferData(stream.RecordingFrameSize);
            }
        }

        #endregion Constructors

        #region Events

        /// <summary>
        /// The RecordingStarted event.
        /// </summary>
        public event EventHandler<EventArgs> RecordingStarted;

        /// <summary>
        /// The RecordingStopped event.
        /// </summary>
        public event EventHandler<RecordingStoppedEventArgs> RecordingStopped;

        /// <summary>
        /// The AudioLevelChanged event.
        /// </summary>
        public event EventHandler<AudioLevelEventArgs> AudioLevelChanged;

        #endregion Events

        #region Public Properties

        /// <summary>
        /// Gets the input stream where the input data will be written.
        /// </summary>
        /// <remarks>
        /// This stream holds the input to be recognized.
        /// </remarks>
        public AudioStreamWriter WaveStream { get; private set; }

        #endregion Public Properties

        #region Internal Properties

        /// <summary>
        /// Gets a list of events that happened during the recording
        /// </summary>
        internal List<AudioRecorderEvent> RegisteredRecordingEvents
        {
            get
            {
                return this.registeredRecordingEvents;
            }
        }
        #endregion

        #region Methods
        /// <summary>
        /// set the input stream to be used for recording.
        /// </summary>
        private void SetWaveStream(AudioStreamWriter stream)
        {
            this.WaveStream = stream;
        }

        #endregion Methods

        #region Public Methods

        /// <summary>
        /// Clean up resources allocated for the recording.
        /// </summary>
        public void Dispose()
        {
            // only stop the thread if it is actually running
            if ((this.recordingThread != null) && this.recordingThread.IsAlive)
            {
                this.StopRecording();
            }

            this.waveInWrapper.Dispose();
            this.recordingCallbackEvent.Dispose();
            this.closeWaveRecorderEvent.Dispose();
            this.speechEngineBufferCompleted.Dispose();

            // free resources of the audio data buffers
            for (int index = 0; index < NumberBuffers; index++)
            {
                if (this.audioBufferCollection[index] != null)
                {
                    this.audioBufferCollection[index].Dispose();
                    this.audioBufferCollection[index] = null;
                }
            }

            PELVOVANContainer.CurrentLog.Debug("AudioRecorder.Dispose");
        }

        /// <summary>
        /// Start recording.
        /// </summary>
        /// <exception cref="System.InvalidOperationException">Recording already running</exception>
        /// <remarks>
        /// Opens recording thread and device for capture.
        /// </remarks>
        public void StartRecording()
        {
            PELVOVANContainer.CurrentLog.Debug("AudioRecorder.StartRecording");

            // Start the recording in its own thread to prevent recording from affecting speech recognition.
            lock (Lock)
            {
                // The check accepts any live thread, the same way Dispose does, so a thread blocked
                // in its wait counts as running here.
                if ((this.recordingThread != null) && this.recordingThread.IsAlive)
                {
                    PELVOVANContainer.CurrentLog.Error("RecordingAlreadyRunning");
                    throw new InvalidOperationException("RecordingAlreadyRunning");
                }

                // A new list is created for each recording, because a logger thread started by the
                // previous recording may still hold a reference to the old one.
                this.recordingCallbacks = new List<Tuple<DateTime, int>>();

                // open device using the callback defined to start the recording
                this.waveInWrapper.Open(this.deviceToUse, WaveStream.WriteFormat, this.callback, this.audioBufferCollection[0].Buffer.Length);

                foreach (AudioBufferData buffer in this.audioBufferCollection)
                {
                    this.waveInWrapper.AddBuffer(buffer.PointerToHeaderStructure());
                }

                this.recordingThread = new Thread(this.recordingThreadMethod);

                this.recordingThread.Name = "PELVOVAN_RECORDING_THREAD_" + this.recordingThread.ManagedThreadId;

                // start the recording thread
                this.recordingThread.Start();
            }
        }

        /// <summary>
        /// Stops the recording.
        /// </summary>
        public void StopRecording()
        {
            PELVOVANContainer.CurrentLog.Debug("AudioRecorder.StopRecording");

            // signal the stop event allowing the recording thread to proceed with its cleanup
            this.closeWaveRecorderEvent.Set();

            // Stopping might fail due to thread interruption, we have a timeout after which we fail.
            const int stopTimeoutInMilliseconds = 1000;
            // This throws NullReferenceException if StartRecording was never called.
            if (!this.recordingThread.Join(stopTimeoutInMilliseconds))
            {
                PELVOVANContainer.CurrentLog.Error(string.Format(
                    "Recording was stopped but recording thread did not stop within the {0}ms limit. Aborting.",
                    stopTimeoutInMilliseconds));
                // Thread.Abort injects an exception into the recording thread, so its finally
                // block still runs and releases the device.
                this.recordingThread.Abort();

                // Give the thread a chance to clean up.
                if (!this.recordingThread.Join(stopTimeoutInMilliseconds))
                {
                    throw new Exception("Stopping the recording timed out. The thread had to be aborted and it did not finish within the timeout.");
                }
            }

            PELVOVANContainer.CurrentLog.Debug("AudioRecorder.StopRecording Finished");
        }

        #endregion Public Methods

        #region Methods

        /// <summary>
        /// Logger thread for messages
        /// </summary>
        /// <param name="recordingCallbacks">The list of recording callback timestamps and sizes.</param>
        private static void RecordingCallbackLogger(object recordingCallbacks)
        {
            // The thread starts with the list as an object; anything else makes this method return
            // without logging.
            var callbacks = recordingCallbacks as List<Tuple<DateTime, int>>;

            if (callbacks == null)
            {
                return;
            }

            StringBuilder callbacksTimingInfo = new StringBuilder();
            // These events are built but never added to the recorder's own event list.
            List<AudioRecorderEvent> registeredRecordingEvents = new List<AudioRecorderEvent>();

            if (callbacks.Count > 0)
            {
                DateTime previousTimeStamp = callbacks.First().Item1;

                foreach (var callback in callbacks)
                {
                    TimeSpan timeSinceLastCallback = callback.Item1.Subtract(previousTimeStamp);
                    // A gap longer than 1.5 recording intervals is marked. For example, with a 100
                    // ms interval, a gap of 160 ms is flagged.
                    string badDelay = timeSinceLastCallback.TotalMilliseconds > (recordingInterval * 1.5)
                                          ? "<== BAD DELAY!"
                                          : string.Empty;

                    previousTimeStamp = callback.Item1;

                    callbacksTimingInfo.Append(
                        $"at ({callback.Item1}) audio captured ({callback.Item2}) bytes, happened {timeSinceLastCallback.TotalMilliseconds}ms since last callback {badDelay} {Environment.NewLine}");
                    registeredRecordingEvents.Add(
                        new AudioRecorderEvent(
                            callback.Item1,
                            $"Bytes captured: {callback.Item2} Since last callback: {timeSinceLastCallback.TotalMilliseconds }ms {badDelay}",
                            false));
                }
            }

            callbacks.Clear();

            PELVOVANContainer.CurrentLog.Warn($"AudioRecorder: callbacksTimingInfo {Environment.NewLine}{callbacksTimingInfo}");
        }

        /// <summary>
        /// Logs the recording statistics and raises the RecordingStopped event.
        /// </summary>
        /// <param name="captureException">The exception that stopped the recording, if any.</param>
        private void FireRecordingStoppedCallbackEvent(Exception captureException)
        {
            try
            {
                this.registeredRecordingEvents.Add(new AudioRecorderEvent(DateTime.UtcNow, "Microphone Closed", false));

                PELVOVANContainer.CurrentLog.Info(string.Format(
                    "AudioRecorder: recorded {0} ({1} bytes, {2} bytes/s), time to first callback {3}, format {4}",
                    this.dataTotalSizeInBytes.TotalRecordingTime(),
                    this.dataTotalSizeInBytes.TotalSizeInBytes(),
                    this.dataTotalSizeInBytes.TotalSizeInBytes() / this.dataTotalSizeInBytes.TotalRecordingTime().TotalSeconds,
                    this.dataTotalSizeInBytes.TimeToFirstCallback(),
                    WaveStream.WriteFormat));

                // This is the number of bytes the format should have produced over the measured
                // recording time. Comparing it with the recorded count shows drops or
                // over-delivery.
                long expectedBytes = (long)(WaveStream.WriteFormat.AverageBytesPerSecond * this.dataTotalSizeInBytes.TotalRecordingTime().TotalSeconds);
                PELVOVANContainer.CurrentLog.Debug(string.Format(
                    "AudioRecorder: expected {0} bytes, recorded {1} bytes, difference {2} bytes",
                    expectedBytes,
                    this.dataTotalSizeInBytes.TotalSizeInBytes(),
                    this.dataTotalSizeInBytes.TotalSizeInBytes() - expectedBytes));

                // The formula is the same as the one for recordingInterval, but recomputed from
                // this recorder's own stream.
                int expectedInterval = 1000 * WaveStream.RecordingFrameSize / WaveStream.WriteFormat.AverageBytesPerSecond;
                double biggestTimeBetweenCallbacks = this.dataTotalSizeInBytes.BiggestTimeBetweenCallbacks().TotalMilliseconds;
                double averageTimeBetweenCallbacks = this.dataTotalSizeInBytes.AverageTimeBetweenCallbacks().TotalMilliseconds;

                // The tolerances are 50% for the single worst gap and 10% for the average. For
                // example, with a 100 ms interval, a 151 ms gap or a 111 ms average triggers the
                // warning.
                if (biggestTimeBetweenCallbacks > expectedInterval * 1.5 || averageTimeBetweenCallbacks > expectedInterval * 1.1)
                {
                    string message = string.Format(
                        "AudioRecorder: irregular recording callbacks, difference {0} bytes, biggest time between callbacks {1}ms, average {2}ms",
                        this.dataTotalSizeInBytes.TotalSizeInBytes() - expectedBytes,
                        biggestTimeBetweenCallbacks,
                        averageTimeBetweenCallbacks);
                    PELVOVANContainer.CurrentLog.Warn(message);
                    PELVOVANContainer.CurrentLog.Warn(string.Format(
                        "AudioRecorder: biggest time between callbacks {0}, average time between callbacks {1}",
                        this.dataTotalSizeInBytes.BiggestTimeBetweenCallbacks(),
                        this.dataTotalSizeInBytes.AverageTimeBetweenCallbacks()));

                    AudioRecorderEvent irregularCallbacksEvent = new AudioRecorderEvent(
                        DateTime.UtcNow,
                        string.Format("Irregular recording callbacks: biggest delay {0}ms, average delay {1}ms", biggestTimeBetweenCallbacks, averageTimeBetweenCallbacks),
                        true);
                    this.registeredRecordingEvents.Add(irregularCallbacksEvent);

                    if (this.recordingCallbacks.Any())
                    {
                        // The detailed timing dump is written on its own thread, which takes the
                        // list and clears it when finished.
                        this.callbackLoggerThread = new Thread(new ParameterizedThreadStart(RecordingCallbackLogger));
                        this.callbackLoggerThread.Name = "PELVOVAN_RECORDING_CALLBACK_LOGGER_" + this.callbackLoggerThread.ManagedThreadId;
                        this.callbackLoggerThread.Start(this.recordingCallbacks);
                    }
                }
                else
                {
                    // When the callbacks were regular, the detail is discarded without being
                    // logged.
                    this.recordingCallbacks.Clear();
                }

                // A first callback more than 100 ms after Start counts as a warning event.
                if (this.dataTotalSizeInBytes.TimeToFirstCallback().TotalMilliseconds > 100d)
                {
                    string message = string.Format("Time to first recording callback was {0}", this.dataTotalSizeInBytes.TimeToFirstCallback());
                    this.registeredRecordingEvents.Add(new AudioRecorderEvent(DateTime.UtcNow, message, true));
                    PELVOVANContainer.CurrentLog.Warn("AudioRecorder: recordingThreadMethod error: " + message);
                }
            }
            catch (Exception ex)
            {
                PELVOVANContainer.CurrentLog.Error("ErrorInRecordingStatistics", ex);
            }

            // This is a separate try block, so RecordingStopped is still raised even when the
            // statistics above fail.
            try
            {
                RecordingStoppedEventArgs args = new RecordingStoppedEventArgs()
                {
                    Exception = captureException
                };
                if (this.dataTotalSizeInBytes != null)
                {
                    args.RecordedBytes = this.dataTotalSizeInBytes.TotalSizeInBytes();
                    args.RecordingTime = this.dataTotalSizeInBytes.TotalRecordingTime();
                }
                this.FireRecordingStoppedEvent(args);
            }
            catch (Exception ex)
            {
                PELVOVANContainer.CurrentLog.Error("ErrorInRecordingStoppedEvent", ex);
            }
        }

        /// <summary>
        /// Writes the recorded buffers to the stream and hands them back to the device.
        /// </summary>
        /// <param name="addBuffersBack">Whether the buffers are handed back to the device for further recording.</param>
        private void DequeueRecordingBuffers(bool addBuffersBack)
        {
            Tuple<IntPtr, DateTime> recorded;
            while (this.recordingCallbackQueue.TryDequeue(out recorded))
            {
                IntPtr header = recorded.Item1;
                int bytesRecorded;
                byte[] data = this.GetBufferData(header, out bytesRecorded);
                // A header that matches none of this recorder's buffers cannot be written
                // anywhere, so it is treated as an internal error.
                if (data == null)
                {
                    throw new PELVOVANInternalErrorException("UnknownRecordingBuffer");
                }

                this.dataTotalSizeInBytes.UpdateOnRecordingCallbackEvent(recorded.Item2, bytesRecorded);
                this.recordingCallbacks.Add(new Tuple<DateTime, int>(recorded.Item2, bytesRecorded));

                // Buffers returned by Reset can be empty. They still count toward the statistics
                // and still get recycled, but nothing is written for them.
                if (bytesRecorded > 0)
                {
                    WaveStream.Write(data, 0, bytesRecorded, false);
                    this.FireAudioLevelChanged(data, 0, bytesRecorded);
                    if (this.soundLogger != null)
                    {
                        this.soundLogger.Write(data, bytesRecorded);
                    }
                }

                try
                {
                    // Each buffer is unprepared before it is added back, because AddBuffer
                    // prepares it again.
                    this.waveInWrapper.UnprepareBuffer(header);
                    if (addBuffersBack)
                    {
                        this.waveInWrapper.AddBuffer(header);
                    }
                }
                catch
                {
                    PELVOVANContainer.CurrentLog.Error(string.Format("AudioRecorder: error recycling recording buffer {0}", header.ToString("X")));
                    throw;
                }
            }
        }

        /// <summary>
        /// Raises the AudioLevelChanged event with the level of the given audio.
        /// </summary>
        /// <param name="buffer">The audio data.</param>
        /// <param name="offset">The offset of the audio in the buffer.</param>
        /// <param name="count">The number of bytes of audio.</param>
        private void FireAudioLevelChanged(byte[] buffer, int offset, int count)
        {
            if (this.AudioLevelChanged != null)
            {
                double level = AudioHelper.GetPcmAudioLevel(buffer, offset, count);
                // The level is scaled so that 0 maps to 100 and each unit of level adds 2.222,
                // then clamped at 0. For example, -45 gives 0 and -20 gives about 55.6.
                double audioLevel = Math.Max(0d, 100d + level * 2.222);
                this.AudioLevelChanged(this, new AudioLevelEventArgs() { AudioLevel = (int)audioLevel });
            }
        }

        /// <summary>
        /// Raises the RecordingStarted event, on the creating context when there is one.
        /// </summary>
        private void FireStartingCallbackEvent()
        {
            if (this.RecordingStarted != null)
            {
                if (this.syncContext == null)
                {
                    this.RecordingStarted(this, new EventArgs());
                    return;
                }

                this.syncContext.Post(
                    state =>
                        {
                            // The handler is checked again at delivery, because a subscriber may
                            // have left by the time the post runs.
                            if (this.RecordingStarted != null)
                            {
                                this.RecordingStarted(this, new EventArgs());
                            }
                        },
                    null);
            }
        }

        /// <summary>
        /// Resets the audio level and raises the RecordingStopped event.
        /// </summary>
        /// <param name="args">The event arguments.</param>
        private void FireRecordingStoppedEvent(RecordingStoppedEventArgs args)
        {
            try
            {
                if (this.AudioLevelChanged != null)
                {
                    ExtendedSendOrPostCallback resetCallback = new ExtendedSendOrPostCallback()
                    {
                        StackInfo = "AudioRecorder.ResetAudioLevel",
                        TimeStamp = DateTime.UtcNow,
                        Method = this.ResetAudioLevel
                    };
                    // The reset is posted through the reporting context rather than raised
                    // directly. RecordingStopped is raised below either way, because of the
                    // finally block.
                    PELVOVANContainer.ReportingSynchronizationContextPost.Invoke(resetCallback);
                }
            }
            finally
            {
                if (this.RecordingStopped != null)
                {
                    this.RecordingStopped(this, args);
                }
            }
        }

        /// <summary>
        /// Checks whether every recording buffer is done.
        /// </summary>
        /// <returns>true if all buffers are done</returns>
        private bool AllBuffersDone()
        {
            foreach (AudioBufferData buffer in this.audioBufferCollection)
            {
                if (!buffer.IsDone)
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Finds the data of the buffer with the given header.
        /// </summary>
        /// <param name="header">The pointer to the buffer header.</param>
        /// <param name="bytesRecorded">The number of bytes recorded in the buffer.</param>
        /// <returns>The buffer data, or null when no buffer has the given header.</returns>
        private byte[] GetBufferData(IntPtr header, out int bytesRecorded)
        {
            bytesRecorded = 0;
            foreach (AudioBufferData buffer in this.audioBufferCollection)
            {
                // Buffers are matched by the address of their pinned header, which stays fixed for
                // the buffer's lifetime.
                if (buffer.PointerToHeaderStructure().Equals(header))
                {
                    bytesRecorded = buffer.BytesRecorded();
                    return buffer.Buffer;
                }
            }

            return null;
        }

        /// <summary>
        /// If the recording was interrupted, reset remaining stuff
        /// </summary>
        /// <param name="message">The reason of the interruption.</param>
        private void ResetPartialInitializedRecording(string message)
        {
            foreach (var buffer in this.audioBufferCollection)
            {
                if (buffer != null)
                {
                    buffer.CleanupMemory();
                }
            }
        }

        /// <summary>
        /// Resets the audio level to zero.
        /// </summary>
        /// <param name="state">Not used.</param>
        private void ResetAudioLevel(object state)
        {
            if (this.AudioLevelChanged != null)
            {
                this.AudioLevelChanged(this, new AudioLevelEventArgs() { AudioLevel = 0 });
            }
        }
        #endregion Methods

        /// <summary>
        /// Keeps the recorded sound and writes it to the log folder.
        /// </summary>
        private sealed class SoundLogger : IDisposable
        {
            /// <summary>
            /// The file the sound is written to.
            /// </summary>
            private readonly string fileName;

            /// <summary>
            /// The recorded sound.
            /// </summary>
            private readonly MemoryStream soundStream;

            /// <summary>
            /// Initializes a new instance of the <see cref="SoundLogger"/> class.
            /// </summary>
            private SoundLogger()
            {
                // The GUID keeps file names unique when two recordings start within the same
                // second.
                string name = string.Format("RecordedSound_{0:yyyyMMdd_HHmmss}_{1}.wav", DateTime.UtcNow, Guid.NewGuid());
                this.fileName = Path.Combine(PELVOVANContainer.CurrentLogFolder, name);
                this.soundStream = new MemoryStream();
                PELVOVANContainer.CurrentLog.Debug(string.Format("AudioRecorder: recorded sound will be written to {0}", this.fileName));
            }

            /// <summary>
            /// Creates a logger when dumping the recorded sound is configured.
            /// </summary>
            /// <returns>A new logger, or null when dumping is not configured.</returns>
            public static SoundLogger CreateLogger()
            {
                if (PELVOVAN.Internal.Common.Configuration.Core.DumpSoundDuringRecord)
                {
                    return new SoundLogger();
                }

                return null;
            }

            /// <summary>
            /// Keeps recorded sound.
            /// </summary>
            /// <param name="buffer">The recorded data.</param>
            /// <param name="count">The number of bytes recorded.</param>
            public void Write(byte[] buffer, int count)
            {
                this.soundStream.Write(buffer, 0, count);
            }

            /// <summary>
            /// Writes the kept sound to the file.
            /// </summary>
            public void WriteContentsToFile()
            {
                // The file is always written as the default PCM format, whatever format the
                // recording used.
                SpeechDocumentAudio audio = new SpeechDocumentAudio(WaveFormatFactory.CreatePcmFormat(), this.soundStream.ToArray());
                File.WriteAllBytes(this.fileName, audio.Serialize());
                PELVOVANContainer.CurrentLog.Debug(string.Format("AudioRecorder: recorded sound written to {0}", this.fileName));
            }

            /// <summary>
            /// Releases the kept sound.
            /// </summary>
            public void Dispose()
            {
                this.soundStream.Dispose();
            }
        }
    }
}
