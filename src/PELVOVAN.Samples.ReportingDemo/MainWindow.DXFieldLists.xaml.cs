/*
 * Diagnostic helpers for the window: one picks a random entry from a shared string array, the
 * other two read a rich-text control's document variables and bookmarks through dynamic binding
 * and write each to Trace with a zero-based index.
 */
using Microsoft.Win32;
using System;
using System.Windows;
using log4net;
using System.Diagnostics;
using System.Windows.Controls;

namespace PELVOVAN.Samples.ReportingDemo
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        #region Private Methods

        private string GetNextPseudoRandomFieldElement()
        {
            // Next's upper bound is exclusive, so the index stays within the array, which must be
            // non-empty.
            return _pseudoRandomStrings[_pseudoRnd.Next(0, _pseudoRandomStrings.Length)];
        }

        private void ListVariables(Control devexRichText, string[] fieldNames)
        {
            int i = 0;
            // Dynamic binding resolves Document and Variables at run time, so a control without
            // them throws here.
            dynamic variables = ((dynamic)devexRichText).Document.Variables;
            foreach (string fieldName in fieldNames)
            {
                string variableValue = (string)variables[fieldName];
                System.Diagnostics.Trace.WriteLine(string.Format("UpdateDXFields - Variable {0}: name: {1}, value: {2}", i++, fieldName, variableValue));
            }
        }
        private void ListBookmarks(Control devexRichText)
        {
            System.Diagnostics.Trace.WriteLine("UpdateDXFields - pre: bookmark enumeration");
            int i = 0;
            foreach (dynamic bmk in ((dynamic)devexRichText).Document.Bookmarks)
            {

                // Each bookmark's text is read from its Range on the same document.
                string tmpStr = ((dynamic)devexRichText).Document.GetText(bmk.Range);
                System.Diagnostics.Trace.WriteLine(string.Format("UpdateDXFields - Bookmark {0}: name: {1}, text: {2}", i++, (string)bmk.Name.ToString(), tmpStr));
            }
        }

        #endregion Private Methods
    }
}
