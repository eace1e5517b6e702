// Stand-in for SapiWrapperClr.PelvovanRecognizer, PelvovanAudioPlug and SapiWaveFormat (the C++/CLI
// speech recognizer of the engine). No engine runs here: the recognizer keeps its state, accepts
// audio and grammars, and EmulateRecognition hands the given text back as a recognition result
// through the Recognition event, in the result XML that PELVOVANRecognitionResult.Deserialize reads;
// its words share the audio the plug received since the previous result (offsets from the result's start).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Security;
using NAudio.Wave;
using PELVOVAN.Common;

namespace SapiWrapperClr
{
    public delegate void RecognitionHandler(string recognitionResult);

    public delegate void CommandHandler(string commandInfoXml);

    public delegate void HypothesisHandler(string text);

    public delegate void RecognizerStateChangeHandler(ushort active);

    public delegate void StreamHandler(uint streamNumber, ulong streamPosition);

    public delegate void InterferenceHandler(uint streamNumber, ulong streamPosition, ushort interference);

    /// <summary>
    /// The audio format handed to the engine.
    /// </summary>
    public class SapiWaveFormat
    {
        public SapiWaveFormat(WaveFormat waveFormat)
        {
            this.WaveFormat = waveFormat;
        }

        public WaveFormat WaveFormat { get; private set; }

        public int BlockAlign
        {
            get { return this.WaveFormat.BlockAlign; }
        }

        public int EncodingId
        {
            get { return (int)this.WaveFormat.Encoding; }
        }
    }

    /// <summary>
    /// The audio input of the recognizer: audio appended here is what the recognizer hears.
    /// </summary>
    public class PelvovanAudioPlug : IDisposable
    {
        private readonly IPelvovanLog log;
        private MemoryStream audio = new MemoryStream();

        public PelvovanAudioPlug(IPelvovanLog log)
        {
            this.log = log;
        }

        private SapiWaveFormat Format { get; set; }

        /// <summary>
        /// The length of the audio appended so far, in bytes.
        /// </summary>
        internal long Length
        {
            get { return this.audio == null ? 0 : this.audio.Length; }
        }

        public void Init(SapiWaveFormat format)
        {
            this.Format = format;
        }

        /// <summary>
        /// Appends audio; returns the number of bytes taken.
        /// </summary>
        public int AppendAudio(byte[] data, int bytesToWrite)
        {
            if (this.audio == null)
            {
                throw new ObjectDisposedException(typeof(PelvovanAudioPlug).Name);
            }

            int count = Math.Min(bytesToWrite, data.Length);
            this.audio.Write(data, 0, count);
            return count;
        }

        /// <summary>
        /// The bytes the plug received and the bytes the engine read of them (the engine here reads
        /// all it receives).
        /// </summary>
        public void GetStatistics(out ulong bytesReceived, out ulong bytesRead)
        {
            bytesReceived = (ulong)this.Length;
            bytesRead = bytesReceived;
        }

        public void Dispose()
        {
            if (this.audio != null)
            {
                this.audio.Dispose();
                this.audio = null;
            }
        }
    }

    /// <summary>
    /// The recognizer of the engine.
    /// </summary>
    public class PelvovanRecognizer : IDisposable
    {
        /// <summary>Error code of a call that needs an initialized, running recognizer.</summary>
        public const int RecognizerNotActiveErrorCode = 282709;

        private readonly IPelvovanLog log;
        private readonly Dictionary<ushort, byte[]> grammars = new Dictionary<ushort, byte[]>();
        private readonly Dictionary<ushort, bool> ruleStates = new Dictionary<ushort, bool>();
        private ushort nextRuleId = 1;
        private bool initialized;
        private bool running;
        private bool disposed;
        private uint streamNumber;
        private PelvovanAudioPlug audioPlug;
        private long resultEnd;

        public PelvovanRecognizer(IPelvovanLog log)
        {
            this.log = log;
        }

        public event RecognitionHandler Recognition;

        public event CommandHandler Command;

        public event RecognizerStateChangeHandler RecognizerStateChange;

        public event HypothesisHandler Hypothesis;

        public event StreamHandler StreamStart;

        public event StreamHandler StreamEnd;

        public event InterferenceHandler Interference;

        private string ProfileId { get; set; }

        private string EngineId { get; set; }

        private string Topic { get; set; }

        private string GrammarPath { get; set; }

        private bool DictationState { get; set; }

        private bool AdaptationActive { get; set; }

        private string DictationCursorContext { get; set; }

        private int DictationCursorPosition { get; set; }

        private string GrammarWordSequenceData { get; set; }

        private string AudioInputFile { get; set; }

        public void Initialize(string profileId, string engineId, string topic, string grammarPath)
        {
            this.CheckNotDisposed();
            this.ProfileId = profileId;
            this.EngineId = engineId;
            this.Topic = topic;
            this.GrammarPath = grammarPath;
            this.initialized = true;
        }

        public void ActivateAdaptation(bool active)
        {
            this.AdaptationActive = active;
        }

