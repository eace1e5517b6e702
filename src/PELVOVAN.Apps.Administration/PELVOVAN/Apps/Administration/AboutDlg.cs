/*
 * Shows the product name and file version read from one of two named loaded assemblies. Pressing
 * left Ctrl+C copies the title, product name and version to the clipboard.
 */
namespace PELVOVAN.Apps.Administration {
    using System;
    using System.Diagnostics;
    using System.Windows;
    using System.Windows.Input;

    public sealed partial class AboutDlg : Window {
        public AboutDlg() {
            this.InitializeComponent();
            System.Reflection.Assembly[] entryAssemblies = AppDomain.CurrentDomain.GetAssemblies();
            FileVersionInfo fileVersionInfo;

            // Every loaded assembly is checked, not only the entry assembly. If both names are
            // loaded, the one enumerated last sets the labels; if neither is, the labels keep
            // their XAML content.
            foreach (System.Reflection.Assembly entryAssembly in entryAssemblies) {
                if (entryAssembly.GetName().Name == global::StringLookup.jk(1707397937) || entryAssembly.GetName().Name == global::StringLookup.jk(1707397978)) {
                    fileVersionInfo = FileVersionInfo.GetVersionInfo(entryAssembly.Location);
                    this.VersionLabel.Content = fileVersionInfo.FileVersion;
                    this.ProductNameLabel.Content = fileVersionInfo.ProductName;
                }
            }
        }

        private void OnOkClick(object sender, RoutedEventArgs e) {
            this.DialogResult = true;
        }

        private void OnKeyUp(object sender, KeyEventArgs e) {
            // Left Ctrl is tested through the current keyboard state when C is released, so right
            // Ctrl does not trigger the copy.
            if (Keyboard.IsKeyDown(Key.LeftCtrl) && e.Key.Equals(Key.C)) {
                // The three label contents are joined in title, product, version order with the
                // looked-up separator between them.
                Clipboard.SetData(DataFormats.Text, string.Join(global::StringLookup.jk(1707397994), this.TitleLabel.Content, this.ProductNameLabel.Content, this.VersionLabel.Content));
            }
        }
    }
}
