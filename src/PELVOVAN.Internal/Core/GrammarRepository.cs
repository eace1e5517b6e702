/*
 * Keeps the recognizer's grammars in step with an ISapiGrammars engine. There is one built-in
 * select-and-say grammar holding navigation and text-block words, plus any number of custom
 * grammars loaded from byte buffers and tracked by Guid. Each change goes to the engine at once,
 * but a failed engine call mostly just marks the grammar, or the dictation state, as out of sync,
 * and SynchronizeWithSapi later re-pushes whatever is marked, or everything when
 * ForceSynchWithSapi is set. Each grammar keeps its own copy of its buffer and words, which is
 * what makes that replay possible. Numbers-only mode turns dictation and custom grammars off in
 * the engine while keeping their requested states, so leaving the mode restores them.
 */
using PELVOVAN.Internal.Common;
using PELVOVAN.Internal.Common.Exceptions;
using PELVOVAN.Internal.Core.DataTransferObjects;
using PELVOVAN.Internal.Core.Exceptions;
using PELVOVAN.Internal.Core.Interfaces;
using PELVOVAN.Internal.Common.Extensions;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using PELVOVAN.Internal.Common.Configuration;

namespace PELVOVAN.Internal.Core
{
    internal class GrammarRepository : IGrammarRepository
    {
        #region Fields

        private readonly ISapiGrammars sapiGrammars;
        private readonly List<CustomRule> customRules;
        /// <summary>
        /// Created in the constructor with the same engine and never replaced, so navigation and
        /// text-block words always go to the grammar with engine id 0.
        /// </summary>
        private readonly SelectAndSayRule selectAndSayRule;
        /// <summary>
        /// Value of IsDictationActive captured when numbers-only mode starts and written back to
        /// the engine when it ends; starts true.
        /// </summary>
        private bool dictationStateBeforeNumbersOnly = true;
        /// <summary>
        /// False after a dictation state change failed in the engine; SynchronizeWithSapi re-sends
        /// the state and sets it back to true.
        /// </summary>
        private bool dictationStateSynchronized = true;
        private bool isDictationActive;
        /// <summary>
        /// Set by ActivateNumbersOnly; SynchronizeWithSapi keeps dictation off in the engine while
        /// it is true.
        /// </summary>
        private bool numbersOnlyActive;
        private bool forceSynchWithSapi;
        /// <summary>
        /// Used as a file path: CustomRule reads that file to choose the W3C or SAPI loader for
        /// grammars added afterwards.
        /// </summary>
        private string grammarFile;

        #endregion Fields

        #region Constructors

        public GrammarRepository(ISapiGrammars sapi)
        {
            // A null engine is rejected here because every nested grammar calls through it.
            if (sapi == null)
                throw new PELVOVANExceptionBase(SessionStrings.Error_CreateGrammarRepository, null, true);

            sapiGrammars = sapi;
            customRules = new List<CustomRule>();
            selectAndSayRule = new SelectAndSayRule(sapi);
        }

        #endregion Constructors

        #region Properties

        #region Interface Members

        public bool ForceSynchWithSapi
        {
            get { return forceSynchWithSapi; }
            set { forceSynchWithSapi = value; }
        }

        public bool IsDictationActive
        {
            get { return isDictationActive; }
            set
            {
                // The requested state is stored before the engine calls, so it survives an engine
                // failure and is re-sent by SynchronizeWithSapi; the select-and-say grammar is
                // switched together with dictation.
                isDictationActive = value;
                try
                {
                    sapiGrammars.SetDictationState(value);
                    selectAndSayRule.ActivateGrammar(value);
                }
                catch (Exception)
                {
                    dictationStateSynchronized = false;
                }
            }
        }

        public string GrammarFile
        {
            get { return grammarFile; }
            set { grammarFile = value; }
        }

        #endregion Interface Members

        #endregion Properties

        #region Methods

        #region Interface Members

