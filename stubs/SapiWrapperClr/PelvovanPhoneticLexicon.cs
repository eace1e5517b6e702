// Stand-in for SapiWrapperClr.PelvovanPhoneticLexicon and CRegisteredPhoneticLexicon (the C++/CLI
// phonetic lexicons of the engine). No engine runs here: an application lexicon is written as a
// "grapheme:phonemes" text file, phone ids are given back as they are, and registering a lexicon
// records it for the process.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using PELVOVAN.Common;

namespace SapiWrapperClr
{
    public class PelvovanPhoneticLexicon : IPhoneticLexicon, IDisposable
    {
        private readonly IPelvovanLog log;

        public PelvovanPhoneticLexicon(IPelvovanLog log)
        {
            this.log = log;
        }

        public string CreatePhoneticAppLex(List<LexiconEntry> lexiconEntries, ushort langID, string applexName)
        {
            return WriteAppLex(lexiconEntries, applexName);
        }

        public string CreatePhoneticAppLex(List<LexiconEntry> lexiconEntries, ushort langID)
        {
            return WriteAppLex(lexiconEntries, Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".applex"));
        }

        public string PhoneID2String(ushort langID, ushort alphabet, string phoneID)
        {
            return phoneID;
        }

        public void Dispose()
        {
        }

        internal static string WriteAppLex(List<LexiconEntry> lexiconEntries, string path)
        {
            using (var writer = new StreamWriter(path, false, Encoding.UTF8))
            {
                foreach (LexiconEntry entry in lexiconEntries)
                {
                    foreach (string phon in entry.PhonStr)
                    {
                        writer.WriteLine(entry.Grapheme + ":" + phon);
                    }
                }
            }

            return path;
        }
    }

    public static class CRegisteredPhoneticLexicon
    {
        private static readonly HashSet<string> Registered = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        private static IPelvovanLog log;

        public static void InitLogging(IPelvovanLog logger)
        {
            log = logger;
        }

        public static void RegisterPhoneticAppLex(ushort langID, string appLexFileName, string environmentId)
        {
            lock (Registered)
            {
                Registered.Add(langID + "|" + appLexFileName + "|" + environmentId);
            }
        }

        public static void UnRegisterPhoneticAppLex(ushort langID, string appLexFileName, string environmentId)
        {
            lock (Registered)
            {
                Registered.Remove(langID + "|" + appLexFileName + "|" + environmentId);
            }
        }
    }
}
