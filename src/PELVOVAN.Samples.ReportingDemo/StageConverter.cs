/*
 * Maps a workflow recognition stage to a short lowercase English label for WPF bindings, ignoring
 * the target type, parameter and culture; only the forward conversion does any work.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using PELVOVAN.Workflow;

namespace PELVOVAN.Samples.ReportingDemo
{
    public class StageConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Throws InvalidCastException if the bound value is not a DeferredRecognitionStages.
            DeferredRecognitionStages stage = (DeferredRecognitionStages)value;
            string result = string.Empty;

            // Example: DeferredRecognitionStages.Finished yields "recognition finished"; each case
            // ends with break, so the order of the cases does not change the result.
            switch (stage)
            {
                case DeferredRecognitionStages.AwaitingRecognition:
                    result = "awaiting recognition";
                    break;
                case DeferredRecognitionStages.Finished:
                    result = "recognition finished";
                    break;
                case DeferredRecognitionStages.InRecognition:
                    result = "in recognition";
                    break;
                default:
                    // Stages without a text display as empty.
                    result = string.Empty;
                    break;
            }

            // The returned object is always a string and never null, so bound text shows empty
            // rather than a null value.
            return result;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // One-way only; a two-way binding would throw here.
            throw new NotImplementedException();   
        }
    }
}