        #region Custom Rules

        /// <summary>
        /// Loads a custom grammar and returns its new Guid, which callers pass to
        /// ActivateCustomGrammar and RemoveCustomGrammar; the grammar starts inactive. If loading
        /// throws anything other than a lost remote connection, the exception escapes and the
        /// grammar is not added. After a lost connection it is added anyway, unloaded and marked
        /// invalid, and SynchronizeWithSapi loads it later from the stored buffer.
        /// </summary>
        public Guid AddCustomGrammar(Byte[] buffer)
        {
            var wrapper = new CustomRule(sapiGrammars);
            // GrammarFile is copied per grammar at load time; changing it later does not affect
            // grammars already added.
            if (!string.IsNullOrEmpty(GrammarFile))
                wrapper.GrammarFormat = GrammarFile;
            wrapper.LoadGrammarFromMemory(buffer);
            customRules.Add(wrapper);

            return wrapper.Id;
        }

        /// <summary>
        /// Unloads a custom grammar by Guid; an empty or unknown Guid is logged and rejected with
        /// ArgumentException.
        /// </summary>
        public void RemoveCustomGrammar(Guid id)
        {
            if (id == Guid.Empty)
            {
                var error = SessionStrings.Error_InvalidEmptyGuid;
                PELVOVANContainer.CurrentLog.Warn(error);
                throw new ArgumentException(error);
            }

            var grammar = customRules.Find(csg => csg.Id == id);
            if (grammar == null)
            {
                var error = string.Format(SessionStrings.Error_GrammarNotFound, id);
                PELVOVANContainer.CurrentLog.Warn(error);
                throw new ArgumentException(error);
            }

            grammar.UnloadGrammar();
            // UnloadGrammar clears Id whenever it returns normally, even after a logged engine
            // failure, so the entry is removed then; the engine errors it rethrows skip this step
            // and leave the entry in the list.
            if (grammar.Id == Guid.Empty)
                customRules.Remove(grammar);
        }

        /// <summary>
        /// Same validation and lookup as RemoveCustomGrammar; the requested state is stored on the
        /// grammar even if the engine call fails.
        /// </summary>
        public void ActivateCustomGrammar(Guid grammarId, bool active)
        {
            if (grammarId == Guid.Empty)
            {
                var error = SessionStrings.Error_InvalidEmptyGuid;
                PELVOVANContainer.CurrentLog.Warn(error);
                throw new ArgumentException(error);
            }

            var grammar = customRules.Find(csg => csg.Id == grammarId);
            if (grammar == null)
            {
                var error = string.Format(SessionStrings.Error_GrammarNotFound, grammarId);
                PELVOVANContainer.CurrentLog.Warn(error);
                throw new ArgumentException(error);
            }

            grammar.ActivateGrammar(active);
        }

        #endregion Custom Rules

        #region Navigation

        /// <summary>
        /// Adds each item through AddNavigateRuleItem; an exception from one item is swallowed so
        /// the remaining items are still added.
        /// </summary>
        public void FillNavigateRule(IEnumerable<INavigableItem> items)
        {
            foreach (var item in items)
            {
                try
                {
                    AddNavigateRuleItem(item);
                }
                catch (Exception)
                {
                    //ignored
                }
            }
        }

        ///<inheritdoc>
        public void AddNavigateRuleItem(INavigableItem item)
        {
            // Template word: every word made for this item shares its Tag, the item's Id as a
            // string, and the same property name.
            var w = new RuleWord { PelvovanRule = SessionStrings.NavigateRule, Tag = item.Id.ToString(), PropertyName = SessionStrings.InvokeFromSapiEventPropertyName };
            // A non-null Commands list takes precedence over Name, even when it is empty or holds
            // only empty entries. For example, commands {"open", "", "go"} give two words tagged
            // with the same Id, and Name is not used.
            if (item.Commands != null)
            {
                foreach (var i in item.Commands)
                {
                    if (string.IsNullOrEmpty(i)) continue;
                    // Each command gets its own copy because the select-and-say grammar keeps the
                    // word objects for replay; reusing w would leave every stored word with the
                    // last grapheme.
                    var w2 = new RuleWord(w);
                    w2.Grapheme = i;
                    selectAndSayRule.AddWord(w2);
                }
            }
            else if (!string.IsNullOrEmpty(item.Name))
            {
                w.Grapheme = item.Name;
                selectAndSayRule.AddWord(w);
            }
        }

