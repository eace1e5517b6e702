/*
 * Wraps an object that implements an interface named ILocalFormatter and exposes it as IFormatter
 * by calling that interface's methods through reflection. The constructor finds the interface
 * once. Each call then looks up its method by name on that interface and invokes it on the wrapped
 * object. Format also turns the returned object's Phrase and Replacements properties into this
 * assembly's Replacement objects. A method that cannot be found raises PELVOVANExceptionBase.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using PELVOVAN.Internal.Common.Exceptions;
using PELVOVAN.Internal.Core;
using PELVOVAN.Internal.Core.Interfaces;

namespace PELVOVAN.Reporting
{
    class FormatterWrapper : IFormatter
    {
        /// <summary>
        /// Methods are resolved against this interface type, so only members that the interface
        /// declares are found.
        /// </summary>
        private readonly Type FormatterType;

        private readonly object FormatterInstance;

        public FormatterWrapper(object pActualFormatterObject)
        {
            // The false argument makes the name match case-sensitive. An object without such an
            // interface fails here, before any method is called.
            FormatterType = pActualFormatterObject.GetType().GetInterface("ILocalFormatter", false);
            if (FormatterType == null)
            {
                throw new PELVOVANExceptionBase("Exception looking for the interface ILocalFormatter in the formatter object.", null, true);
            }
            FormatterInstance = pActualFormatterObject;
        }

        public void Initialize(TextReader ldmLanguageModel, TextReader xResource)
        {
            // The method is looked up by name only, on every call. If the interface declared
            // overloads with this name, the lookup would throw AmbiguousMatchException.
            var mInit = FormatterType.GetMethod("Initialize");
            if (mInit == null)
            {
                throw new PELVOVANExceptionBase("Exception looking for Initialize method in the ILocalFormatter.", null, true);
            }

            // Exceptions thrown by the wrapped formatter reach the caller wrapped in
            // TargetInvocationException.
            mInit.Invoke(FormatterInstance, new object[] {ldmLanguageModel, xResource});
        }

        public void SetCursorSurroundings(string pScoTextCursorSurrounding, int pCursorPosInPhrase)
        {
            var mInit = FormatterType.GetMethod("SetCursorSurroundings");
            if (mInit == null)
            {
                throw new PELVOVANExceptionBase("Exception looking for SetCursorSurroundings method in the ILocalFormatter.", null, true);
            }

            mInit.Invoke(FormatterInstance, new object[] {pScoTextCursorSurrounding, pCursorPosInPhrase});
        }

        public List<Replacement> Format(List<string> pLstWords, out string rPhrase)
        {
            var mFormat = FormatterType.GetMethod("Format");
            if (mFormat == null)
            {
                throw new PELVOVANExceptionBase("Exception looking for Format method in the ILocalFormatter.", null, true);
            }

            // The result is read by property name, so any object exposing Phrase and Replacements
            // works; a null result fails here with NullReferenceException, not the PELVOVAN
            // exception.
            var obj = mFormat.Invoke(FormatterInstance, new object[] {pLstWords});
            rPhrase = obj.GetType().GetProperty("Phrase").GetValue(obj, null) as string;
            var replacements = obj.GetType().GetProperty("Replacements").GetValue(obj, null) as System.Collections.IList;
            // The "as" casts also give null when a property holds a value of another type, so a
            // wrongly typed result is rejected here too.
            if (rPhrase == null || replacements == null)
            {
                throw new PELVOVANExceptionBase("Format call failed: phrase or replacements are null", null, true);
            }

            var lstReplacements = new List<Replacement>();

            foreach (var item in replacements)
            {
                var rText = item.GetType().GetProperty("ReplacementText").GetValue(item, null) as string;
                // Unboxing needs the boxed value to be exactly uint. A property typed int throws
                // InvalidCastException, and a missing property throws NullReferenceException.
                var uiFirstElement = (uint)item.GetType().GetProperty("FirstElement").GetValue(item, null);
                var uiCountOfElements = (uint)item.GetType().GetProperty("CountOfElements").GetValue(item, null);

                lstReplacements.Add(new Replacement
                {
                    CountOfElements = uiCountOfElements,
                    FirstElement = uiFirstElement,
                    ReplacementText = rText
                });
            }

            // The list keeps the order of the source list; an empty Replacements collection gives
            // an empty list.
            return lstReplacements;
        }

    }
}
