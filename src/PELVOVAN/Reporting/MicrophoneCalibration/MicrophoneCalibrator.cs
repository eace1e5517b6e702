/*
 * Calibrates a microphone on a background thread. It records 16 kHz mono audio from the device and
 * feeds it, chunk by chunk, to a VolumeAdjuster, which proposes new mixer volumes and reports
 * noise, speech and peak levels. StartCalibration launches ThreadProc, which copies the adjuster's
 * figures into properties that raise PropertyChanged and tracks stage changes and timeouts. On
 * failure it calls SetError, which raises CalibrationError and sets the abort flag that ends the
 * loop. Recorded bytes pile up in memory and Log writes them to WAV files in a temp folder at
 * stage changes and errors; when the loop ends, CalibrationFinished reports Succeeded, Failed or
 * Aborted.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Threading;

using PELVOVAN.Internal.Common;
using PELVOVAN.Internal.Common.Exceptions;
using PELVOVAN.Internal.Core;
using PELVOVAN.Internal.Core.AudioStreams;
using NAudio.Wave;

namespace PELVOVAN.Reporting.MicrophoneCalibration
{
    /// <summary>
    /// Main calibration class contains interface to start microphone calibration and properties to handle calibrarion progress.
    /// </summary>
    public class MicrophoneCalibrator : INotifyPropertyChanged, IDisposable
    {
        private readonly AudioDeviceEx _audioDevice;    // Device on which calibration should be performed
        /// <summary>
        /// Set by AbortCalibration, by SetError and when the first read returns null. The loop in
        /// ThreadProc tests it only between chunks, and at the end it decides whether the run
        /// counts as Succeeded.
        /// </summary>
        private bool _abortCalibration = false;         // Flag to stop calibration process if it returns fail
        private CalibrationErrors _error = CalibrationErrors.NoError; // Calibration error
        private int _noiseLevel;                        // Noise level
        private int _soundLevel;                        // All sounds level
        private int _speechLevel;                       // Speech level
        private int _maxLevel;                          // Maximal level
        private int _snr;                               // snr = 20 * log10(_speechLevel / _noiseLevel);
        /// <summary>
        /// Mirrors VolumeAdjuster.Stage. ThreadProc also handles a value of 2 there, reached once
        /// volume checking ends.
        /// </summary>
        private int _stage = -1;                        // Calibration stage: 0 - calibration, 1 - checking volume, -1 - waiting
        private AudioMixer _audioMixer;
        /// <summary>
        /// Replaced on every StartCalibration call, so CanCalibrationStart and Dispose look only at
        /// the latest thread.
        /// </summary>
        private Thread _thread;                         // Calibration thread

        // When we call .Start() method the new thread is crated and
        // this number specifies an amount of seconds in which test is performed.
        // If our calibration doesn't finish its job in this amount of seconds
        // we raise an error SilenceDetectionFailure or NoSignal.
        // Also this parameter could be used for controlling
        // level detection finding.
        private int _maxCalibrationTime = 30;

        // Calibration finished event
        private EventHandler<CalibrationFinishedEventArgs> _calibrationFinished;

        private PropertyChangedEventHandler _propertyChanged;

        private EventHandler<CalibrationErrorEventArgs> _calibrationError;

        private bool _disposed = false;

        /// <summary>
        /// Caches the device's mixer, so Volume always reads and writes this one mixer object.
        /// </summary>
        internal MicrophoneCalibrator(AudioDeviceEx audioDevice)
        {
            _audioDevice = audioDevice;
            _audioMixer = _audioDevice.Mixer;
        }

        /// <summary>
        /// Runs only when Dispose() was never called, because Dispose() suppresses finalization.
        /// Dispose(false) then just marks the object disposed without touching the thread, and the
        /// not-disposed notice is reported.
        /// </summary>
        ~MicrophoneCalibrator()
        {
            Dispose(false);
            PELVOVANObjectNotDisposedException.NotifyNotDisposed(this);
        }

        /// <summary>
        /// Event that is invoked when calibration is finished
        /// </summary>
        public event EventHandler<CalibrationFinishedEventArgs> CalibrationFinished
        {
            // Lock-free subscription: read the current delegate, build the combined one, and store
            // it only if no other thread changed the field in between. CompareExchange returns the
            // value it found, so a mismatch means a race and the loop retries with fresh state.
            // Removal and the other two events use the same pattern.
            add
            {
                EventHandler<CalibrationFinishedEventArgs> previousHandler;
                EventHandler<CalibrationFinishedEventArgs> newHandler;
                do
                {
                    previousHandler = _calibrationFinished;
                    newHandler = (EventHandler<CalibrationFinishedEventArgs>)Delegate.Combine(previousHandler, value);
                }
                while (previousHandler != Interlocked.CompareExchange(ref _calibrationFinished, newHandler, previousHandler));
            }
            remove
            {
                EventHandler<CalibrationFinishedEventArgs> previousHandler;
                EventHandler<CalibrationFinishedEventArgs> newHandler;
                do
                {
                    previousHandler = _calibrationFinished;
                    newHandler = (EventHandler<CalibrationFinishedEventArgs>)Delegate.Remove(previousHandler, value);
                }
                while (previousHandler != Interlocked.CompareExchange(ref _calibrationFinished, newHandler, previousHandler));
            }

        }

        /// <summary>
        /// PropertyChanged event, that is invoked when property is changed
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged
        {
            add
            {
                PropertyChangedEventHandler previousHandler;
                PropertyChangedEventHandler newHandler;
                do
                {
                    previousHandler = _propertyChanged;
                    newHandler = (PropertyChangedEventHandler)Delegate.Combine(previousHandler, value);
                }
                while (previousHandler != Interlocked.CompareExchange(ref _propertyChanged, newHandler, previousHandler));
            }
            remove
            {
                PropertyChangedEventHandler previousHandler;
                PropertyChangedEventHandler newHandler;
                do
                {
                    previousHandler = _propertyChanged;
                    newHandler = (PropertyChangedEventHandler)Delegate.Remove(previousHandler, value);
                }
                while (previousHandler != Interlocked.CompareExchange(ref _propertyChanged, newHandler, previousHandler));
            }
        }

        /// <summary>
        /// Event that is invoked when calibration error occurred
        /// </summary>
        public event EventHandler<CalibrationErrorEventArgs> CalibrationError
        {
            add
            {
                EventHandler<CalibrationErrorEventArgs> previousHandler;
                EventHandler<CalibrationErrorEventArgs> newHandler;
                do
                {
                    previousHandler = _calibrationError;
                    newHandler = (EventHandler<CalibrationErrorEventArgs>)Delegate.Combine(previousHandler, value);
                }
                while (previousHandler != Interlocked.CompareExchange(ref _calibrationError, newHandler, previousHandler));
            }
            remove
            {
                EventHandler<CalibrationErrorEventArgs> previousHandler;
                EventHandler<CalibrationErrorEventArgs> newHandler;
                do
                {
                    previousHandler = _calibrationError;
                    newHandler = (EventHandler<CalibrationErrorEventArgs>)Delegate.Remove(previousHandler, value);
                }
                while (previousHandler != Interlocked.CompareExchange(ref _calibrationError, newHandler, previousHandler));
            }
        }

        /// <summary>
        /// Microphone name.
        /// 
        /// Needed to show in callibration windows.
        /// </summary>
        public string MicrophoneName
        {
            // Prefers the remote client's device id whenever it is non-empty and falls back to the
            // local device name otherwise; Log picks between the same two values by a different
            // test.
            get
            {
                if (!String.IsNullOrEmpty(_audioDevice.RemoteClientDeviceId))
                {
                    return _audioDevice.RemoteClientDeviceId;
                }
                return _audioDevice.Name;
            }
        }

        /// <summary>
        /// Microphone description.
        /// 
        /// Needed to show in callibration windows.
        /// </summary>
        public string MicrophoneDescription
        {
            get { return _audioDevice.Description; }
        }

        /// <summary>
        /// Stage of calibration. 0 - calibration, 1 - checking volume, -1 - waiting.
        /// </summary>
        public int Stage
        {
            get { return _stage; }
            set
            {
                if (value != _stage)
                {
                    _stage = value;
                    OnChanged(CalibrationProperty.Stage);
                }
            }
        }

        /// <summary>
        /// Error of calibraion process.
        /// </summary>
        public CalibrationErrors Error
        {
            get { return _error; }
            // Unlike the other setters, this one notifies even when the value is unchanged, so
            // StartCalibration's reset to NoError always raises PropertyChanged.
            set
            {
                _error = value;
                OnChanged(CalibrationProperty.Error);
            }
        }

        /// <summary>
        /// User noise level
        /// </summary>
        public int NoiseLevel
        {
            get { return _noiseLevel; }
            set
            {
                if (value != _noiseLevel)
                {
                    _noiseLevel = value;
                    OnChanged(CalibrationProperty.NoiseLevel);
                }
            }
        }

        /// <summary>
        /// User sound level.
        /// </summary>
        public int SoundLevel
        {
            get { return _soundLevel; }
            set
            {
                if (value != _soundLevel)
                {
                    _soundLevel = value;
                    OnChanged(CalibrationProperty.SoundLevel);
                }
            }
        }

        /// <summary>
        /// User speech level.
        /// </summary>
        public int SpeechLevel
        {
            get { return _speechLevel; }
            set
            {
                if (value != _speechLevel)
                {
                    _speechLevel = value;
                    OnChanged(CalibrationProperty.SpeechLevel);
                }
            }
        }

        /// <summary>
        /// Max level in voice actually detected.
        /// </summary>
        public int MaxLevel
        {
            get { return _maxLevel; }
            set
            {
                if (value != _maxLevel)
                {
                    _maxLevel = value;
                    OnChanged(CalibrationProperty.MaxLevel);
                }
            }
        }

        /// <summary>
        /// SNR.
        /// </summary>
        public int SNR
        {
            get { return _snr; }
            set
            {
                if (value != _snr)
                {
                    _snr = value;
                    OnChanged(CalibrationProperty.Snr);
                }
            }
        }

        /// <summary>
        /// Volume of mixer.
        /// </summary>
        public int Volume
        {
            get { return _audioMixer.Volume; }
            // Writes straight to the mixer and always notifies. The getter reads the mixer live,
            // so a change made outside this class shows up on the next read without any notice.
            set
            {
                _audioMixer.Volume = value;
                OnChanged(CalibrationProperty.Volume);
            }
        }

        /// <summary>
        /// True when no calibration thread exists or the latest one has stopped. StartCalibration
        /// does not consult it itself, so a caller that wants one run at a time checks it first.
        /// </summary>
        internal bool CanCalibrationStart
        {
            get { return (_thread == null || _thread.ThreadState == ThreadState.Stopped); }
        }

        private bool IsDisposed()
        {
            return _disposed;
        }

        private void SetDisposed(bool disposed)
        {
            _disposed = disposed;
        }

        /// <summary>
        /// Starts a microphone calibration procedure.
        /// You have to close/end all applications that utilized microphone, before start calibration procedure, because microphone device will be busy.
        /// </summary>
        public void StartCalibration()
        {
            // The flag and error are reset before the thread starts, so a previous run's abort or
            // failure does not end this run at once.
            _abortCalibration = false;
            Error = CalibrationErrors.NoError;
            _thread = new Thread(ThreadProc);
            _thread.Name = nameof(StartCalibration) + @".thread";
            // Background, so the thread does not keep the process alive at exit.
            _thread.IsBackground = true;
            _thread.Start();
        }

        /// <summary>
        /// Aborts calibration immediately
        /// </summary>
        public void AbortCalibration()
        {
            // Error is set before the flag. The finished event reports Aborted only if Error is
            // still Aborted when the thread ends, and the thread notices the flag at its next loop
            // check, after any chunk read in progress completes.
            Error = CalibrationErrors.Aborted;
            _abortCalibration = true;
        }

        /// <summary>
        /// Dispose the current instance
        /// </summary>
        public void Dispose()
        {
            // Suppressing finalization skips the finalizer and its not-disposed notice once
            // disposal was explicit.
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Performs actual disposal each time Dispose() method is called.
        /// Frees all associated resources in suitable method.
        /// </summary>
        protected virtual void Dispose(bool isDisposing)
        {
            // The finally marks the instance disposed even if joining or aborting the thread
            // throws, so later Dispose calls do nothing.
            try
            {
                if (IsDisposed() == false)
                {
                    if (isDisposing == true)
                    {
                        // dispose everything disposable
                        if (_thread != null)
                        {
                            // Gives a running calibration up to 500 ms to finish.
                            bool isJoined = _thread.Join(500);
                            if (!isJoined)
                            {
                                // A thread still busy after 500 ms is aborted and its reference
                                // dropped, so CanCalibrationStart reports true afterwards.
                                _thread.Abort();
                                _thread = null;
                            }
                        }
                    }
                }
            }
            finally
            {
                SetDisposed(true);
            }
        }

        private void ThreadProc()
        {
            // 16000 Hz mono with NAudio's default 16 bits per sample, so AverageBytesPerSecond is
            // 16000 × 2 = 32000 bytes, or 32 bytes per millisecond.
            WaveFormat format = new WaveFormat(16000, 1);
            List<string> wavefileNames = new List<string>();

            // Log writes every WAV file into this folder, so it has to exist before the first
            // stage change or error.
            if (!Directory.Exists(Path.Combine(CommonConfiguration.TempPath, "CallibrationWiteWav")))
            {
                Directory.CreateDirectory(Path.Combine(CommonConfiguration.TempPath, "CallibrationWiteWav"));
            }

            try
            {
            RecordingStream stream = new RecordingStream(format);
            using (AudioStreamWriter writer = new AudioStreamWriter(stream, format))
            {
                // Maps the device to its wave-in index. The recorder is handed the writer, which
                // wraps the same stream that ReadBytes reads from.
                int deviceNumber = SoundControl.Instance.GetWaveInIndex(_audioDevice);
                using (AudioRecorder recorder = new AudioRecorder(deviceNumber, writer))
                {
                    PELVOVANContainer.CurrentLog.Info(String.Format("Active audio line: {0} | {1}%", _audioMixer.DeviceName, _audioMixer.Volume));
                    VolumeAdjuster volumeAdjuster = new VolumeAdjuster(format.SampleRate, format.BitsPerSample);

                    PELVOVANContainer.CurrentLog.Info("Микрофон FrontEnd -> старт");
                    recorder.StartRecording();

                    // Starts from full volume. The first 100 ms, 3200 bytes, are kept for the WAV
                    // log but never handed to the adjuster.
                    Volume = 100;
                    byte[] rawArray = ReadBytesForDuration(stream, 100);
                    // False for the first Handle call after the start or after any volume change,
                    // true for every call after that.
                    bool firstPacket = false;
                    // DateTime.MaxValue means not started: now minus MaxValue is negative, so the
                    // timeout tests below cannot fire until a stage sets the time.
                    DateTime? stageStartTime = DateTime.MaxValue,
                        volumeCheckStartTime = DateTime.MaxValue;
                    List<byte> wavefileData = new List<byte>();

                    // Here the flag is set directly rather than through SetError. No
                    // CalibrationError is raised, the loop below never runs, Error stays NoError,
                    // and the finished event reports Failed.
                    if (rawArray == null)
                    {
                        PELVOVANContainer.CurrentLog.Error(String.Format(
                            "SoundLevelCallibrator. BufferSize ({0}) in volumeadjuster is too huge",
                            volumeAdjuster.BufferSize));
                        _abortCalibration = true;
                    }
                    else
                    {
                        PELVOVANContainer.CurrentLog.Info("Начало принятия данных");
                        wavefileData.AddRange(rawArray);
                    }

                    // Ends either when the adjuster needs no more data, which yields Succeeded, or
                    // when any path sets the abort flag.
                    while (volumeAdjuster.NeedsData && !_abortCalibration)
                    {
                        byte[] array = ReadBytes(stream, volumeAdjuster.BufferSize);
                        wavefileData.AddRange(array);

                        // The adjuster works on volume scaled by 100: mixer volume 75 is passed as
                        // 7500, and a returned 6230 becomes mixer volume 62 through integer
                        // division.
                        int currentVolume = Volume * 100;
                        int checkResult = volumeAdjuster.Handle(array, firstPacket, currentVolume);
                        firstPacket = true;

                        // After a change the next 100 ms are read and logged but not analysed, and
                        // firstPacket is cleared for the next Handle call.
                        if (checkResult != currentVolume)
                        {
                            Volume = checkResult / 100;
                            rawArray = ReadBytesForDuration(stream, 100);
                            firstPacket = false;
                            wavefileData.AddRange(rawArray);
                        }

                        // Each setter raises PropertyChanged only when its value changed, so
                        // listeners see just the figures that moved in this chunk.
                        MaxLevel = volumeAdjuster.MaxLevel;
                        NoiseLevel = volumeAdjuster.NoiseLevel;
                        SNR = volumeAdjuster.SNRdB;
                        SoundLevel = volumeAdjuster.SoundLevel;
                        SpeechLevel = volumeAdjuster.SpeechLevel;

                        PELVOVANContainer.CurrentLog.Debug(String.Format("Stage = {0}, volume = {1}, MaxLevel = {2}, NoiseLevel = {3}, SNR = {4}, SoundLevel = {5}, SpeechLevel = {6}",
                             volumeAdjuster.Stage, Volume, MaxLevel, NoiseLevel, SNR, SoundLevel, SpeechLevel));

                        // Detects a volume change 
                        if (Stage != volumeAdjuster.Stage)
                        {
                            // Entering stage 0 starts the no-signal timer.
                            if (volumeAdjuster.Stage == 0)
                            {
                                volumeCheckStartTime = DateTime.UtcNow;
                                PELVOVANContainer.CurrentLog.Info(
                                    String.Format("Set volumeCheckStartTime. Time = {0}", volumeCheckStartTime));
                            }
                            else if (volumeAdjuster.Stage == 1)
                            {
                                // Entering stage 1 starts the level-detection timer and resets the
                                // no-signal timer to MaxValue, which switches that check off from
                                // here on.
                                stageStartTime = DateTime.UtcNow;
                                volumeCheckStartTime = DateTime.MaxValue;
                                PELVOVANContainer.CurrentLog.Info(
                                    String.Format("Set stageStartTime. Time = {0}", stageStartTime));
                                // A volume of 0 is reported as SilenceDetectionFailure; otherwise
                                // a MaxLevel of 0 is reported as NoSignal.
                                if (Volume == 0)
                                {
                                    Log(format, wavefileData, wavefileNames);
                                    SetError(CalibrationErrors.SilenceDetectionFailure);
                                }
                                else if (MaxLevel == 0)
                                {
                                    Log(format, wavefileData, wavefileNames);
                                    SetError(CalibrationErrors.NoSignal);
                                }
                            }
                            //The check for the length of the checking volume
                            else if (volumeAdjuster.Stage == 2)
                            {
                                // Keeps stage 1 at least 4 s long: if it lasted 1.5 s, the thread
                                // sleeps the remaining 2.5 s before moving on.
                                DateTime currentTime = DateTime.UtcNow;
                                TimeSpan stageDuration = currentTime - (DateTime)stageStartTime;
                                PELVOVANContainer.CurrentLog.Info(String.Format("End checking volume, timestamp: {0}", currentTime));
                                //Because of delay will be beginning displaying main window, before gettin privilege to change volume, we need to sleep for a while
                                if (stageDuration < new TimeSpan(0, 0, 4))
                                {
                                    PELVOVANContainer.CurrentLog.Debug(String.Format("Stage 1 duration is {0}, have to sleep", stageDuration));
                                    Thread.Sleep(new TimeSpan(0, 0, 4) - stageDuration);
                                }
                            }
                            // Slows down the calibration process. It allows not to miss the calibration changes
                            if (Stage != -1 && Stage != 2)
                            {
                                // Log runs before Stage is updated, so the file is named for the
                                // stage that just ended and holds all audio since the previous
                                // file. Leaving stage -1 or 2 writes no file, and that audio
                                // carries into the next one.
                                Log(format, wavefileData, wavefileNames);
                            }
                            // Stored only after the timers and Log above, which depend on the old
                            // value.
                            Stage = volumeAdjuster.Stage;
                        }

                        // Checks the existence of a signal 
                        TimeSpan volumeCheckDuration = DateTime.UtcNow -
                                (DateTime)volumeCheckStartTime;
                        // Past the _maxCalibrationTime threshold, a MaxLevel of 0 gives NoSignal
                        // and any other value gives SilenceDetectionFailure. The check below on
                        // stageStartTime gives LevelDetectionFailure, and both stay silent while
                        // their start time is MaxValue.
                        if (volumeCheckDuration.Seconds > _maxCalibrationTime)
                        {
                            if (MaxLevel == 0)
                            {
                                Log(format, wavefileData, wavefileNames);
                                SetError(CalibrationErrors.NoSignal);
                            }
                            else
                            {
                                Log(format, wavefileData, wavefileNames);
                                SetError(CalibrationErrors.SilenceDetectionFailure);
                            }
                        }

                        // Проверка срабатывания таймера калибровки
                        if ((DateTime.UtcNow - (DateTime)stageStartTime).Seconds > _maxCalibrationTime)
                        {
                            Log(format, wavefileData, wavefileNames);
                            SetError(CalibrationErrors.LevelDetectionFailure);
                        }
                    }
                    // Reached on both success and abort. SoundLevel is then set to 0, which
                    // notifies listeners if it was not zero already.
                    recorder.StopRecording();
                    PELVOVANContainer.CurrentLog.Info("Микрофон FrontEndRecord -> стоп");
                    volumeAdjuster.Close();
                    SoundLevel = 0;
                }
            }
            }
            catch (PELVOVANInternalErrorException ex)
            {
                // Only this exception type is caught; ReadBytes throws it after repeated empty
                // reads. SetError turns it into NoSignal and sets the abort flag, so the finished
                // event reports Failed.
                PELVOVANContainer.CurrentLog.Error(ex.Message);
                SetError(CalibrationErrors.NoSignal);
            }

            // Raised only when someone subscribed, on the calibration thread, after every WAV file
            // of the run is written. Its log line lists each path Log produced.
            if (_calibrationFinished != null)
            {
                // An abort maps to Aborted only when Error is Aborted. Any other error gives
                // Failed, and a loop that ends without the abort flag gives Succeeded.
                CalibrationFinishStates internalFinishState = Error == CalibrationErrors.Aborted ? CalibrationFinishStates.Aborted : CalibrationFinishStates.Failed;
                CalibrationFinishedEventArgs calibrationFinishedEventArgs = new CalibrationFinishedEventArgs() { FinishState = _abortCalibration ? internalFinishState : CalibrationFinishStates.Succeeded };
                PELVOVANContainer.CurrentLog.Info(String.Format("MicrophoneCalibrator: finished with {0} and wave files {1}", calibrationFinishedEventArgs.FinishState, String.Join("; ", wavefileNames)));
                _calibrationFinished(this, calibrationFinishedEventArgs);
            }
        }

        private void Log(WaveFormat format, List<byte> wavefileData, List<string> wavefileNames)
        {
            // The device label uses the remote client device id when WTSInfo.WTSClientName is
            // non-empty, otherwise the local device name.
            string microphoneDescription = !String.IsNullOrEmpty(WTSInfo.WTSClientName) ? _audioDevice.RemoteClientDeviceId : _audioDevice.Name;
            // The name joins a UTC timestamp, the device label, the current Stage number and a
            // suffix for stages 0 and 1, so a stage-1 file ends in "-1-check.wav".
            string wavefilename = String.Format("{0}-{1}-{2}{3}.wav", DateTime.UtcNow.ToString("y(MM)-dd-HH-mm-ss-ffff"), microphoneDescription, Stage,
                Stage == 0 ? "-brefore" : Stage == 1 ? "-check" : String.Empty);

            // Device labels may contain characters that file names forbid; each one is replaced
            // with '_' before the path is built.
            char[] invalidPathChars = Path.GetInvalidFileNameChars();
            foreach (char invalidPathChar in invalidPathChars)
            {
                wavefilename = wavefilename.Replace(invalidPathChar, '_');
            }

            string callibrationwiteWavPath = Path.Combine(CommonConfiguration.TempPath, "CallibrationWiteWav", wavefilename);
            // Adds the path to the run's list, which the finished log prints.
            wavefileNames.Add(callibrationwiteWavPath);
            using (WaveFileWriter wr = new WaveFileWriter(callibrationwiteWavPath, format))
            {
                // The whole buffer goes into one file and is then cleared, so consecutive files
                // cover back-to-back stretches of audio without overlap.
                byte[] bytes = wavefileData.ToArray();
                wr.Write(bytes, 0, bytes.Length);
                wr.Flush();
                wavefileData.Clear();
            }
        }

        /// <summary>
        /// Raised on the thread that changed the property, which for most properties is the
        /// calibration thread; callers pass CalibrationProperty names.
        /// </summary>
        private void OnChanged(string propertyName)
        {
            if (_propertyChanged != null)
            {
                _propertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        //the procedure raises with timeout in msec making array timeout * 32bytes
        private byte[] ReadBytesForDuration(RecordingStream stream, int timeout)
        {
            // Accepts 0 to 10000 ms and returns null otherwise, which ThreadProc treats as a
            // reason to abort.
            if (timeout < 0 || timeout > 10000)
            {
                return null;
            }

            //timeout (msec) * soundFormat.AvgBytesPerSec (1000 msec = 1 sec) / 1000
            //read data from stream in the byte array
            int length = timeout * stream.Format.AverageBytesPerSecond / 1000;
            // With the 32000 bytes/s format, 100 ms gives 100 × 32000 / 1000 = 3200 bytes, and the
            // largest timeout, 10000 × 32000, still fits in an int. A timeout of 0 yields an empty
            // array.
            return ReadBytes(stream, length);
        }

        private byte[] ReadBytes(RecordingStream stream, int length)
        {
            // Counts consecutive empty reads; any read that returns data resets it.
            int zeroCounter = 0;

            byte[] buffer = new byte[length];

            int currentLength = 0;
            while (currentLength < length)
            {
                // A read may return fewer bytes than asked, so the loop keeps filling from the
                // current offset until the buffer is full.
                int read = stream.Read(buffer, currentLength, length - currentLength);
                currentLength += read;
                zeroCounter = (read == 0) ? zeroCounter + 1 : 0;

                // Protection against infinite loop
                if (zeroCounter > 10)
                {
                    // ThreadProc catches this and reports NoSignal before raising
                    // CalibrationFinished.
                    throw new PELVOVANInternalErrorException("Proposed to be infinite loop in microphone reading");
                }

                // Sleeps 50 ms after every read, even one that filled the buffer, so each chunk
                // costs at least 50 ms. Eleven empty reads in a row take about half a second of
                // sleeps before the throw.
                Thread.Sleep(50);
            }
            return buffer;
        }

        /// <summary>
        /// SetError is only called with SilenceDetectionFailure, NoSignal and
        /// LevelDetectionFailure, so a run ended here reports Failed.
        /// </summary>
        private void SetError(CalibrationErrors error)
        {
            PELVOVANContainer.CurrentLog.Error(string.Format("MicrophoneCalibration:StartCalibration: Got an error {0}", error.ToString()));
            // Error is set before the flag and the event, so CalibrationError handlers already see
            // it in Error.
            Error = error;
            // Ends the loop at its next check, but the rest of the current pass still runs.
            _abortCalibration = true;
            _calibrationError?.Invoke(this, new CalibrationErrorEventArgs() { Error = error });
        }
    }
}