        ///<inheritdoc>
        public void ClearNavigateRule()
        {
            // Removes the words from the stored list as well as from the engine, so a later
            // synchronization does not replay them.
            selectAndSayRule.ClearRule(SessionStrings.NavigateRule);
        }

        #endregion Navigation

        #region TextBlockRules

        /// <summary>
        /// Only keys that are Active and have a non-null InvokeBySaying contribute, each spoken
        /// form becoming one text-block word tagged with the key's Id. Existing words are not
        /// cleared first, so refilling without ClearTextBlockRule stores them twice.
        /// </summary>
        public void FillTextBlockRule(IEnumerable<TextBlockRepositoryKey> keys)
        {
            foreach (TextBlockRepositoryKey key in keys)
            {
                if (key.InvokeBySaying != null && key.Active)
                {
                    foreach (PELVOVANWord word in key.InvokeBySaying)
                    {
                        RuleWord pelvovanW = new RuleWord()
                        {
                            PelvovanRule = SessionStrings.TextBlockRule,
                            Grapheme = word.Grapheme,
                            PropertyName = SessionStrings.InvokeFromSapiEventPropertyName,
                            Tag = key.Id.ToString()
                        };
                        selectAndSayRule.AddWord(pelvovanW);
                    }
                }
            }
        }

        public void ClearTextBlockRule()
        {
            selectAndSayRule.ClearRule(SessionStrings.TextBlockRule);
        }

        #endregion TextBlockRules

        public void SetSelectAndSayContext(string context)
        {
            // Passed straight to the select-and-say grammar, which logs but still sends the
            // context when it is inactive.
            selectAndSayRule.SetSelectAndSayContext(context);
        }

        /// <inheritdoc/>
        public void ActivateNumbersOnly(bool activate, bool state = true)
        {
            PELVOVANContainer.CurrentLog.Debug(string.Format(SessionStrings.GrammarNumbersOnly, activate));

            // The flag is set before the engine calls, so SynchronizeWithSapi sees the mode even
            // if a call below throws; unlike the dictation setter, these calls are not wrapped in
            // a catch.
            numbersOnlyActive = activate;
            selectAndSayRule.ActivateNumbersOnly(activate);

            if (activate)
            {
                // Reads the stored IsDictationActive, not the engine; that property is not changed
                // here. Example: dictation on gives a saved value of true and engine dictation
                // off, and leaving the mode sets the engine back to true.
                dictationStateBeforeNumbersOnly = IsDictationActive;
                sapiGrammars.SetDictationState(false);
            }
            else
            {
                sapiGrammars.SetDictationState(dictationStateBeforeNumbersOnly);
            }

            foreach (CustomRule grammar in customRules)
            {
                // Each custom grammar keeps its Active flag, so on exit only those that were
                // active before are switched back on.
                grammar.DeactivateGrammarByNumbersOnly(activate);
            }
        }

        /// <summary>
        /// Checks only the custom grammars; the select-and-say grammar is not counted, and with
        /// none loaded the result is false.
        /// </summary>
        public bool HasActiveRules()
        {
            for (int i = 0; i < customRules.Count(); i++)
            {
                if (customRules[i].Active)
                    return true;
            }
            return false;
        }

