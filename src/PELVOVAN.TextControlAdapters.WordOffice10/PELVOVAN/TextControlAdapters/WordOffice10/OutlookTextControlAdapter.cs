/*
 * Holds the Outlook application, its event sinks and the Word document of an inline response, and
 * exposes that document as the adapter's UI element. Focusing brings the stored document window to
 * the foreground and throws if that fails. FindParentWindow searches the native window tree depth
 * first for a window of a given class. Unloading hands UnloadPELVOVAN to the reporting
 * synchronization context and then calls Dispose(true), which runs the base cleanup and then
 * releases the held COM objects and clears their fields.
 */
using System;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows;
using Microsoft.Office.Interop.Outlook;
using Microsoft.Office.Interop.Word;
using PELVOVAN.Internal.Common;
using PELVOVAN.Internal.Common.Exceptions;
using PELVOVAN.Internal.Common.NativeMethodWrappers;
using PELVOVAN.Internal.Common.SharedCode;
using PELVOVAN.Internal.Common.Utils;
using Application = Microsoft.Office.Interop.Outlook.Application;
using Exception = System.Exception;
using Window = System.Windows.Window;

namespace PELVOVAN.TextControlAdapters.WordOffice10
{
  internal partial class OutlookTextControlAdapter : OfficeTextControlAdapter
  {
    /// <summary>
    /// COM references held by the adapter. Dispose releases each one and sets it to null, but only
    /// when _outlookInlineResponseWindowSink is non-null.
    /// </summary>
    private Application _outlookApplication;
    private ApplicationEvents_11_Event _applicationEventsSink;
    private ItemEvents_10_Event _outlookInlineResponseWindowSink;
    private Document _wordDocument;

    public OutlookTextControlAdapter()
    {
      // GetCallingAssembly returns the assembly of the code that called this constructor, so the
      // check runs against the creator of the adapter rather than against this assembly.
      EnforceCodeAccessPermissions(Assembly.GetCallingAssembly());
    }

    public override object UiElement
    {
      get
      {
        // Null until the document is assigned, and null again after Dispose has released it.
        return _wordDocument;
      }
    }

    protected override void FocusDocument2WindowHandle()
    {
      PELVOVANContainer.CurrentLog.Debug("SetFocus on _document2WindowHandle");

      // DangerousGetHandle returns the raw handle without adding a reference, so
      // _document2WindowHandle must stay open for the length of this call.
      bool success = SharedCode.ForceSetForegroundWindow(_document2WindowHandle.DangerousGetHandle(),IntPtr.Zero);

      if (!success)
      {
        string message = string.Format("Failed to set focus in the Inline Response window, WindowInfo={0}", WindowHandleHelper.GetWindowProcessInfo(_document2WindowHandle.DangerousGetHandle()));
        // The message includes the target window's process information, so a failed focus attempt
        // can be traced in the log.
        throw new PELVOVANInternalErrorException(message);
      }
    }

    protected override void Dispose(bool disposing)
    {
      // The base class is disposed first; the COM references are released only afterwards.
      base.Dispose(disposing);

      if (_outlookInlineResponseWindowSink != null) // Lets assume that the event handlers have been initialized successfully.
      {
        #region Release the com objects used 

        if (_wordDocument != null)
        {
          // The document is released before its wrapper, the event sinks and the application
          // object, in that order.
          Marshal.ReleaseComObject(_wordDocument);
          _wordDocument = null;
        }

        if (_wordDocumentWrapper != null)
        {
          _wordDocumentWrapper.Dispose();
          _wordDocumentWrapper = null;
        }

        if (_outlookInlineResponseWindowSink != null)
        {
          Marshal.ReleaseComObject(_outlookInlineResponseWindowSink);
          _outlookInlineResponseWindowSink = null;
        }

        if (_applicationEventsSink != null)
        {
          Marshal.ReleaseComObject(_applicationEventsSink);
          _applicationEventsSink = null;
        }

        if (_outlookApplication != null)
        {
          Marshal.ReleaseComObject(_outlookApplication);
          _outlookApplication = null;
        }
        #endregion
      }
    }

    private void InlineResponse(ref bool cancel)
    {
      // Setting cancel to true tells Outlook to abort the action that raised the event, every time
      // it is raised.
      cancel = true;
    }

    private void InlineResponse2(ref bool cancel)
    {
      cancel = true;
    }

    /// <summary>
    /// Returns the first window of the given class, searched depth first below parentWindowHandle:
    /// first a direct child, then each child's subtree in enumeration order. Returns IntPtr.Zero
    /// when no window matches.
    /// </summary>
    private IntPtr FindParentWindow(IntPtr parentWindowHandle, string childWindowClass)
    {
      HandleRef parentHandle = new HandleRef(null, parentWindowHandle);
      IntPtr windowHandle = NativeMethods.FindWindowEx(parentHandle, IntPtr.Zero, childWindowClass, null);

      if (windowHandle != IntPtr.Zero)
        return windowHandle;
      else
      {
        #region Exception handling

        // A zero handle with last error 0 or ERROR_NO_NAV_SIB simply means no match was found. Any
        // other code is logged as a warning, and the search continues.
        int errorCode = Marshal.GetLastWin32Error();
        switch (errorCode)
        {
          case 0: // NO error
            break;

          case 14007: // ERROR_NO_NAV_SIB
            break;

          default:
            PELVOVANContainer.CurrentLog.Warn(string.Format("FindWindowEx failed for, handle=0x{0}, className={1}, LastWin32Error={2}", parentWindowHandle.ToString("X8"), childWindowClass, errorCode));
            break;
        }

        #endregion Exception handling

        // Recursively search child windows
        IntPtr childHandle = IntPtr.Zero;
        // Null class and title match every child. Passing the previous child as the start point
        // walks the siblings one by one until FindWindowEx returns zero.
        while ((childHandle = NativeMethods.FindWindowEx(parentHandle, childHandle, null, null)) != IntPtr.Zero)
        {
          windowHandle = FindParentWindow(childHandle, childWindowClass);

          if (windowHandle != IntPtr.Zero)
            return windowHandle;
        }

        #region Exception handling

        // The same classification is applied to the error left when the sibling walk ends.
        errorCode = Marshal.GetLastWin32Error();
        switch (errorCode)
        {
          case 0: // NO error
            break;

          case 14007: // ERROR_NO_NAV_SIB
            break;

          default:
            PELVOVANContainer.CurrentLog.Warn(string.Format("FindWindowEx failed for, handle=0x{0}, LastWin32Error={1} in the recursive call", parentWindowHandle.ToString("X8"), errorCode));
            break;
        }

        #endregion Exception handling
      }

      // Reached only when neither a direct child nor any nested window matched.
      return IntPtr.Zero;
    }

    private void DisconnectAndUnloadPELVOVAN()
    {
      PELVOVANContainer.CurrentLog.Info("Unloading PELVOVAN");

      // Unloading is requested while the COM references are still held; Dispose(true) releases
      // them afterwards.
      PELVOVANContainer.ReportingSynchronizationContextSend.Invoke(new ExtendedSendOrPostCallback
      {
        StackInfo = "[OutlookTextControlAdapter.DisconnectAndUnloadPELVOVAN()] invoke(OutlookTextControlAdapter.UnloadPELVOVAN)",
        TimeStamp = DateTime.UtcNow,
        Method    = new SendOrPostCallback(UnloadPELVOVAN),
      });

      // Disconnect (unhook) event handlers
      Dispose(true);
    }
  }
}
