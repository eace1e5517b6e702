using System;
using System.IO;
using System.Linq;
using System.Threading;
using NAudio.Wave;
using PELVOVAN.Internal.Core;
using PELVOVAN.Internal.Core.AudioStreams;
using PELVOVAN.Tests.DataManagement;
using Xunit;

namespace PELVOVAN.Tests.Core
{
    // The recorder reads the configuration, so this test shares the configuration tests'
    // collection and writes the same repository files (named by the keys of the hidden-string
    // stand-in) before the first read.
    [Collection("Configuration")]
    public class RecordingFromFileTests
    {
        [Fact]
        public void RecordingFromAWaveFileWritesItsSoundIntoTheRecordingStream()
        {
            CeDataSiteFixture.WriteConfiguration();

            WaveFormat pcm = WaveFormatFactory.CreatePcmFormat();
            byte[] sound = Enumerable.Range(0, pcm.AverageBytesPerSecond / 4).Select(i => (byte)(i % 251 + 1)).ToArray();
            string file = WriteWaveFile(pcm, sound);

            var recorded = new RecordingStream(pcm);
            RecordingStoppedEventArgs stopped = null;
            try
            {
                using (var writer = new AudioStreamWriter(recorded, pcm))
                using (var recorder = new AudioRecorder(file, writer))
                {
                    recorder.RecordingStopped += (s, e) => stopped = e;
                    recorder.StartRecording();
                    Thread.Sleep(600);
                    recorder.StopRecording();
                }
            }
            finally
            {
                File.Delete(file);
            }

            byte[] data = recorded.ToArray();
            Assert.NotNull(stopped);
            Assert.Null(stopped.Exception);
            Assert.True(data.Length > sound.Length, "silence follows the end of the file");
            Assert.Equal(sound, data.Take(sound.Length).ToArray());
        }

        [Fact]
        public void DisposingWhileRecordingStopsTheRecordingFirst()
        {
            CeDataSiteFixture.WriteConfiguration();

            WaveFormat pcm = WaveFormatFactory.CreatePcmFormat();
            string file = WriteWaveFile(pcm, new byte[pcm.AverageBytesPerSecond / 4]);

            RecordingStoppedEventArgs stopped = null;
            try
            {
                using (var writer = new AudioStreamWriter(new RecordingStream(pcm), pcm))
                {
                    var recorder = new AudioRecorder(file, writer);
                    recorder.RecordingStopped += (s, e) => stopped = e;
                    recorder.StartRecording();
                    Thread.Sleep(300);
                    recorder.Dispose();
                }
            }
            finally
            {
                File.Delete(file);
            }

            Assert.NotNull(stopped);
            Assert.Null(stopped.Exception);
        }

        // Writes the sound to a new temporary WAV file in the given format and returns its path.
        private static string WriteWaveFile(WaveFormat format, byte[] sound)
        {
            string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".wav");
            using (var waveFile = new WaveFileWriter(file, format))
            {
                waveFile.Write(sound, 0, sound.Length);
            }

            return file;
        }
    }
}