        public void SetAudioInputPlug(PelvovanAudioPlug plug)
        {
            this.audioPlug = plug;
            this.resultEnd = 0;
            this.AudioInputFile = null;
        }

        public void SetAudioInputFile(string audioPath)
        {
            if (!File.Exists(audioPath))
            {
                throw new FileNotFoundException("Audio input file not found.", audioPath);
            }

            this.AudioInputFile = audioPath;
        }

        public void StartRecognition()
        {
            this.CheckActive();
            if (!this.running)
            {
                this.running = true;
                this.streamNumber++;
                this.RecognizerStateChange?.Invoke(1);
                this.StreamStart?.Invoke(this.streamNumber, 0);
            }
        }

        public void StopRecognition()
        {
            if (this.running)
            {
                this.running = false;
                this.StreamEnd?.Invoke(this.streamNumber, this.audioPlug == null ? 0UL : (ulong)this.audioPlug.Length);
                this.RecognizerStateChange?.Invoke(0);
            }
        }

        /// <summary>
        /// Hands the text back as the recognition of an utterance, one word per blank-separated part.
        /// </summary>
        public void EmulateRecognition(string text)
        {
            this.CheckActive();
            if (text == null)
            {
                throw new ArgumentNullException("text");
            }

            long end = this.audioPlug == null ? 0 : this.audioPlug.Length;
            string result = CreateResultXml(text, end - this.resultEnd);
            this.resultEnd = end;
            this.Recognition?.Invoke(result);
        }

        public ushort LoadGrammarFromMemory(byte[] dataBuffer)
        {
            return this.AddGrammar(dataBuffer);
        }

        public ushort LoadSapiFormatGrammarFromMemory(byte[] dataBuffer)
        {
            return this.AddGrammar(dataBuffer);
        }

        public ushort LoadWC3FormatGrammarFromMemory(byte[] dataBuffer)
        {
            return this.AddGrammar(dataBuffer);
        }

        public void RemoveCustomGrammar(ushort ruleId)
        {
            this.grammars.Remove(ruleId);
            this.ruleStates.Remove(ruleId);
        }

        public void SetRuleState(ushort ruleId, bool active, string ruleName)
        {
            if (ruleId == 0)
            {
                this.DictationState = active;
            }
            else
            {
                this.ruleStates[ruleId] = active;
            }
        }

        public void SetDictationState(bool state)
        {
            this.DictationState = state;
        }

        public void SetGrammarState(ushort ruleId, bool state)
        {
            if (!this.grammars.ContainsKey(ruleId))
            {
                throw new PELVOVANClrRuntimeException(string.Format(CultureInfo.InvariantCulture, "Unknown grammar rule {0}.", ruleId));
            }

            this.ruleStates[ruleId] = state;
        }

        public void SetDictationCursorContext(string text, int cursorPosition)
        {
            this.DictationCursorContext = text;
            this.DictationCursorPosition = cursorPosition;
        }

        public void SetGrammarWordSequenceData(string text)
        {
            this.GrammarWordSequenceData = text;
        }

        public void AddWord(ushort ruleId, string pronunciation, string word, string category, string timestamp)
        {
            this.CheckActive();
        }

        public void ClearRule(ushort ruleId, string ruleName)
        {
            this.CheckActive();
        }

        public void Dispose()
        {
            this.StopRecognition();
            this.disposed = true;
            this.initialized = false;
            this.audioPlug = null;
        }

        private ushort AddGrammar(byte[] dataBuffer)
        {
            this.CheckActive();
            if (dataBuffer == null || dataBuffer.Length == 0)
            {
                throw new PELVOVANClrGrammarLoadException("The grammar is empty.");
            }

            ushort ruleId = this.nextRuleId++;
            this.grammars[ruleId] = dataBuffer;
            this.ruleStates[ruleId] = false;
            return ruleId;
        }

        private void CheckNotDisposed()
        {
            if (this.disposed)
            {
                throw new ObjectDisposedException(typeof(PelvovanRecognizer).Name);
            }
        }

        private void CheckActive()
        {
            this.CheckNotDisposed();
            if (!this.initialized)
            {
                throw new PELVOVANSapiException("The recognizer is not active.", RecognizerNotActiveErrorCode);
            }
        }

        private static string CreateResultXml(string text, long audioLength)
        {
            var words = new System.Text.StringBuilder();
            string[] graphemes = text.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            for (int i = 0; i < graphemes.Length; i++)
            {
                long offset = audioLength * i / graphemes.Length;
                words.AppendFormat(CultureInfo.InvariantCulture,
                    "<Word Grapheme=\"{0}\" AudioOffset=\"{1}\" AudioLength=\"{2}\" DisplayAttributes=\"02\" />",
                    SecurityElement.Escape(graphemes[i]), offset, (audioLength * (i + 1) / graphemes.Length) - offset);
            }

            return string.Format(CultureInfo.InvariantCulture,
                "<PELVOVANRecognitionResult Type=\"partial\"><Text DisplayAttributes=\"02\">{0}</Text><WordList>{1}</WordList></PELVOVANRecognitionResult>",
                SecurityElement.Escape(text),
                words);
        }
    }
}
