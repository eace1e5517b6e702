/*
 * Bridges a Word document to the shared Office text-control base. The document is exposed as the
 * UI element, lock and unlock add Word-specific steps around the base calls, and Word's selection
 * and quit events are either filtered or turned into cleanup. The fields hold the Word
 * application, the document, the event source and the caption used to match the document's window,
 * and GetChildWindowHandle searches native child windows depth-first.
 */
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using Microsoft.Office.Interop.Word;
using PELVOVAN.Internal.Common;
using PELVOVAN.Internal.Common.Utils;
using PELVOVAN.Internal.Core;
using Application = Microsoft.Office.Interop.Word.Application;
using Window = Microsoft.Office.Interop.Word.Window;

namespace PELVOVAN.TextControlAdapters.WordOffice10
{
	partial class WordTextControlAdapter : OfficeTextControlAdapter
	{
		private readonly bool _isOutlookWindowType;
		private readonly bool _isDesignWindowType;
		private string _documentWindowCaption;
		private TemporaryFile _documentTempFile;
		private Application _wordApp;
		private Document _wordDocumentApp;
		private ApplicationEvents4_Event _eventsApp;
		private bool _storedScrollLocking;
		private bool _storedScreenUpdates = true;

		public override object UiElement
		{
			get
			{
				return _wordDocumentApp;
			}
		}

		public override void LockTextControl (AudioFocusType lockAudioFocus)
		{
			// The Word-specific lock runs before the base lock, and unlocking reverses that order.
			InnerLockTextControl();
			base.LockTextControl(lockAudioFocus);
		}

		public override void UnlockTextControl ()
		{
			try
			{
				base.UnlockTextControl();
				// If the base unlock throws, the inner unlock is skipped.
				InnerUnlockTextControl();
			}
			catch (COMException AppException)
			{
				PELVOVANContainer.CurrentLog.Error("UnlockTextControl catched a COMException", AppException);
				// This one error code, or a message that names EssentialUiElement, is logged and
				// swallowed; any other COMException is rethrown with its stack intact.
				if (AppException.ErrorCode == unchecked((int)0x800706BA) || AppException.Message.Contains("EssentialUiElement"))
				{
					return;
				}

				// otherwise - hard failure hit: rethrow
#pragma warning disable MISCUSE
				throw; // NOSONAR
#pragma warning restore MISCUSE
			}
		}

		protected override void FocusDocument2WindowHandle()
		{
		}

		protected void ApplicationWindowSelectionChange(Selection selection)
		{
			// The window and document wrappers are released at once, the window before the
			// document it came from; the selection itself is not released here.
			Document doc = selection.Document;
			Window activeWindow = doc.ActiveWindow;
			if (activeWindow != null)
			{
				Marshal.ReleaseComObject(activeWindow);
				activeWindow = null;
			}
			if (doc != null)
			{
				Marshal.ReleaseComObject(doc);
				doc = null;
			}

			if (!PelvovanBindingMarker("//1", selection))
			{
				return;
			}

			// Both the selection subscription and the text change subscription must be active for
			// the event to be raised.
			if (!IsSelectionChangeEventSubscribed || !IsTextChangeEventSubscribed)
			{
				return;
			}

			// While highlight windows are being shown the change is ignored; otherwise the old
			// highlight is removed before listeners are told.
			if (!HighlightWindowsShowInProgress)
			{
				RemoveSelectionHighlight();
				RaiseSelectionChangedEvent();
			}
		}

		/// <summary>
		/// Sets cancel to true only when the document's active window has the stored caption;
		/// otherwise cancel keeps the caller's value.
		/// </summary>
		private void CheckForActiveWindow(Document doc, ref bool isCurrentWindowAppWindow, ref bool cancel)
		{
			Window currWindow = doc.ActiveWindow;
			if (currWindow != null)
			{
				if (currWindow.Caption == _documentWindowCaption)
				{
					cancel = true;
				}

				Marshal.ReleaseComObject(currWindow);
				currWindow = null;
			}
		}

		/// <summary>
		/// Only ever sets the flag to true, so the caller must start it at false.
		/// </summary>
		private void CheckForWindow(Document doc, ref bool isCurrentWindowAppWindow)
		{
			Window activeWindow = doc.ActiveWindow;
			if (activeWindow != null)
			{
				if (activeWindow.Caption == _documentWindowCaption)
				{
					PELVOVANContainer.CurrentLog.Info(string.Format("Found matching Window Caption: '{0}'", _documentWindowCaption));
					isCurrentWindowAppWindow = true;
				}

				Marshal.ReleaseComObject(activeWindow);
				activeWindow = null;
			}
		}

		private void AppOnQuit()
		{
			PELVOVANContainer.CurrentLog.Info("Received the AppOnQuit message");
			// The global flag makes the unsubscribe run once per subscription, while Dispose runs
			// on every quit.
			if (PELVOVANGlobalFlags.WordAppEventQuitSubscribed)
			{
				PELVOVANContainer.ReportingSynchronizationContextSend(new ExtendedSendOrPostCallback
				{
					StackInfo = "",
					TimeStamp = DateTime.UtcNow,
					Method = UnsubscribeAppOnQuit,
				});

				PELVOVANGlobalFlags.WordAppEventQuitSubscribed = false;
			}

#pragma warning disable MISCUSE
			Dispose(true); // NOSONAR
#pragma warning restore MISCUSE
		}

		/// <summary>
		/// Returns the first window found depth-first: a direct child that matches both class and
		/// caption wins, otherwise each child is searched in turn. IntPtr.Zero means no match was
		/// found.
		/// </summary>
		private IntPtr GetChildWindowHandle(IntPtr parentHWnd, string childClass, string childCaption)
		{
			var parentWnd = new HandleRef(null, parentHWnd);
			var childWnd = NativeMethods.FindWindowEx(parentWnd, IntPtr.Zero, childClass, childCaption);

			// A nonzero last error is only logged at debug level, and the search goes on.
			var error = Marshal.GetLastWin32Error();
			if (error != 0)
			{
				var errorMessage = new Win32Exception(error).Message;
				var messageTemplate =
					"In GetChildWindowHandle: FindWindowEx failed (no child window found). " +
					"Parent Window [{0}] was asked for Class=[{1}] and Caption=[{2}]. " +
					"The call to GetChildWindowInformation resulted in error (was the Browser Control already initialized?): [{3}] - {4}";

				var message = string.Format(messageTemplate, parentHWnd.ToInt32(), childClass, childCaption, error, errorMessage);
				PELVOVANContainer.CurrentLog.Debug(message);
			}

			if (childWnd != IntPtr.Zero)
			{
				return childWnd;
			}

			// Passing the previous child as the starting point, with a null class and caption,
			// steps through every sibling.
			while (IntPtr.Zero != (childWnd = NativeMethods.FindWindowEx(parentWnd, childWnd, null, null)))
			{
				var foundWnd = GetChildWindowHandle(childWnd, childClass, childCaption);
				if (foundWnd != IntPtr.Zero)
				{
					return foundWnd;
				}
			}

			error = Marshal.GetLastWin32Error();
			if (error != 0)
			{
				var errorMessage = new Win32Exception(error).Message;
				var messageTemplate =
					"In GetChildWindowHandle: FindWindowEx failed while searching the child windows. " +
					"Parent Window [{0}] was asked for Class=[{1}] and Caption=[{2}]: [{3}] - {4}";

				var message = string.Format(messageTemplate, parentHWnd.ToInt32(), childClass, childCaption, error, errorMessage);
				PELVOVANContainer.CurrentLog.Debug(message);
			}

			return IntPtr.Zero;
		}
	}
}
