/*
 * Wraps a Word document, Outlook inspector, WPF RichTextBox or DevExpress rich edit control behind
 * one ITextControl adapter, so the speech layer can focus it, toggle its border color and ask
 * which data formats it accepts. Initialize picks the adapter through GetTextControlObject, or
 * builds a Word adapter from raw file bytes. The instance owns that adapter until Dispose releases
 * it. Initialize must run before Focus, RemoveFocus or the border methods, because they use the
 * adapter field without a null check. A finalizer reports instances that were never disposed.
 */
using System;
using System.Linq;
using System.Windows;
using System.Diagnostics;
using System.Windows.Controls;
using PELVOVAN.Internal.Common;
using PELVOVAN.Internal.Common.Exceptions;
using PELVOVAN.Reporting;
using PELVOVAN.Reporting.Exceptions;
using PELVOVAN.ReportingInternal.Exceptions;
using PELVOVAN.Internal.Core;
using PELVOVAN.Internal.Core.Interfaces;
using PELVOVAN.TextControlAdapters.WordOffice10;
using PELVOVAN.TextControlAdapters.RichTextBoxWPF;
using PELVOVAN.TextControlAdapters.DXRichEdit;
using Document = Microsoft.Office.Interop.Word.Document;
using Inspector = Microsoft.Office.Interop.Outlook.Inspector;

namespace PELVOVAN.ReportingInternal
{
    internal class SpeechEnabledTextControl : SpeechEnabledUiElement, IDisposable
    {
        /// <summary>
        /// Runs only when Dispose was never called; Dispose(false) leaves the adapter alone, and
        /// the leak is then reported.
        /// </summary>
        ~SpeechEnabledTextControl()
        {
            this.Dispose(false);
            PELVOVANObjectNotDisposedException.NotifyNotDisposed(this, null);
        }

        public bool IsWord
        {
            // These type tests are false before Initialize and after Dispose, when the adapter
            // field is null.
            get { return this.textControl is OfficeTextControlAdapter; }
        }

        public bool IsRichTextBox
        {
            get { return this.textControl is RichTextBoxAdapter; }
        }

        public bool IsDxRichEdit
        {
            get { return this.textControl is DXRichEditAdapter; }
        }

        internal ITextControl TextControl
        {
            get { return this.textControl; }
        }

        public void Initialize(object o)
        {
            try
            {
                // The name is read before the adapter is created; inputs that are not a
                // FrameworkElement, such as a Word document, get an empty name.
                var elementName = o is FrameworkElement ? (o as FrameworkElement).Name : string.Empty;
                this.textControl = this.GetTextControlObject(o);

                // Office adapters get the fixed name "Document" instead of the element name.
                if (this.textControl is OfficeTextControlAdapter)
                {
                    this.Name = "Document";
                }
                else
                {
                    this.Name = elementName;
                }
            }
            catch (RSDKUIElementException)
            {
                // The adapter is released, then this exception is rethrown unchanged.
                this.Dispose();
                throw;
            }
            catch (PELVOVANInvalidArgumentException exc)
            {
                this.Dispose();

                // Only unsupported-type errors propagate as they are; other invalid-argument
                // errors, like every other exception below, go to NotifyConstructorFailed.
                if (exc.Reason == PELVOVANInvalidArgumentException.InvalidArgumentExceptionReasons.UnsupportedType)
                    throw;

                PELVOVANConstructorFailedException.NotifyConstructorFailed(this, exc);
            }
            catch (Exception exc)
            {
                this.Dispose();
                PELVOVANConstructorFailedException.NotifyConstructorFailed(this, exc);
            }

            // Logs the name and the concrete adapter type that was chosen.
            PELVOVANContainer.CurrentLog.Debug(string.Format("{0} of type '{1}' was initialized", this.Name, this.textControl.GetType()));
        }

        /// <summary>
        /// Creates a text control from its file contents
        /// </summary>
        /// <param name="o">The type to load the data into</param>
        /// <param name="content">The content to be loaded</param>
        public void Initialize(Type o, byte[] content)
        {
            try
            {
                // Only Word documents can be created from bytes; any other type throws
                // ArgumentException, which the catch below turns into Dispose plus rethrow.
                if (o == typeof(Document))
                {
                
                    // The adapter is built from the content bytes and then initialized with no
                    // live document object, unlike the path in GetTextControlObject.
                    this.textControl = new WordTextControlAdapter(content);
                    ((WordTextControlAdapter)this.textControl).Initialize(null, false);
                    this.Name = "Document";
                }
                else
                {
                    throw new ArgumentException("Invalid type to load data!", "o");
                }
            }
            catch (Exception)
            {
                // Any failure, including the unsupported type, releases whatever adapter was
                // created before rethrowing.
                this.Dispose();
                throw;
            }
        }

        public bool CanLoadDataFormat(TextControlDataFormats o)
        {
            // RTF is accepted by Word and Outlook adapters, compressed extended text by DevExpress
            // and XAML packages by RichTextBox. Any only checks that an adapter exists, so it is
            // false before Initialize or after Dispose.
            switch (o)
            {
                case TextControlDataFormats.RtfText:
                {
                    return this.textControl is WordTextControlAdapter || textControl is OutlookTextControlAdapter;
                }
                case TextControlDataFormats.CompressedExtendedTextWithFontInfo:
                    return this.textControl is DXRichEditAdapter;
                case TextControlDataFormats.Any:
                    return this.textControl != null;
                case TextControlDataFormats.XamlPackage:
                    return this.textControl is RichTextBoxAdapter;
                // Formats not listed are never loadable.
                default: return false;
            }
        }

