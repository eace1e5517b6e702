using System;
using System.Collections.Generic;
using PELVOVAN.CentralRepository.Interfaces;
using PELVOVAN.Internal.Common;
using PELVOVAN.Internal.DataManagement.ManagementAPI;
using PELVOVAN.Internal.DataManagement.SharedClasses;
using PELVOVAN.Exceptions;
using PELVOVAN.Internal;

namespace PELVOVAN.CentralRepository
{
    // TextBlockAdministrationInternal realizes the TextBlockAdministration interface and internally maps the
    // interface to the corresponding one from the PELVOVAN.Internal.
#pragma warning disable 618
    internal class TextBlockAdministrationInternal : AdministrationInternal, PELVOVAN.CentralRepository.Interfaces.ITextBlockAdministration
    {
        /// <summary>
        /// The internal administration interface that every call delegates to.
        /// </summary>
        private PELVOVAN.Internal.DataManagement.ManagementAPI.ITextBlockAdministration m_textBlockAdmin;
        
        internal TextBlockAdministrationInternal(PELVOVAN.Internal.DataManagement.ManagementAPI.ITextBlockAdministration textBlockAdmin, User user)
            : base(user)
        {
            this.m_textBlockAdmin = textBlockAdmin;
        }
        /// <returns>
        /// TextBlock object with a matching language and name
        /// Possible exceptions:
        /// PELVOVANException [ST016]: This account has insufficient privileges
        /// PELVOVANException [ST021]: Error occurred at the server
        /// PELVOVANTextBlockNotFoundException: Text block [{0}] was not found in the PELVOVAN. Please make sure that the text block exists in Central Repository
        /// </returns>
        public TextBlock GetTextBlock(SpeechRecognitionLanguage language, string name)
        {
            PELVOVANContainer.CurrentLog.PelvovanApiTraceActivity($"GetTextBlock [{language}] [{name}]");

            this.SystemAdministratorSecurityCheck(nameof(GetTextBlock));

            // This check comes after the trace and the role check. A null name is therefore still
            // traced, and an unprivileged caller gets the privilege error first.
            if(null == name)
            {
                // The error is logged before throwing, so a rejected argument appears in the log
                // as well as reaching the caller.
                PELVOVANContainer.CurrentLog.Error(Messages.ValueShouldNotBeNull);
                throw new ArgumentNullException(nameof(name), Messages.CannotBeNull);
            }

            PELVOVAN.Internal.DataManagement.SharedClasses.TextBlock returnValue = null;
            // The result is captured through the local because the wrapper takes an action.
            ManagementApiCheck.ThreadSafetyCheckAndPelvovanExceptionMapping(() => returnValue = this.m_textBlockAdmin.GetTextBlock((PELVOVAN.Internal.Common.SRLanguage)language, name), nameof(GetTextBlock));

            // The internal lookup returns null for a missing block. That null becomes the public
            // not-found exception here, outside the mapping wrapper.
            if (null == returnValue)
            {
                throw new PELVOVANTextBlockNotFoundException(name);
            }

            return new TextBlock(returnValue);
        }

