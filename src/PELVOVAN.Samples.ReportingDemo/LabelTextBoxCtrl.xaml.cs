/*
 * Builds a user control pairing a label with one edit control whose kind is chosen by a
 * ControlDescription.Type value at construction. The constructor clears EditControlArea and adds
 * at most one child, which EditControl returns. LabelText hides the label border when given no
 * text, and the size handler keeps that border no wider than the control.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using PELVOVAN.Workflow;

namespace PELVOVAN.Samples.ReportingDemo
{
    public partial class LabelTextBoxCtrl : UserControl
    {
        public LabelTextBoxCtrl(ControlDescription.Type editCtrlType)
        {
            this.InitializeComponent();
            this.EditControlArea.Children.Clear();

            // A rich-edit control loaded by assembly name through reflection, a WPF RichTextBox,
            // or an exception.
            switch (editCtrlType)
            {
                case ControlDescription.Type.DX_RichEdit:
                    {
                        try
                        {
                            // Loading by full assembly name needs no compile-time reference;
                            // failure to load or create rethrows with the message only, without
                            // the inner exception.
                            System.Reflection.Assembly assemblyRichEdit = System.Reflection.Assembly.Load("DevExpress.Xpf.RichEdit.v15.2, Version=15.2.9.0, Culture=neutral, PublicKeyToken=b88d1754d700e49a");
                            Type typeRichEdit = assemblyRichEdit.GetType("DevExpress.Xpf.RichEdit.RichEditControl");
                            System.Windows.Controls.Control richEditCtrl = (System.Windows.Controls.Control)Activator.CreateInstance(typeRichEdit);
                            richEditCtrl.IsEnabled = true;
                            this.EditControlArea.Children.Add(richEditCtrl);
                        }
                        catch (Exception e)
                        {
                            throw new Exception("Cannot load/create DevExpress RichEdit. Check if DevExpress runtime is properly installed: " + e.Message);
                        }
                    }
                    break;
                case ControlDescription.Type.WPF_RichTextBox:
                    RichTextBox richtxtBox = new RichTextBox();
                    this.EditControlArea.Children.Add(richtxtBox);
                    break;
                case ControlDescription.Type.WPF_EditBox:
                // WPF_EditBox and any other value throw, so no control is built for them.
                default:
                    throw new NotImplementedException("Type of edit control not supported.");
            }
        }
        public UIElement EditControl
        {
            // Index 0 is the single control the constructor added; callers cast it to the concrete
            // type.
            get { return this.EditControlArea.Children[0]; }
        }

        public Label Label
        {
            get { return this.ControlLabel; }
        }

        public string LabelText
        {
            set 
            {
                // Null or empty collapses the label border; a later non-empty value sets the
                // content but does not make the border visible again.
                if (String.IsNullOrEmpty(value))
                {
                    this.LabelBorder.Visibility = Visibility.Collapsed;
                }
                else
                {
                    this.Label.Content = value; 
                }
            }
        }

        private void LabelTextBox_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Only shrinks the label border to fit a narrower control; it never widens it again.
            if (e.NewSize.Width < this.LabelBorder.Width)
            {
                this.LabelBorder.Width = e.NewSize.Width;
            }
        }
    }
}
