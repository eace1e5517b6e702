/*
 * Opens a virtual channel to the remote desktop client on construction and reads the session type
 * from it. It then asks the client for its audio input and playback devices, turning each returned
 * AudioDevice XML node into an AudioDevice. For input devices, sample rate and bit depth are
 * decoded from a packed SamplingRequest integer by ToSampleRateAndBitDepth. If construction fails,
 * the error is logged and ignored when the IGNOREINPUTDEVICECTRLEXCEPTION variable is set;
 * otherwise the object disposes itself and throws. After Dispose the channel field is null, and
 * both query methods then return null instead of a list.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Xml;
using PELVOVAN.Internal.Common;
using PELVOVAN.Internal.Common.Exceptions;
using NAudio.CoreAudioApi;

namespace PELVOVAN.Internal.Core
{
    internal sealed class InputDeviceCtrlVc : IDisposable
    {
        /// <summary>
        /// Assigned once, in the constructor; it is None when opening the channel or reading the
        /// client info failed.
        /// </summary>
        private readonly RemoteSessionType m_sessionType;

        // Manage the VC connection with the Server Session
        private VirtualChannelProxy m_vcConn;

        /// <summary>
        /// Open the input-device queriying channel
        /// </summary>
        public InputDeviceCtrlVc()
        {
            this.m_vcConn = new VirtualChannelProxy();

            // Open and the ClientInfo read share one try, so a failure in either ends up in the
            // same catch.
            try
            {
                this.m_vcConn.Open();
                this.m_sessionType = this.m_vcConn.ClientInfo.SessionType;
            }
            catch (Exception e)
            {
                // The readonly field must also be assigned on the failure path; None stands for
                // "no session information available".
                this.m_sessionType = RemoteSessionType.None;
                var variable = Environment.GetEnvironmentVariable("IGNOREINPUTDEVICECTRLEXCEPTION");
                // Only the text "true", in any letter case, suppresses the error; an unset
                // variable gives null, which never matches, so the throw path runs. When the error
                // is suppressed, m_vcConn is kept, so later queries go on to call QueryDevices,
                // whose exceptions are caught and logged.
                var ignorance = string.Equals(variable, "true", StringComparison.InvariantCultureIgnoreCase);
                if (ignorance)
                {
                    PELVOVANContainer.CurrentLog.Info($"{nameof(InputDeviceCtrlVc)}のイニシャライズに失敗しましたが、環境変数IGNOREINPUTDEVICECTRLEXCEPTIONが{variable}で指定されているので無視して処理を継続します");
                }
                else
                {
                    // Disposing before the throw suppresses finalization, so the finalizer will
                    // not later report this half-built object as undisposed.
                    this.Dispose();
                    // exception needs to be catched at the caller site.
                    throw new PELVOVANExceptionBase("InputDeviceCtrlVCの初期化に失敗。", e, true);
                }
            }
        }

        [SuppressMessage("Microsoft.Design", "CA1063:ImplementIDisposableCorrectly",
            Justification = "Dispose fuse")]
        ~InputDeviceCtrlVc()
        {
            // Runs only when Dispose was never called, because Dispose suppresses finalization. It
            // clears the channel and then reports the leak through NotifyNotDisposed.
            this.Dispose();
            PELVOVANObjectNotDisposedException.NotifyNotDisposed(this, null);
        }

        /// <summary>
        /// the runnning session type
        /// </summary>
        public RemoteSessionType SessionType => this.m_sessionType;

        /// <summary>
        /// get the audio-input-device (microphone) list from the remote client machine
        /// </summary>
        /// <returns>list of the audio-input-device (microphone)</returns>
        public List<AudioDevice> GetAudioInputDevices()
        {
            // A null channel means the object was disposed; null is returned instead of an empty
            // list, so callers must tell the two apart.
            if (this.m_vcConn == null)
            {
                PELVOVANContainer.CurrentLog.Warn("VC接続が無いので、入力デバイスリストの取得に失敗。");
                return null;
            }

            // Checked after the null test, so a local console session throws even when a channel
            // exists.
            if (!SystemParameters.IsRemoteSession)
            {
                throw new PELVOVANExceptionBase("リモートセッションでないと入力デバイスリストを取得できない。", null, true);
            }

            PELVOVANContainer.CurrentLog.Debug("Stub側に、入力デバイスリストを問い合わせ開始。");
            var inputDevices = new List<AudioDevice>();
            // Any exception from the query or from parsing is logged, and the devices collected so
            // far are still returned, so the list can be partial.
            try
            {
                // Query the client to get the list of input audio device
                var devsInfo = this.m_vcConn.QueryDevices(string.Empty);
                foreach (XmlNode deviceNode in devsInfo.ChildNodes)
                {
                    // The comparison is exact and case-sensitive; child nodes with any other name
                    // are skipped.
                    if (deviceNode.Name.Equals("AudioDevice"))
                    {
                        var dev = new AudioDevice(DeviceType.AudioInput);
                        var nameNode = deviceNode.SelectSingleNode("Name");
                        dev.Name = (nameNode != null) ? nameNode.InnerText : string.Empty;
                        var descriptionNode = deviceNode.SelectSingleNode("Description");
                        // A missing Name gives an empty string, and a missing Description falls
                        // back to the name.
                        dev.Description = (descriptionNode != null) ? descriptionNode.InnerText : dev.Name;
                        PELVOVANContainer.CurrentLog.Debug(
                            $"ローカルのデバイス情報、Name: {dev.Name}, Description: {dev.Description}");

                        var samplingRequest = deviceNode.SelectSingleNode("SamplingRequest");
                        // A missing or empty SamplingRequest is only logged, and the device is
                        // still added without a sample rate or bit depth being set here.
                        if (samplingRequest != null && !string.IsNullOrEmpty(samplingRequest.InnerText))
                        {
                            try
                            {
                                // int.Parse reads decimal text; non-numeric or overflowing text
                                // throws, which the inner catch logs, and the device is still
                                // added.
                                var samplingRequestNotation = int.Parse(samplingRequest.InnerText);
                                PELVOVANContainer.CurrentLog.Debug($"ローカルのサンプリング要求仕様 = {samplingRequestNotation}");
                                if (ToSampleRateAndBitDepth(dev, samplingRequestNotation))
                                {
                                    PELVOVANContainer.CurrentLog.Debug($" サンプリング周波数: {dev.SamplesPerSecond}Hz, 量子化ビット数: {dev.BitsPerSample}bit");
                                }
                                else
                                {
                                    PELVOVANContainer.CurrentLog.Warn($"{dev.Name}：サンプリング要求仕様に該当できるサンプリング周波数・量子化ビット数がない。");
                                }
                            }
                            catch (Exception)
                            {
                                PELVOVANContainer.CurrentLog.Error($"{dev.Name}の、サンプリング要求仕様のパース失敗。");
                            }
                        }
                        else
                        {
                            PELVOVANContainer.CurrentLog.Error($"{dev.Name}には、サンプリング要求仕様がかかれていない。");
                        }
                        // Every parsed device is marked Active and added, whatever the outcome of
                        // the sampling decode.
                        dev.State = DeviceState.Active;
                        inputDevices.Add(dev);
                    }
                }
            }
            catch (Exception e)
            {
                PELVOVANContainer.CurrentLog.Error("Stub側の、入力デバイスリスト取得処理でエラー発生。", e);
            }

            return inputDevices;
        }

        /// <summary>
        /// Works like GetAudioInputDevices, but passes "OnlyOut" to QueryDevices, creates
        /// AudioOutput devices and reads no SamplingRequest. It also returns null when disposed and
        /// a possibly partial list on error.
        /// </summary>
        public List<AudioDevice> GetPlaybackDevices()
        {
            if (this.m_vcConn == null)
            {
                PELVOVANContainer.CurrentLog.Warn("VC接続が無いので、出力デバイスリストの取得に失敗。");
                return null;
            }

            if (!SystemParameters.IsRemoteSession)
            {
                throw new PELVOVANExceptionBase("リモートセッションでないと入力デバイスリストを取得できない。", null, true);
            }

            PELVOVANContainer.CurrentLog.Debug("Stub側に、出力デバイスリストを問い合わせ開始。");
            var inputDevices = new List<AudioDevice>();
            try
            {
                // Query the client to get the list of input audio device
                var devsInfo = this.m_vcConn.QueryDevices("OnlyOut");

                foreach (XmlNode deviceNode in devsInfo.ChildNodes)
                {
                    if (deviceNode.Name.Equals("AudioDevice"))
                    {
                        var dev = new AudioDevice(DeviceType.AudioOutput);
                        var nameNode = deviceNode.SelectSingleNode("Name");
                        dev.Name = (nameNode != null) ? nameNode.InnerText : string.Empty;
                        var descriptionNode = deviceNode.SelectSingleNode("Description");
                        dev.Description = (descriptionNode != null) ? descriptionNode.InnerText : dev.Name;
                        PELVOVANContainer.CurrentLog.Debug(
                            $"ローカルのデバイス情報、Name: {dev.Name}, Description: {dev.Description}");

                        dev.State = DeviceState.Active;
                        inputDevices.Add(dev);
                    }
                }
            }
            catch (Exception e)
            {
                PELVOVANContainer.CurrentLog.Error("Stub側の、出力デバイスリスト取得処理でエラー発生。", e);
            }

            return inputDevices;
        }

        /// <summary>
        /// 関与できるリソースを解放する。
        /// </summary>
        public void Dispose()
        {
            // Only drops the reference to the channel proxy; afterwards both query methods return
            // null. Calling it again does nothing more than suppress finalization again.
            if (this.m_vcConn != null)
            {
                this.m_vcConn = null;
            }

            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Treats samplingRequest as 4-bit groups, the lowest for 11025 Hz up to the fifth for
        /// 96000 Hz. It scans from the highest group down and stops at the first nonzero shift
        /// result, so the highest nonzero group wins. Example: 0x300 shifted by 16 and by 12 gives
        /// 0, and shifted by 8 gives 3, so the rate is 44100 Hz and 3 &amp; 0xC is 0, giving 8
        /// bits. 0xC000 stops at shift 12 with 0xC, giving 48000 Hz and 16 bits. Zero reaches j ==
        /// 0 and returns false, leaving dev unchanged.
        /// </summary>
        private static bool ToSampleRateAndBitDepth(AudioDevice dev, int samplingRequest)
        {
            int[] samplePerSec = { 11025, 22050, 44100, 48000, 96000 };
            var j = samplePerSec.Length;
            int mask;
            while ((mask = samplingRequest >> (--j * 4)) == 0)
            {
                if (j == 0)
                {
                    return false;
                }
            }

            dev.SamplesPerSecond = samplePerSec[j];
            // 0xC tests the two upper bits of the chosen group; any bit set there selects 16 bits,
            // otherwise 8.
            dev.BitsPerSample = (mask & 0xC) > 0 ? 16 : 8;

            return true;
        }
    }
}