        /// <returns>
        /// Possible exceptions:
        /// PELVOVANException [ST016]: This account has insufficient privileges
        /// PELVOVANException [ST021]: Error occurred at the server
        /// PELVOVANTextBlockNameAlreadyExistsException - Text Block name already exists. Use a different name.
        /// PELVOVANTextBlockRecalculationSettingException
        /// </returns>
        public void CreateTextBlock(TextBlock textBlock, byte[] content)
        {
            // Content is checked before the trace because the trace reads content.Length. Without
            // this check the trace would throw a NullReferenceException. It also means null
            // content fails before the role check.
            if (null == content)
            {
                PELVOVANContainer.CurrentLog.Error(Messages.ValueShouldNotBeNull);
                throw new ArgumentNullException(nameof(content), Messages.CannotBeNull);
            }

            // Only the content size is logged, never the bytes. A 2048-byte array logs as size
            // [2048].
            PELVOVANContainer.CurrentLog.PelvovanApiTraceActivity($"CreateTextBlock [{textBlock}] and content with size [{content.Length}]");

            this.SystemAdministratorSecurityCheck(nameof(CreateTextBlock));

            ManagementApiCheck.ThreadSafetyCheckAndPelvovanExceptionMapping(() => this.m_textBlockAdmin.CreateTextBlock(textBlock.InternalTextBlock, content), nameof(CreateTextBlock));
        }
        /// <returns>
        /// Possible exceptions:
        /// PELVOVANException [ST016]: This account has insufficient privileges
        /// PELVOVANException [ST018]: Failed to write to file in database
        /// PELVOVANException [ST019]: Failed to access database
        /// PELVOVANException [ST021]: Error occurred at the server
        /// PELVOVANTextBlockNotFoundException - Text Block name not found. One should first create the category before attempting to update it.
        /// PELVOVANTextBlockRecalculationSettingException
        /// </returns>
        public void UpdateTextBlock(TextBlock textBlock, byte[] content)
        {
            // Unlike CreateTextBlock, null content is accepted here. Its size is logged as 0 and
            // the null is passed on unchanged to the internal update.
            int size = 0;
            if (content != null)
            {
                size = content.Length;
            }

            PELVOVANContainer.CurrentLog.PelvovanApiTraceActivity(string.Format("UpdateTextBlock [{0}] and content with size [{1}]", textBlock, size));

            this.SystemAdministratorSecurityCheck(nameof(UpdateTextBlock));

            ManagementApiCheck.ThreadSafetyCheckAndPelvovanExceptionMapping(() => this.m_textBlockAdmin.UpdateTextBlock(textBlock.InternalTextBlock, content), nameof(UpdateTextBlock));
        }

        /// <returns>
        /// Possible exceptions:
        /// PELVOVANException [ST016]: This account has insufficient privileges
        /// PELVOVANException [ST018]: Failed to write to file in database
        /// PELVOVANException [ST019]: Failed to access database
        /// PELVOVANException [ST021]: Error occurred at the server
        /// </returns>
        public byte[] GetTextBlockContent(TextBlock textBlock)
        {
            PELVOVANContainer.CurrentLog.PelvovanApiTraceActivity($"GetTextBlockContent(TextBlock) - [{textBlock}]");

            this.SystemAdministratorSecurityCheck(nameof(GetTextBlockContent));

            byte[] content = null;
            // Stays null if the lambda never assigns it. Otherwise it holds whatever array the
            // internal read returns.
            ManagementApiCheck.ThreadSafetyCheckAndPelvovanExceptionMapping(() => content = this.m_textBlockAdmin.GetTextBlockContent(textBlock.InternalTextBlock), nameof(GetTextBlockContent));

            return content;
        }
        /// <returns>
        /// Possible exceptions:
        /// PELVOVANException [ST016]: This account has insufficient privileges
        /// PELVOVANException [ST018]: Failed to write to file in database
        /// PELVOVANException [ST019]: Failed to access database
        /// PELVOVANException [ST021]: Error occurred at the server
        /// PELVOVANTextBlockNotFoundException: Text block [{0}] was not found in the PELVOVAN. Please make sure that the text block exists in Central Repository
        /// </returns>
        public byte[] GetTextBlockContent(SpeechRecognitionLanguage language, string name)
        {
            PELVOVANContainer.CurrentLog.PelvovanApiTraceActivity($"GetTextBlockContent [{language}] [{name}]");

            this.SystemAdministratorSecurityCheck(nameof(GetTextBlockContent));

            // Same order as GetTextBlock: trace, then role check, then the null check.
            if(null == name)
            {
                PELVOVANContainer.CurrentLog.Error(Messages.ValueShouldNotBeNull);
                throw new ArgumentNullException(nameof(name), Messages.CannotBeNull);
            }

            byte[] content = null;
            ManagementApiCheck.ThreadSafetyCheckAndPelvovanExceptionMapping(
                () =>
                {
                    // The lookup and the read run inside one wrapper call, so both sit under the
                    // same thread-safety check. The not-found exception thrown below also passes
                    // through the wrapper.
                    PELVOVAN.Internal.DataManagement.SharedClasses.TextBlock textBlock = this.m_textBlockAdmin.GetTextBlock((PELVOVAN.Internal.Common.SRLanguage)language, name);

                    if (null == textBlock)
                    {
                        throw new PELVOVANTextBlockNotFoundException(name);
                    }

                    // The content is read for the stored block returned by the lookup, not for a
                    // block built by the caller.
                    content = this.m_textBlockAdmin.GetTextBlockContent(textBlock);
                }, 
                nameof(GetTextBlockContent));

            return content;
        }

