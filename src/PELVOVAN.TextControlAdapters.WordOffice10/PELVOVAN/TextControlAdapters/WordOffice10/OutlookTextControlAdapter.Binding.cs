using System;
using System.Runtime.InteropServices;
using Microsoft.Office.Interop.Outlook;
using PELVOVAN.Internal.Common;
using Document = Microsoft.Office.Interop.Word.Document;

namespace PELVOVAN.TextControlAdapters.WordOffice10
{
  /// <summary>
  /// Binding of the Outlook adapter to the Word editor of an inspector (the inline response).
  /// </summary>
  internal partial class OutlookTextControlAdapter
  {
    /// <summary>
    /// Binds to the inspector's Word editor; when asked, Outlook's quit unbinds, and closing or
    /// sending the item is held back while it is bound.
    /// </summary>
    public void Initialize(object inspectorObject, bool subscribeEvents)
    {
      var inspector = (Inspector)inspectorObject;
      _outlookApplication = inspector.Application;
      _wordDocument = (Document)inspector.WordEditor;
      _wordDocumentWrapper = new WordDocumentWrapper(_wordDocument);
      PELVOVANContainer.CurrentLog.Info(string.Format("Outlook inspector bound (Word {0}).", _wordDocumentWrapper.WordVersion));

      IntPtr inspectorWindow;
      ((IOleWindow)inspector).GetWindow(out inspectorWindow);
      var documentWindow = FindParentWindow(inspectorWindow, "_WwG");
      if (documentWindow != IntPtr.Zero)
      {
        _document2WindowHandle = new DocumentWindowHandle(documentWindow);
      }

      if (!subscribeEvents)
      {
        return;
      }

      _applicationEventsSink = (ApplicationEvents_11_Event)_outlookApplication;
      _applicationEventsSink.Quit += DisconnectAndUnloadPELVOVAN;

      _outlookInlineResponseWindowSink = (ItemEvents_10_Event)inspector.CurrentItem;
      _outlookInlineResponseWindowSink.Close += InlineResponse;
      _outlookInlineResponseWindowSink.Send += InlineResponse2;
    }

    /// <summary>
    /// Outlook is quitting: the document is unlocked (its view restored) before the adapter
    /// lets go of it.
    /// </summary>
    private void UnloadPELVOVAN(object state)
    {
      try
      {
        UnlockTextControl();
      }
      catch (COMException x)
      {
        PELVOVANContainer.CurrentLog.Warn("The inline response could not be unlocked.", x);
      }

      if (_outlookInlineResponseWindowSink != null)
      {
        _outlookInlineResponseWindowSink.Close -= InlineResponse;
        _outlookInlineResponseWindowSink.Send -= InlineResponse2;
      }

      if (_applicationEventsSink != null)
      {
        _applicationEventsSink.Quit -= DisconnectAndUnloadPELVOVAN;
      }
    }
  }
}
