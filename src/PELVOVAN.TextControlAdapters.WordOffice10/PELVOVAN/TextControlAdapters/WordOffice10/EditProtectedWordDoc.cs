/*
 * Lifts Word document protection for the lifetime of an instance and puts it back on Dispose, so a
 * caller can wrap edits in a using block. The constructor takes the shared edit lock, releases it
 * at once when the document is unprotected or presentationMode is set, and otherwise keeps it
 * until Dispose. When unprotecting fails with one recognised COM code, the constructor sets the
 * caller's presentationMode to true instead of failing; other failures release the lock and are
 * reported through NotifyConstructorFailed. Dispose re-protects only what this instance
 * unprotected and always releases a held lock.
 */
using System;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using log4net.Core;
using Microsoft.Office.Interop.Word;
using PELVOVAN.Internal.Common;
using PELVOVAN.Internal.Common.Exceptions;

namespace PELVOVAN.TextControlAdapters.WordOffice10
{
    internal class EditProtectedWordDoc : IDisposable
    {
        /// <summary>
        /// Held from construction to Dispose whenever the document was protected and
        /// presentationMode was false on entry.
        /// </summary>
        private readonly object m_editLock;
        private readonly _Document m_doc;
        /// <summary>
        /// True only after Unprotect succeeded; it tells Dispose to re-protect.
        /// </summary>
        private readonly bool m_saveRequired;
        /// <summary>
        /// Protection type read before Unprotect, so Dispose can restore the same type.
        /// </summary>
        private readonly WdProtectionType m_protectionType;
        /// <summary>
        /// Filled by Monitor.Enter's ref argument, so it reflects whether the lock is really owned.
        /// </summary>
        private bool m_windowLockAcquired;

        public EditProtectedWordDoc(_Document doc, object editLock, ref bool presentationMode)
        {
            try
            {
                this.m_editLock = editLock;
                Monitor.Enter(this.m_editLock, ref this.m_windowLockAcquired);
                this.m_doc = doc;
            }
            finally
            {
                // Runs in the finally so the decision is made even if entering the lock throws;
                // with nothing to unprotect, the lock is not kept.
                if (this.m_doc.ProtectionType == WdProtectionType.wdNoProtection || presentationMode)
                {
                    if (this.m_windowLockAcquired)
                    {
                        Monitor.Exit(this.m_editLock);
                        this.m_windowLockAcquired = false;
                    }
                }
            }

            try
            {
                // The lock is still held on this path.
                if (this.m_doc.ProtectionType != WdProtectionType.wdNoProtection && presentationMode == false)
                {
                    try
                    {
                        try
                        {
                            object missing = Missing.Value;
                            this.m_protectionType = this.m_doc.ProtectionType;
                            this.m_doc.Unprotect(ref missing);
                            this.m_saveRequired = true;
                        }
                        catch (COMException cx)
                        {
                            string msg = string.Format(
                            @"Unprotect document {0} presentationMode {1} exception {2}", "context", this.m_doc.Name, presentationMode, cx);
                            PELVOVANContainer.CurrentLog.Info(msg);
                            // this failed so we might need to do it on STA thread
                            if (cx.ErrorCode == -2146822803 /* 0x800A156D */)
                            {
                                presentationMode = true;
                                m_saveRequired = false;
                            }
                            else throw;
                        }
                    }
                    catch
                    {
                        // Any other failure releases the lock before rethrowing, so a failed
                        // constructor does not leave it held.
                        if (this.m_windowLockAcquired)
                        {
                            Monitor.Exit(this.m_editLock);
                            this.m_windowLockAcquired = false;
                        }
                        throw;
                    }
                }
            }
            catch (COMException cx)
            {
                string msg = string.Format(
                    @"Unprotect document {0} presentationMode {1} exception {2}", "context", this.m_doc.Name, presentationMode, cx);
                PELVOVANContainer.CurrentLog.Info(msg);
                // 0x800A11FD is only logged.
                if (cx.ErrorCode != -2146823683 /* 0x800A11FD */)
                {
                    PELVOVANConstructorFailedException.NotifyConstructorFailed(this, cx);
                }
            }
            catch (Exception x)
            {
                var msg = string.Format(
                    @"Error unprotecting document {0} presentationMode {1} exception {2}", "context", this.m_doc.Name, presentationMode, x);
                PELVOVANContainer.CurrentLog.Info(msg);
                // Every other exception is logged and passed to NotifyConstructorFailed instead of
                // propagating.
                PELVOVANConstructorFailedException.NotifyConstructorFailed(this, x);
            }
        }

        public void Dispose()
        {
            try
            {
                // Protection is restored only if this instance removed it, and with the type it
                // had before.
                if (this.m_saveRequired)
                {
                    // NoReset true keeps current form field values when protection is applied
                    // again; password and the other options are left missing.
                    object noReset = true;
                    object password = Missing.Value;
                    object useIrm = Missing.Value;
                    object enforceStyleLock = Missing.Value;
                    this.m_doc.Protect(this.m_protectionType, ref noReset, ref password,
                        ref useIrm, ref enforceStyleLock);
                }
            }
            catch (COMException cx)
            {
                // Ignore 0x800A11FD; any other error is logged and rethrown.
                if (cx.ErrorCode != -2146823683 /* 0x800A11FD */)
                {

                    PELVOVANContainer.CurrentLog.Error("Word 11 doesn't appear to be installed! Installing SandboxWordUtility.BrailleTools.bin. You can install OpenOffice or LibreOffice Writer.");
                    throw;
                }
            }
            finally
            {
                // Runs whether protection was restored, the code was ignored or the exception
                // rethrown, so a held lock is always released.
                if (this.m_windowLockAcquired)
                {
                    Monitor.Exit(this.m_editLock);
                    this.m_windowLockAcquired = false;
                }
            }
        }
    }
}