        /// <inheritdoc />
        public void SynchronizeWithSapi()
        {
            PELVOVANContainer.CurrentLog.Debug(string.Format(SessionStrings.GrammarForceSynchDialog, ForceSynchWithSapi));
            // ForceSynchWithSapi pushes every grammar again, even ones marked valid; it is reset
            // after one pass. Dictation stays off while numbers-only mode is on.
            if (!dictationStateSynchronized || ForceSynchWithSapi)
            {
                sapiGrammars.SetDictationState(IsDictationActive && !numbersOnlyActive);
                dictationStateSynchronized = true;
            }

            // The select-and-say grammar is updated before the custom grammars, and each is
            // re-pushed only when an earlier engine call marked it invalid, unless forced.
            if (!selectAndSayRule.IsValid || ForceSynchWithSapi)
                selectAndSayRule.SynchronizeWithSapi();
            foreach (var grammar in customRules)
            {
                if (!grammar.IsValid || ForceSynchWithSapi)
                    grammar.SynchronizeWithSapi();
            }

            ForceSynchWithSapi = false;
        }

        #endregion Interface Members

        #endregion Methods

        #region Nested Types

        /// <summary>
        /// Shared state of the grammar wrappers: SapiGrammarId is the engine's handle, Id the Guid
        /// handed to callers, GrammarBuffer the copy used for reloads.
        /// </summary>
        private class RuleGrammarBase
        {
            public ushort SapiGrammarId { get; set; }
            public Guid Id { get; set; }
            public bool Active { get; set; }
            public byte[] GrammarBuffer { get; set; }
        }

        /// <summary>
        /// Wraps one engine grammar. Activation, word and rule-clear calls catch engine failures
        /// and set isValid to false instead of throwing, while Active, the words and the buffer are
        /// kept so SynchronizeWithSapi can rebuild the grammar.
        /// </summary>
        private class CustomRule : RuleGrammarBase
        {
            #region Fields

            private readonly ISapiGrammars sapi;
            /// <summary>
            /// True while numbers-only mode holds this grammar off; kept apart from Active so the
            /// requested state is not lost.
            /// </summary>
            private bool deactivatedByNumbersOnly;
            private bool isValid;
            private string grammarFormat;

            /// <summary>
            /// Words added through AddWord, kept for replay; only the select-and-say subclass reads
            /// them back.
            /// </summary>
            private readonly List<RuleWord> words = new List<RuleWord>();

            #endregion Fields

            #region Constructors

            public CustomRule(ISapiGrammars s)
            {
                sapi = s;
                Id = Guid.NewGuid();
                // ushort.MaxValue marks that no engine grammar is loaded; UnloadGrammar restores
                // it and SynchronizeWithSapi checks for it.
                SapiGrammarId = ushort.MaxValue;
            }

            #endregion Constructors

            #region Methods

            public bool IsValid
            {
                get { return isValid; }
            }

            protected void SetIsValid(bool value)
            {
                isValid = value;
            }

            public string GrammarFormat
            {
                get { return grammarFormat; }
                set { grammarFormat = value; }
            }

            protected IEnumerable<RuleWord> PelvovanWords
            {
                get { return words; }
            }

            protected ISapiGrammars Sapi
            {
                get { return sapi; }
            }

            #region Interface Members

            public virtual void ActivateGrammar(bool activate)
            {
                Active = activate;
                try
                {
                    sapi.SetGrammarState(SapiGrammarId, activate);
                }
                catch (Exception)
                {
                    isValid = false;
                }
            }

            public void DeactivateGrammarByNumbersOnly(bool deactivate)
            {
                deactivatedByNumbersOnly = deactivate;
                try
                {
                    // The engine state combines both flags: on only when the grammar is Active and
                    // not held off by numbers-only mode.
                    sapi.SetGrammarState(SapiGrammarId, !deactivatedByNumbersOnly && Active);
                }
                catch (Exception)
                {
                    isValid = false;
                }
            }