        public override void DisableBorderColor()
        {
            // Only sets the adapter flag, so Initialize must have run first.
            this.textControl.DisableBorderColor = true;
        }

        public override void EnableBorderColor()
        {
            this.textControl.DisableBorderColor = false;
        }

        public override void Focus(AudioFocusType? type, bool isTouch)
        {
            PELVOVANContainer.CurrentLog.Debug(string.Format("Focusing {0}", this.Name));

            // Focus is refused with a NotAllowed exception while the client is inactive.
            if (!this.IsActive)
            {
                throw new PELVOVANNotAllowedException("Cannot focus, as its client is not active!", NotAllowedReasons.WrongUsage);
            }

            // A null type reaches the adapter as Normal, but the checks below still see the null
            // and take the else branch.
            textControl.Focus(type ?? AudioFocusType.Normal);

            // DevExpress controls are matched by type name string. They get only the adapter
            // focus, with no cursor move or selection change.
            if (!textControl.UiElement.GetType().ToString().Equals("DevExpress.XtraRichEdit.UI.RichEditControl"))
            {
                // If the AudioFocusType is normal
                if (type.HasValue && type.Value == AudioFocusType.Normal)
                {
                    // If the user arrived at this control by pressing the tab key we need to set the cursor at the top
                    if (!isTouch)
                    {
                        // Set the cursor at the begginig
                        textControl.NavigateToAnchor(DefaultAnchors.DocumentStart);
                    }
                }
                else
                {
                    // Reached when type is null or anything other than Normal; edit modes not
                    // listed keep whatever cursor position the adapter's Focus left.
                    switch (this.EditMode)
                    {
                        case EditModes.SelectedTextEditable:
                        {
                            /* For the selected boxes the screen reader has it's own editable shadow, but focusing the text control
                             * here seems to make the behavior more consistent, e.g. user enters TxtInput to change some text but notices
                             * that the text is wrong, then they press escape to cancel and NVDA gives them back the text.  If the selection
                             * is made on the edit shadow... user is confused because text is not changed.*/
                            textControl.SelectAll();
                            break;
                        }
                        case EditModes.EditableReadOnly:
                        {
                            // Unless focused by touch, the cursor is placed at the end of the document
                            if (!isTouch)
                            {
                                textControl.NavigateToAnchor(DefaultAnchors.DocumentEnd);
                            }

                            break;
                        }
                    }
                }
            }
        }

        public override void RemoveFocus()
        {
            // Removing focus is expressed as focusing with DeclineFocus.
            this.textControl.Focus(AudioFocusType.DeclineFocus);
        }

        public void Dispose()
        {
            this.Dispose(true);
            // Suppressing finalization stops the finalizer from later reporting this instance as
            // not disposed.
            GC.SuppressFinalize(this);
        }

        internal ITextControl GetTextControlObject(object o)
        {
            // Declared outside the try so that an adapter whose Initialize fails can still be
            // disposed in the catch.
            ITextControl result = null;
            try
            {
                // The checks run in this order: RichTextBox, Word Document, Outlook Inspector,
                // then DevExpress, matched by type name or by any implemented interface whose name
                // contains the rich edit namespace. Anything else throws the unsupported-type
                // error.
                if (o is RichTextBox)
                {
                    result = new RichTextBoxAdapter(o as RichTextBox);
                }
                else if (o is Document)
                {
                    // The adapter is constructed first and then initialized with the live object;
                    // if that step throws, the catch disposes it.
                    result = new WordTextControlAdapter();
                    ((WordTextControlAdapter)result).Initialize(o, true);
                }
                else if (o is Inspector)
                {
                    // Same two-step construction as the Word adapter.
                    result = new OutlookTextControlAdapter();
                    ((OutlookTextControlAdapter)result).Initialize(o, true);
                }
                else if (o.GetType().ToString().Equals("DevExpress.XtraRichEdit.UI.RichEditControl")
                        || o.GetType().GetInterfaces().Count(i => i.ToString().Contains("DevExpress.XtraRichEdit")) > 0)
                {
                    // The DevExpress control is passed as a plain object, so this file needs no
                    // DevExpress type at compile time.
                    result = new DXRichEditAdapter(o);
                }
                else throw new PELVOVANInvalidArgumentException("The Text Control object is not supported!", PELVOVANInvalidArgumentException.InvalidArgumentExceptionReasons.UnsupportedType);
            }
            catch
            {
                if (result != null)
                {
                    ((IDisposable)result).Dispose();
                    result = null;
                }

                // Rethrowing keeps the original exception, so callers can still tell an
                // unsupported type apart from other failures.
                throw;
            }

            return result;
        }

        #region Protected methods

        protected virtual void Dispose(bool dispose)
        {
            // Only an explicit Dispose releases the adapter. The field is then nulled, so a second
            // call does nothing.
            if (dispose)
            {
                if (this.textControl != null)
                {
                    ((IDisposable)this.textControl).Dispose();
                    this.textControl = null;
                }
            }
        }
        #endregion

        #region Private fields
        /// <summary>
        /// The only state, used by every member; null before Initialize and after Dispose.
        /// </summary>
        ITextControl textControl;
        #endregion
    }
}