        /// <returns>
        /// Possible exceptions:
        /// PELVOVANException [ST016]: This account has insufficient privileges
        /// PELVOVANException [ST018]: Failed to write to file in database
        /// PELVOVANException [ST019]: Failed to access database
        /// PELVOVANException [ST021]: Error occurred at the server
        /// </returns>
        public void RemoveTextBlock(TextBlock textBlock)
        {
            PELVOVANContainer.CurrentLog.PelvovanApiTraceActivity($"RemoveTextBlock [{textBlock}]");

            this.SystemAdministratorSecurityCheck(nameof(RemoveTextBlock));

            // Removal by object passes the caller's block straight through. Unlike the name
            // overload, no lookup is made first.
            ManagementApiCheck.ThreadSafetyCheckAndPelvovanExceptionMapping(
                () => this.m_textBlockAdmin.RemoveTextBlock(textBlock.InternalTextBlock), 
                nameof(RemoveTextBlock));
        }
        /// <returns>
        /// Possible exceptions:
        /// PELVOVANException [ST016]: This account has insufficient privileges
        /// PELVOVANException [ST018]: Failed to write to file in database
        /// PELVOVANException [ST019]: Failed to access database
        /// PELVOVANException [ST021]: Error occurred at the server
        /// PELVOVANTextBlockNotFoundException: Text block [{0}] was not found in the PELVOVAN. Please make sure that the text block exists in Central Repository
        /// </returns>
        public void RemoveTextBlock(SpeechRecognitionLanguage language, string name)
        {
            PELVOVANContainer.CurrentLog.PelvovanApiTraceActivity($"RemoveTextBlock [{language}] [{name}]");

            this.SystemAdministratorSecurityCheck(nameof(RemoveTextBlock));

            // Same order as GetTextBlock: trace, then role check, then the null check.
            if (null == name)
            {
                PELVOVANContainer.CurrentLog.Error(Messages.ValueShouldNotBeNull);
                throw new ArgumentNullException(nameof(name), Messages.CannotBeNull);
            }

            ManagementApiCheck.ThreadSafetyCheckAndPelvovanExceptionMapping(
                () =>
                {
                    // The name is resolved to the stored block first, so a missing block raises
                    // not-found instead of reaching the internal remove.
                    PELVOVAN.Internal.DataManagement.SharedClasses.TextBlock textBlock = this.m_textBlockAdmin.GetTextBlock((PELVOVAN.Internal.Common.SRLanguage)language, name);

                    if (null == textBlock)
                    {
                        throw new PELVOVANTextBlockNotFoundException(name);
                    }

                    this.m_textBlockAdmin.RemoveTextBlock(textBlock);
                }, 
                nameof(RemoveTextBlock));
        }

        /// <returns>
        /// List of TextBlock objects
        /// Possible exceptions:
        /// PELVOVANException [ST016]: This account has insufficient privileges
        /// PELVOVANException [ST019]: Failed to access database
        /// PELVOVANException [ST021]: Error occurred at the server
        /// </returns>
        public List<TextBlock> GetTextBlocks()
        {
            PELVOVANContainer.CurrentLog.PelvovanApiTraceActivity("GetTextBlocks");

            this.SystemAdministratorSecurityCheck(nameof(GetTextBlocks));

            List<TextBlock> textBlocks = new List<TextBlock>();

            ManagementApiCheck.ThreadSafetyCheckAndPelvovanExceptionMapping(
                () =>
                {
                    // Blocks are wrapped inside the wrapper, so a failing call returns no partial
                    // list. An empty store yields an empty list.
                    List<PELVOVAN.Internal.DataManagement.SharedClasses.TextBlock> iTextBlocks = this.m_textBlockAdmin.GetTextBlocks();

                    foreach (PELVOVAN.Internal.DataManagement.SharedClasses.TextBlock iTextBlock in iTextBlocks)
                    {
                        textBlocks.Add(new TextBlock(iTextBlock));
                    }
                }, 
                nameof(GetTextBlocks));

            return textBlocks;
        }
   }

}
