/*
 * Shows exception and message dialogs for the administration application and writes what they show
 * to the log through LogMessage. ShowErrorDialog calls BuildErrorMessage, which logs the title and
 * turns the exception into user text. Three unknown-word exceptions get formatted resource
 * strings, an exception with an inner exception is logged in detail, and any other exception is
 * logged and shown by its own Message. When the fatal flag is set, both dialog methods show a
 * second error box and then end the application: ShowErrorDialog by closing the main window,
 * ShowMessageDialog by shutdown plus process exit.
 */
using System;
using System.Windows;

using PELVOVAN.Internal.Common.Utils;
using PELVOVAN.Internal.DataManagement.Exceptions;

public sealed partial class ApplicationLogger
{
    #region Private fields

    /// <summary>
    /// Captured as local time through GetCurrentTime when the class's static fields are
    /// initialized, so it marks the class's first use, not each call.
    /// </summary>
    private static DateTime startTime = GetCurrentTime();
    /// <summary>
    /// 500000 ticks of 100 nanoseconds each is 50 milliseconds.
    /// </summary>
    private static TimeSpan pollInterval = new TimeSpan(500000L);

    #endregion

    #region Public static methods

    /// <summary>
    /// Shows the message for an exception; a fatal error closes the main window afterwards
    /// </summary>
    /// <param name="exception"></param>
    /// <param name="title"></param>
    /// <param name="image"></param>
    /// <param name="fatal"></param>
    public static void ShowErrorDialog(Exception exception, string title, MessageBoxImage image, bool fatal)
    {
        // BuildErrorMessage also writes the log entries, so logging is done before the user sees
        // the first box.
        string message = BuildErrorMessage(exception, title);
        // MessageBox.Show blocks until the user presses OK, so the fatal handling below runs only
        // after this box is dismissed.
        MessageBox.Show(message, title, MessageBoxButton.OK, image);
        if (fatal)
        {
            string fatalMessage = StringResourceHelper.GetString(StringLookup.Get(1707396048));
            string fatalTitle = StringResourceHelper.GetString("Apps.Administration.Common.Error.Title");
            MessageBox.Show(fatalMessage, fatalTitle, MessageBoxButton.OK, MessageBoxImage.Error);
            // Close returns, so control goes back to the caller, which still reaches its own
            // return statement.
            Application.Current.MainWindow.Close();
        }
    }

    /// <summary>
    /// Logs the exception and builds the message shown to the user
    /// </summary>
    /// <param name="exception"></param>
    /// <param name="title"></param>
    /// <returns></returns>
    public static string BuildErrorMessage(Exception exception, string title)
    {
        // Still empty when the inner-exception branch passes it as the first format argument.
        string message = string.Empty;
        // The title is logged on every call, including one with a null exception.
        LogMessage(StringLookup.Get(1707396086) + title, null);
        // Without this check, a null exception would fail every type test and then throw at the
        // InnerException access below.
        if (exception == null)
        {
            message = StringResourceHelper.GetString(StringLookup.Get(1707395588));
        }
        else if (exception is PELVOVANUnknownWordTooShortException)
        {
            // The specific word exceptions are tested before the InnerException branch, so their
            // texts win even when they carry an inner exception.
            PELVOVANUnknownWordTooShortException tooShortException = exception as PELVOVANUnknownWordTooShortException;
            string format = StringResourceHelper.GetString(StringLookup.Get(1707395607));
            message = string.Format(format, tooShortException.Grapheme);
        }
        else if (exception is PELVOVANUnknownWordTooLongException)
        {
            PELVOVANUnknownWordTooLongException tooLongException = exception as PELVOVANUnknownWordTooLongException;
            string format = StringResourceHelper.GetString(StringLookup.Get(1707395622));
            // The format gets the Grapheme as {0} and the MaximumLength as {1}.
            message = string.Format(format, tooLongException.Grapheme, tooLongException.MaximumLength);
        }
        else if (exception is PELVOVANUnknownWordContainsIllegalCharacterException)
        {
            PELVOVANUnknownWordContainsIllegalCharacterException illegalCharacterException = exception as PELVOVANUnknownWordContainsIllegalCharacterException;
            string format = StringResourceHelper.GetString(StringLookup.Get(1707395641));
            message = string.Format(format, illegalCharacterException.Grapheme);
        }
        else if (exception.InnerException != null)
        {
            // Only the inner exception's details are logged here; the outer exception's message
            // and stack are not written.
            LogMessage(StringLookup.Get(1707395656) + exception.InnerException.Message, null);
            LogMessage(StringLookup.Get(1707395656) + exception.InnerException.Source, null);
            LogMessage(StringLookup.Get(1707395656) + exception.InnerException.StackTrace, null);
            LogMessage(StringLookup.Get(1707395656) + exception.InnerException.TargetSite, null);
            string format = StringResourceHelper.GetString(StringLookup.Get(1707395664));
            // {1} receives the inner exception's ToString text, which carries its type, message
            // and stack trace.
            message = string.Format(format, message, exception.InnerException);
        }
        else
        {
            LogMessage(StringLookup.Get(1707396086) + exception.Message, null);
            LogMessage(StringLookup.Get(1707396086) + exception.Source, null);
            LogMessage(StringLookup.Get(1707396086) + exception.StackTrace, null);
            LogMessage(StringLookup.Get(1707396086) + exception.TargetSite, null);
            // The raw exception message reaches the user only in this fallback branch.
            message = exception.Message;
        }
        return message;
    }

    /// <summary>
    /// Logs and shows a message; a fatal message shuts the application down afterwards
    /// </summary>
    /// <param name="message"></param>
    /// <param name="title"></param>
    /// <param name="image"></param>
    /// <param name="fatal"></param>
    public static void ShowMessageDialog(string message, string title, MessageBoxImage image, bool fatal)
    {
        // Title and message are joined by a looked-up separator into a single log line.
        LogMessage(title + StringLookup.Get(1707395683) + message, null);
        MessageBox.Show(message, title, MessageBoxButton.OK, image);
        if (fatal)
        {
            string fatalMessage = StringResourceHelper.GetString(StringLookup.Get(1707396048));
            string fatalTitle = StringResourceHelper.GetString("Apps.Administration.Common.Error.Title");
            MessageBox.Show(fatalMessage, fatalTitle, MessageBoxButton.OK, MessageBoxImage.Error);
            // Environment.Exit(0) ends the process right away, so a caller never gets control back
            // after a fatal message.
            Application.Current.Shutdown();
            Environment.Exit(0);
        }
    }

    /// <summary>
    /// Shuts the application down
    /// </summary>
    public static void ShutdownApplication()
    {
        // Logged first so the entry is written before the process ends with exit code 0.
        LogMessage(StringLookup.Get(1707395704), null);
        Application.Current.Shutdown();
        Environment.Exit(0);
    }

    #endregion

    #region Private static methods

    private static DateTime GetCurrentTime()
    {
        return DateTime.Now;
    }

    #endregion
}
