using System;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using Microsoft.Office.Interop.Word;
using PELVOVAN.Internal.Common;
using PELVOVAN.Internal.Common.Utils;
using Application = Microsoft.Office.Interop.Word.Application;

namespace PELVOVAN.TextControlAdapters.WordOffice10
{
	/// <summary>
	/// Binding of the Word adapter: to a document open in Word, or to one given as content that
	/// is opened in a Word of its own.
	/// </summary>
	partial class WordTextControlAdapter
	{
		public WordTextControlAdapter()
		{
		}

		/// <summary>
		/// The content (Word XML or RTF, as the SDK stores a document) is kept in a temporary
		/// file and opened in a new, visible Word; Initialize(null, ...) then binds to it.
		/// </summary>
		public WordTextControlAdapter(byte[] content)
		{
			_documentTempFile = new TemporaryFile("doc", KnownTemporaryDirectories.PelvovanApi.ToString());
			File.WriteAllBytes(_documentTempFile.FullName, content);

			_wordApp = (Application)Activator.CreateInstance(Type.GetTypeFromProgID("Word.Application", true));
			object fileName = _documentTempFile.FullName;
			object missing = Missing.Value;
			_wordDocumentApp = _wordApp.Documents.Open(ref fileName, ref missing, ref missing, ref missing, ref missing, ref missing,
				ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing);
			_wordApp.Visible = true;
		}

		/// <summary>
		/// Binds to the document (null: the one opened from content) and, when asked, follows
		/// Word's selection, close, save and quit events.
		/// </summary>
		public void Initialize(object document, bool subscribeEvents)
		{
			if (document != null)
			{
				_wordDocumentApp = (Document)document;
				_wordApp = _wordDocumentApp.Application;
			}

			Window window = _wordDocumentApp.ActiveWindow;
			_documentWindowCaption = window.Caption;
			Marshal.ReleaseComObject(window);

			var documentWindow = FindDocumentWindow();
			if (documentWindow != IntPtr.Zero)
			{
				_document2WindowHandle = new DocumentWindowHandle(documentWindow);
			}

			if (!subscribeEvents)
			{
				return;
			}

			_eventsApp = _wordApp;
			_eventsApp.WindowSelectionChange += ApplicationWindowSelectionChange;
			_eventsApp.DocumentBeforeClose += ApplicationDocumentBeforeClose;
			_eventsApp.DocumentBeforeSave += ApplicationDocumentBeforeSave;

			// One Word serves every adapter, so Quit is followed once.
			if (!PELVOVANGlobalFlags.WordAppEventQuitSubscribed)
			{
				_eventsApp.Quit += AppOnQuit;
				PELVOVANGlobalFlags.WordAppEventQuitSubscribed = true;
			}
		}

		protected override void Dispose(bool disposing)
		{
			base.Dispose(disposing);
			if (!disposing)
			{
				return;
			}

			UnsubscribeAppEvents();

			// A Word started for content is closed with it; a Word the user opened stays.
			if (_documentTempFile != null)
			{
				try
				{
					object saveChanges = 0; // wdDoNotSaveChanges
					object missing = Missing.Value;
					_wordApp?.Quit(ref saveChanges, ref missing, ref missing);
				}
				catch (COMException x)
				{
					PELVOVANContainer.CurrentLog.Warn("Word could not be closed.", x);
				}

				_documentTempFile.Dispose();
				_documentTempFile = null;
			}

			if (_wordDocumentApp != null)
			{
				Marshal.ReleaseComObject(_wordDocumentApp);
				_wordDocumentApp = null;
			}

			if (_wordApp != null)
			{
				Marshal.ReleaseComObject(_wordApp);
				_wordApp = null;
			}
		}

		/// <summary>
		/// The overlays of the locked document are drawn in the cover window, which is created
		/// here if needed.
		/// </summary>
		private void InnerLockTextControl()
		{
			EnsureCoverWindow();
		}

		private void InnerUnlockTextControl()
		{
			RemoveSelectionHighlight();
		}

		/// <summary>
		/// The bound document must not be closed while it is bound.
		/// </summary>
		private void ApplicationDocumentBeforeClose(Document doc, ref bool cancel)
		{
			bool isCurrentWindowAppWindow = false;
			CheckForActiveWindow(doc, ref isCurrentWindowAppWindow, ref cancel);
		}

		/// <summary>
		/// The numbered tags are taken down before the bound document is saved.
		/// </summary>
		private void ApplicationDocumentBeforeSave(Document doc, ref bool saveAsUI, ref bool cancel)
		{
			bool isCurrentWindowAppWindow = false;
			CheckForWindow(doc, ref isCurrentWindowAppWindow);
			if (isCurrentWindowAppWindow)
			{
				RemoveSelectionHighlight();
			}
		}

		private void UnsubscribeAppOnQuit(object state)
		{
			if (_eventsApp != null)
			{
				_eventsApp.Quit -= AppOnQuit;
			}
		}

		private void UnsubscribeAppEvents()
		{
			if (_eventsApp == null)
			{
				return;
			}

			_eventsApp.WindowSelectionChange -= ApplicationWindowSelectionChange;
			_eventsApp.DocumentBeforeClose -= ApplicationDocumentBeforeClose;
			_eventsApp.DocumentBeforeSave -= ApplicationDocumentBeforeSave;
			_eventsApp = null;
		}

		/// <summary>
		/// The document window (_WwG) inside the Word main window (OpusApp) whose title holds
		/// the document window's caption.
		/// </summary>
		private IntPtr FindDocumentWindow()
		{
			var desktop = new HandleRef(null, IntPtr.Zero);
			var mainWindow = IntPtr.Zero;
			while (IntPtr.Zero != (mainWindow = NativeMethods.FindWindowEx(desktop, mainWindow, "OpusApp", null)))
			{
				var title = new StringBuilder(512);
				NativeMethods.GetWindowText(mainWindow, title, title.Capacity);
				if (title.ToString().Contains(_documentWindowCaption))
				{
					return GetChildWindowHandle(mainWindow, "_WwG", null);
				}
			}

			PELVOVANContainer.CurrentLog.Warn(string.Format("No Word window found for '{0}'.", _documentWindowCaption));
			return IntPtr.Zero;
		}
	}
}
