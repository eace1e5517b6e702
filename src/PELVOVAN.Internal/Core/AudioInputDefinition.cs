/*
 * Loads an audio input source from a path: a .wav file is used directly, while an .xml file names
 * the wav and lists timed tests to inject into audio input handling. Load picks the parser by
 * extension and returns null for an unknown extension or an unreadable document. GetWavPath is a
 * shortcut that keeps only the wav path.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using PELVOVAN.Internal.Common;
using PELVOVAN.Internal.Common.Testing;

namespace PELVOVAN.Internal.Core {
    class AudioInputDefinition {
        private readonly string m_wavPath;
        private readonly List<AudioInputTest> m_tests;

        /// <summary>
        /// Used for plain .wav input; Tests stays null.
        /// </summary>
        private AudioInputDefinition(string wavPath) {
            m_wavPath = wavPath;
        }

        private AudioInputDefinition(XmlDocument document, string workingDirectory) {
            // data
            var wavNode = document.SelectSingleNode(@"/data/wav");
            if (wavNode != null) {
                m_wavPath = wavNode.InnerText;
                // A relative path is resolved against the XML file's folder, so a wav value of
                // "a.wav" in "defs/t.xml" becomes "defs/a.wav".
                if (!Path.IsPathRooted(m_wavPath)) {
                    m_wavPath = Path.Combine(workingDirectory, m_wavPath);
                }
            }

            // tests
            try {
                var testsNode = document.SelectSingleNode(@"/data/tests");
                if (testsNode != null) {
                    // Tests is null when the document has no /data/tests node, and an empty list
                    // when that node has no children.
                    m_tests = new List<AudioInputTest>();
                    foreach (XmlNode node in testsNode.ChildNodes) {
                        var test = new AudioInputTest();

                        // test type
                        switch (node.Name) {
                            case @"HandleBuffersErrored":
                                test.Type = AudioInputTests.ErrorInHandleBuffer;
                                break;
                            case @"DelayHandleBuffers":
                                test.Type = AudioInputTests.DelayDataDelivery;
                                break;
                            case @"CloseDevice":
                                test.Type = AudioInputTests.CloseDevice;
                                break;
                        }

                        // attributes
                        if (node.Attributes != null) {
                            var timeAttribute = node.Attributes[@"time"];
                            if (timeAttribute != null) {
                                // Parsed as a TimeSpan, so "00:00:05" means five seconds; a bad
                                // value throws into the catch below.
                                test.Time = TimeSpan.Parse(timeAttribute.Value);
                            }

                            // The ms attribute is read only for DelayHandleBuffers nodes and
                            // becomes Parameter.
                            if (test.Type == AudioInputTests.DelayDataDelivery) {
                                var parameterAttribute = node.Attributes[@"ms"];
                                if (parameterAttribute != null) {
                                    test.Parameter = Int32.Parse(parameterAttribute.Value);
                                }
                            }
                        }

                        m_tests.Add(test);
                        PELVOVANContainer.CurrentLog.Info(@"Test " + test.Type + @" time is " + test.Time + @" parameter is " + test.Parameter);
                    }
                }
            }
            catch (Exception error) {
                // A parse failure stops reading further tests, but the tests already added and the
                // wav path are kept.
                PELVOVANContainer.CurrentLog.Error(@"Error loading test definition.", error);
            }
        }

        public string WavPath {
            get { return m_wavPath; }
        }

        public List<AudioInputTest> Tests {
            get { return m_tests; }
        }

        public static AudioInputDefinition Load(string path) {
            var extension = Path.GetExtension(path);
            if (extension == null) {
                return null;
            }

            // Extension matching ignores case, so .WAV and .Xml also load; a path without an
            // extension falls through to null.
            switch (extension.ToLowerInvariant()) {
                case @".wav": {
                        return new AudioInputDefinition(path);
                    }

                case @".xml": {
                        var document = new XmlDocument();
                        // With no resolver, loading does not fetch external DTDs or entities that
                        // the file refers to.
                        document.XmlResolver = null;
                        try {
                            document.Load(path);
                        }
                        catch (Exception error) {
                            PELVOVANContainer.CurrentLog.Error(String.Format(@"Failed to load '{0}'.", path), error);
                            return null;
                        }

                        return new AudioInputDefinition(document, Path.GetDirectoryName(path));
                    }
            }

            return null;
        }

        public static string GetWavPath(string path) {
            var definition = Load(path);
            return definition == null ? null : definition.WavPath;
        }
    }
}