            public virtual void LoadGrammarFromMemory(Byte[] buffer)
            {
                // A private copy is kept so that later writes to the caller's array do not change
                // what SynchronizeWithSapi reloads.
                GrammarBuffer = new byte[buffer.Length];
                Array.Copy(buffer, GrammarBuffer, buffer.Length);

                try
                {
                    if (!string.IsNullOrEmpty(GrammarFormat))
                    {
                        // GrammarFormat is read here as a file path; that file's content, not the
                        // buffer, decides the loader.
                        if (IsWc3Grammarformat(GrammarFormat))
                        {
                            SapiGrammarId = sapi.LoadWC3FormatGrammarFromMemory(buffer);
                        }
                        else
                        {
                            SapiGrammarId = sapi.LoadSapiFormatGrammarFromMemory(buffer);
                        }
                    }
                    else
                    {
                        SapiGrammarId = sapi.LoadGrammarFromMemory(buffer);
                    }
                    sapi.SwitchGrammarRule(SapiGrammarId, null, true);
                    isValid = true;
                    PELVOVANContainer.CurrentLog.Debug(string.Format(SessionStrings.GrammarLoadFromMemory, Id, SapiGrammarId));
                }
                catch (PELVOVANRemoteConnectionException)
                {
                    // A lost remote connection leaves the grammar invalid and does not fail the
                    // add; SynchronizeWithSapi loads it from GrammarBuffer when SapiGrammarId is
                    // still ushort.MaxValue.
                    isValid = false;
                    PELVOVANContainer.CurrentLog.Debug(
                        String.Format(SessionStrings.RemoteConnection_LoadGrammarFailed, Id));
                }
                catch (Exception e)
                {
                    isValid = false;
                    PELVOVANContainer.CurrentLog.Error(String.Format(SessionStrings.Error_LoadGrammarFromMemory, Id), e);
                    throw;
                }
                // Reached after a successful load or a lost connection, so a grammar that gets
                // added starts inactive until ActivateGrammar is called.
                Active = false;
            }

            /// <summary>
            /// Releases the engine grammar and clears Id to Guid.Empty, which marks the wrapper as
            /// removed.
            /// </summary>
            public virtual void UnloadGrammar()
            {
                try
                {
                    sapi.RemoveCustomGrammar(SapiGrammarId);
                    PELVOVANContainer.CurrentLog.Debug(String.Format(SessionStrings.GrammarUnload, Id, SapiGrammarId));
                    SapiGrammarId = ushort.MaxValue;
                }
                catch (Exception e)
                {
                    // These two engine errors propagate with Id and SapiGrammarId unchanged; any
                    // other failure is only logged, marks the grammar invalid and still clears Id,
                    // leaving SapiGrammarId set.
                    if (e.Message.Contains(SessionStrings.EngineError_InvalidHandle) ||
                        e.Message.Contains(SessionStrings.EngineError_LoadUnloadNotAllowed))
                    {
                        throw;
                    }

                    isValid = false;
                    PELVOVANContainer.CurrentLog.Debug(string.Format(SessionStrings.GrammarUnloadWarning + e.Message, Id, SapiGrammarId));
                }
                Id = Guid.Empty;
            }

            #endregion Interface Members

            #region Public Methods

            public void AddWord(RuleWord word)
            {
                // The word is stored before the engine call, so it is kept for replay even when
                // that call fails.
                words.Add(word);
                try
                {
                    sapi.AddWord(SapiGrammarId, word.PelvovanRule, word.Grapheme, word.PropertyName, word.Tag);
                    PELVOVANContainer.CurrentLog.Debug(String.Format(SessionStrings.AddWord, word.PelvovanRule, word.Grapheme));
                }
                catch (Exception)
                {
                    isValid = false;
                    PELVOVANContainer.CurrentLog.Debug(String.Format(SessionStrings.AddWordWarning, word.PelvovanRule, word.Grapheme));
                }
            }

