/*
 * Compares two wave-format objects field by field through dynamic binding, within the main window
 * class.
 */
namespace PELVOVAN.Samples.ReportingDemo {
    using System;
    using System.Text;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Threading;
    using log4net;
    using PELVOVAN.Reporting;
    using PELVOVAN.Reporting.Controls.Wpf;
    
    
    /// <summary>
    /// Interaction logic for MainWindow.xaml.
    /// </summary>
    public partial class MainWindow : Window, IDisposable {
        /// <summary>
        /// Members are resolved at runtime, so an argument lacking any compared property fails with
        /// a binder exception rather than returning false.
        /// </summary>
        private bool IsSameWaveFormat(dynamic w1, dynamic w2) {
            // True only when all seven properties match; && stops at the first mismatch.
            return (w1.AverageBytesPerSecond == w2.AverageBytesPerSecond) && (w1.BitsPerSample == w2.BitsPerSample) && (w1.BlockAlign == w2.BlockAlign) && (w1.Channels == w2.Channels) && (w1.Encoding == w2.Encoding) && (w1.ExtraSize == w2.ExtraSize) && (w1.SampleRate == w2.SampleRate);
        }
    }
}
