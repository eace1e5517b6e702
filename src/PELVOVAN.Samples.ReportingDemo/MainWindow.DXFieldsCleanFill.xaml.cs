/*
 * Both command handlers walk every LabelTextBoxCtrl in ClientGrid and rewrite the result text of
 * each field in its rich-edit control. The clean handler writes an empty string and the fill
 * handler writes numbered text from GetReplacementText. Each control is deactivated through
 * _reporting while its fields change, then reactivated unless its name is in
 * _deactivatedEditControls.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using log4net.Config;
using PELVOVAN.Reporting.Controls.Wpf;
using PELVOVAN.Reporting.Interfaces;

namespace PELVOVAN.Samples.ReportingDemo
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow
    {
        #region [CB]CleanDXFieldsCmd
        /// <summary>
        /// Empties the displayed result of every field, leaving each field's code in place.
        /// </summary>
        private void CleanDXFieldsCmd(object sender, ExecutedRoutedEventArgs e)
        {
            //Fix document so mail-merge fields aren't messed up
            var asm = System.Reflection.Assembly.Load("DevExpress.RichEdit.v15.2.Core, Version=15.2.9.0, Culture=neutral, PublicKeyToken=b88d1754d700e49a");
            // Replace is reached by reflection on the SubDocument type, called on the object
            // BeginUpdateDocument returns.
            var dxSubDocType = asm.GetType("DevExpress.XtraRichEdit.API.Native.SubDocument");
            var replaceMethodInfo = dxSubDocType.GetMethod("Replace");
            // Every child of ClientGrid must be a LabelTextBoxCtrl, because the foreach cast
            // throws for any other element.
            foreach (LabelTextBoxCtrl dynCtrl in ClientGrid.Children)
            {
               
                var c = ((Control)dynCtrl.EditControl);
                // The element is switched off before its fields change; it is switched back on at
                // the end of the loop body.
                _reporting.ActivateUIElement(c.Name, false);
                // ReSharper disable once PossibleInvalidCastException
                foreach (dynamic rslt in ((dynamic)c).Document.Fields.ToArray())
                {
                    ((dynamic)c).BeginUpdate();
                    // Each BeginUpdateDocument is paired with EndUpdateDocument on the same range,
                    // inside the control's BeginUpdate/EndUpdate bracket.
                    var subDocument = rslt.ResultRange.BeginUpdateDocument();
                    replaceMethodInfo.Invoke(subDocument, new[] { rslt.ResultRange, string.Empty });
                    rslt.ResultRange.EndUpdateDocument(subDocument);
                    // ReSharper disable once PossibleInvalidCastException
                    ((dynamic)c).EndUpdate();
                }
                // Controls listed in _deactivatedEditControls stay inactive after the update.
                if (!_deactivatedEditControls.Contains(c.Name))
                    _reporting.ActivateUIElement(c.Name, true);
            }
        }
        #endregion

        #region [CB]FillDXFieldsCmd
        /// <summary>
        /// Writes numbered replacement text into each field's result range.
        /// </summary>
        private void FillDXFieldsCmd(object sender, ExecutedRoutedEventArgs e)
        {
            //Fix document so mail-merge fields aren't messed up
            var asm = System.Reflection.Assembly.Load("DevExpress.RichEdit.v15.2.Core, Version=15.2.9.0, Culture=neutral, PublicKeyToken=b88d1754d700e49a");
            var dxSubDocType = asm.GetType("DevExpress.XtraRichEdit.API.Native.SubDocument");
            var replaceMethodInfo = dxSubDocType.GetMethod("Replace");
            foreach (LabelTextBoxCtrl dynCtrl in ClientGrid.Children)
            {
                // The counter is reset for each control, so numbering starts at 1 in every edit
                // control.
                int i = 1;
                var c = ((Control)dynCtrl.EditControl);
                _reporting.ActivateUIElement(c.Name, false);
                // ReSharper disable once PossibleInvalidCastException
                foreach (dynamic rslt in ((dynamic)c).Document.Fields.ToArray())
                {
                    ((dynamic)c).BeginUpdate();
                    var subDocument = rslt.ResultRange.BeginUpdateDocument();
                    var txt = (string)((dynamic)c).Document.GetText(rslt.CodeRange);
                    // The third field of a control, for example, receives GetReplacementText(3).
                    replaceMethodInfo.Invoke(subDocument, new[] { rslt.ResultRange, GetReplacementText(i) });
                    rslt.ResultRange.EndUpdateDocument(subDocument);
                    
                    // ReSharper disable once PossibleInvalidCastException
                    ((dynamic)c).EndUpdate();
                    i++;
                }
                if (!_deactivatedEditControls.Contains(c.Name))
                    _reporting.ActivateUIElement(c.Name, true);
            }
        }
        #endregion
    }
}
