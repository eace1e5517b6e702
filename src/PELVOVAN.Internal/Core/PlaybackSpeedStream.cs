/*
 * Wraps an IAudioStream as an NAudio WaveStream that plays it faster or slower by passing IEEE
 * float samples through a SoundTouch time-stretcher with pitch left at zero semitones. The
 * constructor builds a conversion chain: an ACM conversion to PCM when the source is
 * WAVE_FORMAT_EXTENSIBLE, then a conversion to float, and every read goes through that float
 * stream. SetPlaybackSpeed must run before a non-unity speed can work, because it creates
 * SoundTouch lazily and computes the source-to-output byte ratio. Length, Position and CurrentTime
 * use that ratio to convert between output and source coordinates. Read either copies float data
 * straight through or feeds a ratio-scaled, block-aligned chunk to SoundTouch and drains its
 * output into the caller's buffer, and Flush rebuilds the SoundTouch instance.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Text;
using System.Threading;
using PELVOVAN.Internal.Common;
using PELVOVAN.Internal.Common.Exceptions;
using PELVOVAN.Internal.Core.AudioStreams;
using PELVOVAN.Internal.Core.Helpers;
using NAudio.Wave;
using SoundTouch;
using NAudio.Wave;

namespace PELVOVAN.Internal.Core
{
    internal class PlaybackSpeedStream : WaveStream
    {
        /// <summary>
        /// Source bytes consumed per output byte. It stays 1.0 until SetPlaybackSpeed picks a speed
        /// away from 1. At speed 1.5 it becomes 1.5, so 12000 source bytes yield about 8000 output
        /// bytes.
        /// </summary>
        private float _outputInputRatio;

        //conversion stream to convert the source stream to PCM
        private readonly ConversionStream _sourceAcmStream;

        //conversion stream to convert the source stream to float for SoundTouch
        private readonly ConversionStream _sourceFloatStream;

        //the SoundTouch wrapper, processing the float data
        private SoundTouchSharp _soundTouch;
        /// <summary>
        /// Created together with the SoundTouch instance on the first non-unity speed.
        /// ApplyTimeStretchProfile copies its values into SoundTouch settings.
        /// </summary>
        private TimeStretchProfile _timeStretchProfile;
        /// <summary>
        /// Requested tempo factor. Read compares it with 1 within 0.01 to choose between
        /// pass-through and SoundTouch processing.
        /// </summary>
        private float _playbackSpeed;

        public PlaybackSpeedStream(IAudioStream sourceStream)
        {
            // Only extensible-encoded sources get the ACM step. Any other source goes straight
            // into the float conversion, and _sourceAcmStream stays null.
            if (sourceStream.Format.Encoding == WaveFormatEncoding.Extensible)
            {
                this._sourceAcmStream = new ConversionStreamAcm(sourceStream, WaveFormatFactory.CreatePcmFormat(), ConversionStream.AccessMode.Sequential);
            }

            IAudioStream pcmStream = this._sourceAcmStream;
            if (pcmStream == null)
            {
                pcmStream = sourceStream;
            }

            // Requests 16 kHz stereo IEEE float, which is 4 bytes per channel and 8 bytes per
            // frame. FloatSamples and BytesPerFloatSample depend on that 4-byte width.
            this._sourceFloatStream = new AudioConversionStreamFloat(pcmStream, WaveFormat.CreateIeeeFloatWaveFormat(16000, 2));
            this._outputInputRatio = 1.0f;
            this._playbackSpeed = 1.0f;
        }

        /// <summary>
        /// Stream.Dispose suppresses finalization, so this runs only for an instance that was never
        /// disposed. It releases the streams and SoundTouch, then reports that the instance was
        /// left undisposed.
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1063:ImplementIDisposableCorrectly", Justification = "Dispose fuse")]
        ~PlaybackSpeedStream()
        {
            this.Dispose(false);
            PELVOVANObjectNotDisposedException.NotifyNotDisposed(this, null);
        }

        private EventHandler<WaveStreamPositionEventArgs> _streamPosition;
        public event EventHandler<WaveStreamPositionEventArgs> StreamPosition
        {
            add
            {
                // Lock-free subscribe: build the combined delegate and swap it in with
                // CompareExchange. If another thread changed the field between the read and the
                // swap, the loop retries with the newer value, so no handler is lost.
                EventHandler<WaveStreamPositionEventArgs> initialHandler = this._streamPosition;
                EventHandler<WaveStreamPositionEventArgs> comparandHandler;
                do
                {
                    comparandHandler = initialHandler;
                    EventHandler<WaveStreamPositionEventArgs> newHandler = (EventHandler<WaveStreamPositionEventArgs>)Delegate.Combine(comparandHandler, value);
                    initialHandler = Interlocked.CompareExchange(ref this._streamPosition, newHandler, comparandHandler);
                }
                while (initialHandler != comparandHandler);
            }
            remove
            {
                // Same compare-and-retry loop as add, using Delegate.Remove, so concurrent
                // unsubscribes don't overwrite each other.
                EventHandler<WaveStreamPositionEventArgs> initialHandler = this._streamPosition;
                EventHandler<WaveStreamPositionEventArgs> comparandHandler;
                do
                {
                    comparandHandler = initialHandler;
                    EventHandler<WaveStreamPositionEventArgs> newHandler = (EventHandler<WaveStreamPositionEventArgs>)Delegate.Remove(comparandHandler, value);
                    initialHandler = Interlocked.CompareExchange(ref this._streamPosition, newHandler, comparandHandler);
                }
                while (initialHandler != comparandHandler);
            }
        }

        private EventHandler<AudioLevelEventArgs> _audioLevelChanged;
        public event EventHandler<AudioLevelEventArgs> AudioLevelChanged
        {
            add
            {
                // Same lock-free combine-and-retry pattern as StreamPosition.
                EventHandler<AudioLevelEventArgs> initialHandler = this._audioLevelChanged;
                EventHandler<AudioLevelEventArgs> comparandHandler;
                do
                {
                    comparandHandler = initialHandler;
                    EventHandler<AudioLevelEventArgs> newHandler = (EventHandler<AudioLevelEventArgs>)Delegate.Combine(comparandHandler, value);
                    initialHandler = Interlocked.CompareExchange(ref this._audioLevelChanged, newHandler, comparandHandler);
                }
                while (initialHandler != comparandHandler);
            }
            remove
            {
                // Same lock-free remove-and-retry pattern as StreamPosition.
                EventHandler<AudioLevelEventArgs> initialHandler = this._audioLevelChanged;
                EventHandler<AudioLevelEventArgs> comparandHandler;
                do
                {
                    comparandHandler = initialHandler;
                    EventHandler<AudioLevelEventArgs> newHandler = (EventHandler<AudioLevelEventArgs>)Delegate.Remove(comparandHandler, value);
                    initialHandler = Interlocked.CompareExchange(ref this._audioLevelChanged, newHandler, comparandHandler);
                }
                while (initialHandler != comparandHandler);
            }
        }

        /// <summary>
        /// Returns _outputInputRatio, the source-bytes-per-output-byte value that Read uses to size
        /// its input.
        /// </summary>
        public float InputOutputRatio => this._outputInputRatio;

        /// <summary>
        /// Output keeps the float stream's format, because SoundTouch returns the same sample
        /// layout it is fed.
        /// </summary>
        public override WaveFormat WaveFormat => this._sourceFloatStream.Format;

        public override long Length
        {
            // Reports output length by dividing the source length by the ratio. For example, 64000
            // source bytes at ratio 1.5 give 42666.
            get { return (long)((double)this._sourceFloatStream.Length / (double)this._outputInputRatio); }
        }

        public override long Position
        {
            get 
            { 
                // Maps the source position to output coordinates. For example, source byte 12000
                // at ratio 1.5 reads as 8000.
                return (long)((double)this._sourceFloatStream.Position / (double)this._outputInputRatio); 
            }
            set
            {
                // Reverse mapping: output position 8000 at ratio 1.5 seeks the float stream to
                // 12000.
                long floatStreamPosition = (long)Math.Round(value * this._outputInputRatio);
                this._sourceFloatStream.SetPosition(floatStreamPosition);
            }
        }

        public override TimeSpan CurrentTime
        {
            get
            {
                // Divides source ticks by the ratio, so 3 s of source at ratio 1.5 reports 2 s.
                return new TimeSpan((long)(this._sourceFloatStream.CurrentTime.Ticks / this._outputInputRatio));
            }

            set
            {
                // Multiplies by the ratio to find the source time to seek to: 2 s of output maps
                // to 3 s of source at ratio 1.5.
                TimeSpan floatStreamPosition = new TimeSpan((long)Math.Round(value.Ticks * this._outputInputRatio));
                this._sourceFloatStream.SetCurrentTime(floatStreamPosition);
            }
        }

        /// <summary>
        /// The source stream in IEEE float format
        /// </summary>
        public IAudioStream BaseStream => this._sourceFloatStream;

        /// <summary>
        /// Sets the playback speed
        /// </summary>
        public void SetPlaybackSpeed(float tempo)
        {
            // The ratio below divides the source length by a length derived from it, so an empty
            // stream is rejected before anything is changed.
            if (this._sourceFloatStream.Length == 0)
            {
                // Throw an exception if trying to set the Tempo on an empty stream.
                throw new PELVOVANInternalErrorException("SetPlaybackSpeed(): Setting the PlaybackSpeed on an empty stream makes no sense");
            }

            this._playbackSpeed = tempo;

            // Speeds within 0.01 of 1 reset the ratio to 1. An existing SoundTouch instance is
            // kept but bypassed by Read.
            if (Math.Abs(this._playbackSpeed - 1.0f) > 0.01)
            {
                // Created only once. Later calls reuse the instance and only reapply the profile
                // and recompute the ratio.
                if (this._soundTouch == null)
                {
                    // Only create the SoundTouch instance if the speed is not 1.0
                    this._soundTouch = new SoundTouchSharp();

                    // only default profile possible
                    this._soundTouch.SetTempoChange(0); 
                    this._soundTouch.SetPitchSemiTones(0);
                    this._soundTouch.SetRateChange(0);      

                    // Sample rate and channel count must match the float stream so SoundTouch
                    // splits the interleaved data into the right frames.
                    this._soundTouch.SetSampleRate(this._sourceFloatStream.Format.SampleRate);
                    this._soundTouch.SetChannels(this._sourceFloatStream.Format.Channels);

                    // some default profile
                    this._soundTouch.SetSetting(SoundTouchSharp.SoundTouchSettings.UseQuickSeek, 0);  // no quick seek
                    this._timeStretchProfile = new TimeStretchProfile()
                    {
                        AAFilterLength = 128,
                        Description = "Default stretch time profile", 
                        Id = "Custom", 
                        Overlap = 20,
                        SeekWindow = 80,
                        Sequence = 20,
                        UseAAFilter = true
                    };
                }

                // set higher quality
                this.ApplyTimeStretchProfile();

                // Output length is the source length divided by speed, trimmed to whole blocks.
                // For example, 64000 bytes at speed 1.5 gives 42666.67, and subtracting the
                // remainder modulo 8 leaves 42664.
                float floatStreamLength = this._sourceFloatStream.Length / this._playbackSpeed;
                floatStreamLength -= (floatStreamLength % this._sourceFloatStream.Format.BlockAlign);

                // 64000 / 42664 ≈ 1.50009, which rounds to one decimal as 1.5.
                this._outputInputRatio = (float) (Math.Round((double)(this._sourceFloatStream.Length / floatStreamLength), 1));
                PELVOVANContainer.CurrentLog.Info(string.Format("PlaybackSpeed set to {0} (Ratio {1})", this._playbackSpeed, this._outputInputRatio));
            }
            else
            {
                this._outputInputRatio = 1.0f;
            }
        }

        public override void Flush()
        {
            // In pass-through mode SoundTouch may never have been created, so there is nothing to
            // reset.
            if (this._soundTouch != null)
            {
                this._soundTouch.Flush();

                //for weird reasons SoundTouchs SeqenceMs mode does not accept Flush(),
                //....  if a second StretchBlock is used. At least not if required sequence length does not change between two calls :/
                //... thus recreate the wrapper at every position change
                this._soundTouch.Dispose();
                // The new instance gets the base settings only. The tempo is set again at the
                // start of every SoundTouch Read.
                this._soundTouch = new SoundTouchSharp();
                this._soundTouch.SetTempoChange(0);     // only default profile possible
                this._soundTouch.SetPitchSemiTones(0);
                this._soundTouch.SetRateChange(0);

                this._soundTouch.SetSampleRate(this._sourceFloatStream.Format.SampleRate);
                this._soundTouch.SetChannels(this._sourceFloatStream.Format.Channels);

                // some default profile
                this._soundTouch.SetSetting(SoundTouchSharp.SoundTouchSettings.UseQuickSeek, 0);  // no quick seek
            }
        }

        public override int Read(byte[] destBuffer, int offset, int count)
        {
            int read = 0;
            // Pass-through whenever the speed is within 0.01 of 1. The float stream advances its
            // own position.
            if (Math.Abs(this._playbackSpeed - 1.0f) < 0.01)
            {
                // No speed modification, read directly from src stream
                read = this._sourceFloatStream.Read(destBuffer, offset, count);

                // Stream position is already set by BaseStream
            }
            else
            {
                // A non-unity speed set without SoundTouch existing cannot be processed, so the
                // call logs and returns 0 bytes.
                if (this._soundTouch == null)
                {
                    PELVOVANContainer.CurrentLog.Error(string.Format("## Read() called but SoundTouch not initialized. Playback speed changed to {0} ##", this._playbackSpeed));
                    return 0;
                }

                // At the end of the source, return 0 without touching SoundTouch or raising a
                // position event.
                long bytesRemaining = this._sourceFloatStream.Length - this._sourceFloatStream.Position;
                if (bytesRemaining == 0)
                {
                    return 0;
                }

                //Set tempo/playbackspeed at each read(). This is a bit hacky, but we can set this here without affecting the Length and Position properties
                this._soundTouch.SetTempo(this._playbackSpeed);

                //SoundTouch does some weird things with the number of samples etc - it basically uses the same number of input and output samples!
                //  To avoid that, we try to determine how many samples will actually be returned and feed SoundTouch with this no of samples
                int numBytesToReadForOutput = count;
                // Input is sized from the requested output times the ratio, then rounded up to a
                // whole block. For example, count 8001 at ratio 1.5 gives 12001, and 12001 % 8 = 1
                // adds 7 to reach 12008.
                int numBytesToReadForInput = (int)(numBytesToReadForOutput * this.InputOutputRatio);
                // Rounds up to the next whole block, so the result is always block-aligned.
                numBytesToReadForInput += (this._sourceFloatStream.Format.BlockAlign - numBytesToReadForInput % this._sourceFloatStream.Format.BlockAlign) % this._sourceFloatStream.Format.BlockAlign;

                // Near the end of the source, input is clamped to what remains and the expected
                // output shrinks by the ratio. For example, 6000 remaining bytes at ratio 1.5
                // expect 4000 output bytes.
                if (numBytesToReadForInput > bytesRemaining)
                {
                    numBytesToReadForInput = (int)bytesRemaining;
                    numBytesToReadForOutput = (int)(bytesRemaining / this.InputOutputRatio);
                }

                // Fresh buffers on each call: the input holds exactly the bytes to read, and the
                // output holds exactly the bytes expected back.
                ByteAndFloatsConverter resourceBuffer = new ByteAndFloatsConverter();
                ByteAndFloatsConverter destBuff = new ByteAndFloatsConverter();

                resourceBuffer.Bytes = new byte[numBytesToReadForInput];

                destBuff.Bytes = new byte[numBytesToReadForOutput];

                // read
                int bytesRead = this._sourceFloatStream.Read(resourceBuffer.Bytes, 0, numBytesToReadForInput);

               // If the source gives nothing, flush SoundTouch and end this call with 0.
               if (bytesRead == 0)
                {
                    // no more bytes to read: flush to empty buffers
                    this._soundTouch.Flush();
                    return 0;
                }

                //Process
                this._soundTouch.PutSamples(resourceBuffer.Floats, this.FloatSamples(bytesRead));

                //Read
                uint numSamplesLeftToReturn = this.FloatSamples(numBytesToReadForOutput);

                //Create Output memory stream
                using (var destBuffStream = new MemoryStream(destBuffer, offset, destBuffer.Length - offset, true))
                {
                    // Runs once.
                    do
                    {
                        uint received;
                        do
                        {
                            // Each call fills destBuff from its start with at most the frames
                            // still owed, and those bytes are then appended to the caller's
                            // buffer. The loop ends when SoundTouch has nothing more or the
                            // request is met.
                            received = this._soundTouch.ReceiveSamples(destBuff.Floats, numSamplesLeftToReturn);

                            numSamplesLeftToReturn -= received;

                            read += this.BytesPerFloatSample(received);

                            destBuffStream.Write(destBuff.Bytes, 0, this.BytesPerFloatSample(received));
                        }
                        while (received > 0 && numSamplesLeftToReturn > 0);

                        // Once the source is fully consumed, Flush makes SoundTouch release its
                        // buffered tail. That tail is drained until the request is met or
                        // SoundTouch returns nothing.
                        if (this._sourceFloatStream.Position == this._sourceFloatStream.Length)
                        {
                            // no more bytes to read
                            this._soundTouch.Flush();
                            while (numSamplesLeftToReturn > 0)
                            {
                                received = this._soundTouch.ReceiveSamples(destBuff.Floats, numSamplesLeftToReturn);

                                if (received == 0) { break; }

                                numSamplesLeftToReturn -= received;
                                read += this.BytesPerFloatSample(received);

                                destBuffStream.Write(destBuff.Bytes, 0, this.BytesPerFloatSample(received));
                            }
                        }
                    } while (false);
                }
            }

            // Reached after both the pass-through and the SoundTouch paths, so every such Read
            // posts a position update.
            this.RaiseStreamPosition();

            return read;
        }

        /// <summary>
        /// Disposes this WaveStream
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // Releases the float stream, the ACM stream and SoundTouch. SoundTouch is set to null
            // so a later Flush or Read sees no instance.
            if (this._sourceFloatStream != null)
            {
                this._sourceFloatStream.Dispose();
            }
            if (this._sourceAcmStream != null)
            {
                this._sourceAcmStream.Dispose();
            }
            if (this._soundTouch != null)
            {
                this._soundTouch.Dispose();
                this._soundTouch = null;
            }

            base.Dispose(disposing);
        }

        //////////////////////////////////////////////////////////////////////////////////////////
        /// <summary>
        /// Calculates the audio level (based on the media format) of the samples contained in the specified buffer.
        /// </summary>
        //////////////////////////////////////////////////////////////////////////////////////////
        private void RaiseAudioLevelChanged(byte[] pData, int index, int bytes)
        {
            // An empty or negative byte count produces no event.
            if (bytes < 1)
            {
                return;
            }

            // The whole leading `bytes` span of pData is measured.
            double audioLevel = AudioHelper.GetIEEEFloatAudioLevel(pData, bytes);

            //--- calling the subscriber ---------------------
            try
            {
                if (this._audioLevelChanged != null)
                {
                    // Maps the measured level onto the reported scale: an audioLevel of -20 gives
                    // 100 - 40 = 60.
                    int level = 100 + (int)(audioLevel * 2);

                    // Any exception a subscriber throws is caught below, so it never reaches the
                    // code that measured the level.
                    this._audioLevelChanged(this, new AudioLevelEventArgs() { AudioLevel = level });
                }
            }
            catch
            {
                // never raise an exception from a callback
            }
        }

        //////////////////////////////////////////////////////////////////////////////////////////
        /// <summary>
        /// Calls back the event handler if at least one is registered. If not, simply returns.
        /// </summary>
        /// <remarks>
        /// The event handler is called on a different thread, so no streaming locks are held.
        /// </remarks>
        //////////////////////////////////////////////////////////////////////////////////////////
        private void RaiseStreamPosition()
        {
            // With subscribers and a reporting context, the callback is posted to that context, so
            // handlers don't run inside the Read that triggered them. With subscribers but no
            // context, only an error is logged and no event is raised.
            if ((this._streamPosition != null) && PELVOVANContainer.ReportingSynchronizationContext != null)
            {
                ExtendedSendOrPostCallback eventArgs = new ExtendedSendOrPostCallback()
                { 
                    StackInfo = "Speedmanipulated StreamPosition", 
                    TimeStamp = DateTime.UtcNow, 
                    Method = this.RaiseStreamPosition
                };

                PELVOVANContainer.ReportingSynchronizationContextPost(eventArgs);
            }
            else if (this._streamPosition != null)
            {
                PELVOVANContainer.CurrentLog.Error("## Reporting SynchronizationContext not set: Fixme ##");
            }
        }

        /// <summary>
        /// Performance optimized to only apply necessary settings
        /// </summary>
        private void ApplyTimeStretchProfile()
        {
            // Near normal speed, anti-aliasing, overlap, sequence and seek window are all set to
            // 0.
            if (Math.Abs(this._playbackSpeed - 1.0f) < 0.01)
            {
                // normal processing: Disable all
                this._soundTouch.SetSetting(SoundTouchSharp.SoundTouchSettings.UseAntiAliasing, 0);
                this._soundTouch.SetSetting(SoundTouchSharp.SoundTouchSettings.AntiAliasingFilterLength, 0); // off
                this._soundTouch.SetSetting(SoundTouchSharp.SoundTouchSettings.OverlapMs, 0); // off
                this._soundTouch.SetSetting(SoundTouchSharp.SoundTouchSettings.SequenceMs, 0);       // force default
                this._soundTouch.SetSetting(SoundTouchSharp.SoundTouchSettings.SeekWindowMs, 0);     // force default
                return;
            }

            // Otherwise the profile values are applied. The default profile enables the AA filter
            // with length 128, overlap 20 ms, sequence 20 ms and seek window 80 ms.
            this._soundTouch.SetSetting(SoundTouchSharp.SoundTouchSettings.UseAntiAliasing, this._timeStretchProfile.UseAAFilter ? 1 : 0);
            this._soundTouch.SetSetting(SoundTouchSharp.SoundTouchSettings.AntiAliasingFilterLength, this._timeStretchProfile.AAFilterLength);
            this._soundTouch.SetSetting(SoundTouchSharp.SoundTouchSettings.OverlapMs, this._timeStretchProfile.Overlap);
            this._soundTouch.SetSetting(SoundTouchSharp.SoundTouchSettings.SequenceMs, this._timeStretchProfile.Sequence);
            this._soundTouch.SetSetting(SoundTouchSharp.SoundTouchSettings.SeekWindowMs, this._timeStretchProfile.SeekWindow);
        }

        private uint FloatSamples(int numBytes)
        {
            // Converts bytes to frames, assuming 4-byte floats: 12000 bytes over 2 channels gives
            // 1500.
            return (uint)(numBytes / 4 / this._sourceFloatStream.Format.Channels);
        }

        private int BytesPerFloatSample(uint numSamples)
        {
            // Inverse of FloatSamples: 1500 frames over 2 channels gives 12000 bytes.
            return (int)(numSamples * 4 * this._sourceFloatStream.Format.Channels);
        }

        private void RaiseStreamPosition(object state)
        {
            if (this._streamPosition != null)
            {
                // CurrentTime is read when this callback runs, not when it was posted, so it
                // reports the output-time position at that moment.
                this._streamPosition(this, new WaveStreamPositionEventArgs() { Position = this.CurrentTime });
            }
        }
    }
}