            public void ClearRule(string rule)
            {
                string thisRule = rule;
                // Local words of that rule are dropped along with the engine clear; words of other
                // rules stay.
                words.RemoveAll(w => w.PelvovanRule == thisRule);
                try
                {
                    sapi.ClearRule(SapiGrammarId, thisRule);
                    PELVOVANContainer.CurrentLog.Debug(String.Format(SessionStrings.RuleCleared, thisRule));
                }
                catch (Exception)
                {
                    isValid = false;
                    PELVOVANContainer.CurrentLog.Debug(String.Format(SessionStrings.RuleClearedWarning, thisRule));
                }
            }

            /// <summary>
            /// Rebuilds this grammar in the engine in three steps. A removed wrapper (empty Id)
            /// still holding an engine id is unloaded and nothing else happens. A wrapper with no
            /// engine grammar but a stored buffer is loaded again, then its state is set from
            /// Active and the numbers-only hold.
            /// </summary>
            public virtual void SynchronizeWithSapi()
            {
                PELVOVANContainer.CurrentLog.Debug(string.Format(SessionStrings.GrammarSynchDialog, Id, SapiGrammarId));
                if (Id == Guid.Empty && SapiGrammarId != ushort.MaxValue)
                {
                    sapi.RemoveCustomGrammar(SapiGrammarId);
                    SapiGrammarId = ushort.MaxValue;
                    return;
                }
                if (SapiGrammarId == ushort.MaxValue && GrammarBuffer != null && GrammarBuffer.Length > 0)
                {
                    // Reloads here use the generic loader whatever GrammarFormat holds.
                    SapiGrammarId = sapi.LoadGrammarFromMemory(GrammarBuffer);
                    sapi.SwitchGrammarRule(SapiGrammarId, null, true);
                }

                try
                {
                    sapi.SetGrammarState(SapiGrammarId, !deactivatedByNumbersOnly && Active);
                }
                catch (Exception exp)
                {
                    // If setting the state fails, the grammar is loaded again from the buffer and
                    // its state is set from Active alone; exceptions from this fallback propagate
                    // and leave isValid as it was.
                    PELVOVANContainer.CurrentLog.Debug(SessionStrings.GrammarSynchWarning + exp.Message);
                    SapiGrammarId = sapi.LoadGrammarFromMemory(GrammarBuffer);
                    sapi.SwitchGrammarRule(SapiGrammarId, null, true);
                    sapi.SetGrammarState(SapiGrammarId, Active);
                }
                isValid = true;
            }

            #endregion Public Methods

            #region Private Methods

            /// <summary>
            /// Reads the whole file at filePath and looks for "&lt;grammar " case-insensitively;
            /// file errors propagate to LoadGrammarFromMemory, which logs and rethrows them.
            /// </summary>
            private bool IsWc3Grammarformat(string filePath)
            {
                string readText = File.ReadAllText(filePath);
                if (readText.ToLower().Contains(@"<grammar "))
                {
                    return true;
                }

                return false;
            }

            #endregion Private Methods

            #endregion Methods
        }

        /// <summary>
        /// The built-in grammar at engine id 0 with a fixed Id; this class never loads or unloads
        /// it and only switches its rules and edits its navigation and text-block words.
        /// </summary>
        private sealed class SelectAndSayRule : CustomRule
        {
            #region Fields

            /// <summary>
            /// Own copy of the numbers-only flag, used by SynchronizeWithSapi to restore the rule
            /// switches.
            /// </summary>
            private bool numbersOnlyActive;

            #endregion Fields

            #region Constructors

            public SelectAndSayRule(ISapiGrammars s)
                : base(s)
            {
                Id = Guid.Parse(SessionStrings.InvokeGrammarId);
                SapiGrammarId = 0;
                Active = false;
            }

            #endregion Constructors

            #region Methods

            public override void ActivateGrammar(bool activate)
            {
                Active = activate;
                try
                {
                    Sapi.SwitchGrammarRule(SapiGrammarId, null, activate);
                    // After the switch with a null rule name, activation turns the dictionary rule
                    // off again, so activating leaves that rule off.
                    if (activate)
                    {
                        Sapi.SwitchGrammarRule(SapiGrammarId, SessionStrings.DictionaryRule, false);
                    }
                }
                catch (Exception)
                {
                    SetIsValid(false);
                }
            }

            public override void LoadGrammarFromMemory(Byte[] buffer)
            {
                throw new System.ServiceModel.ActionNotSupportedException(SessionStrings.Error_ActionNotSupportedMethodIsInternal);
            }

            public override void UnloadGrammar()
            {
                throw new System.ServiceModel.ActionNotSupportedException(SessionStrings.Error_ActionNotSupportedMethodIsInternal);
            }

            #region Public Members

            public void SetSelectAndSayContext(string context)
            {
                if (Sapi == null)
                    throw new SessionStateException(SessionStrings.Error_SapiNotInitialized);

                // An inactive grammar only causes an info log; the context is still sent.
                if (!Active)
                {
                    PELVOVANContainer.CurrentLog.Info(SessionStrings.Info_SetSelectAndSayContext);
                }

                Sapi.SetSelectAndSayContext(new SapiString(context));
            }

            public void ActivateNumbersOnly(bool activate)
            {
                if (Sapi == null)
                    throw new SessionStateException(SessionStrings.Error_SapiNotInitialized);

                numbersOnlyActive = activate;
                // Numbers-only mode swaps the rule set: the normal rules go off and the dictionary
                // rule goes on, and the reverse when it ends; the normal rules come back on only
                // while the grammar is active.
                Sapi.SwitchGrammarRule(SapiGrammarId, null, !numbersOnlyActive && Active);
                Sapi.SwitchGrammarRule(SapiGrammarId, SessionStrings.DictionaryRule, numbersOnlyActive);
            }

            #endregion Public Members

            /// <summary>
            /// Re-applies the rule switches, clears the text-block and navigation rules in the
            /// engine and re-adds every stored word; engine failures are not caught here, so
            /// isValid becomes true only when every step succeeds. Example: numbers-only on and
            /// Active true gives normal rules off and dictionary rule on; with Active false both
            /// are off.
            /// </summary>
            public override void SynchronizeWithSapi()
            {
                PELVOVANContainer.CurrentLog.Debug(SessionStrings.SelectAndSayGrammarSynchDialog);
                Sapi.SwitchGrammarRule(SapiGrammarId, null, !numbersOnlyActive && Active);
                Sapi.SwitchGrammarRule(SapiGrammarId, SessionStrings.DictionaryRule, numbersOnlyActive && Active);
                Sapi.ClearRule(SapiGrammarId, SessionStrings.TextBlockRule);
                Sapi.ClearRule(SapiGrammarId, SessionStrings.NavigateRule);
                foreach (var w in PelvovanWords)
                {
                    Sapi.AddWord(SapiGrammarId, w.PelvovanRule, w.Grapheme, w.PropertyName, w.Tag);
                    PELVOVANContainer.CurrentLog.Debug(String.Format(SessionStrings.AddWord, w.PelvovanRule, w.Grapheme));
                }
                SetIsValid(true);
            }

            #endregion Methods
        }

        /// <summary>
        /// The four values passed to ISapiGrammars.AddWord for one word of a rule.
        /// </summary>
        private sealed class RuleWord
        {
            public string Grapheme { get; set; }
            public string PelvovanRule { get; set; }
            public string PropertyName { get; set; }
            public string Tag { get; set; }

            public RuleWord()
            {
            }

            /// <summary>
            /// Copies all four values; used to derive one word per command from a single template.
            /// </summary>
            public RuleWord(RuleWord source)
            {
                PelvovanRule = source.PelvovanRule;
                Grapheme = source.Grapheme;
                PropertyName = source.PropertyName;
                Tag = source.Tag;
            }
        }

        #endregion Nested Types
    }
}
