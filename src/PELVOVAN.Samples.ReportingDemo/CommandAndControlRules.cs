/*
 * Gives each command and control action a fixed code near 21000; values are explicit, so
 * declaration order does not set them.
 */
#region


#endregion

namespace PELVOVAN.Samples.ReportingDemo
{
    /// <summary>
    /// Rules for the command and control application.
    /// </summary>
    public enum CommandAndControlRules
    {
        MessageBox = 21000,
        Modal = 21001,
        Dialog = 21002,
        OpenFile = 21003,
        NewReport = 21005,
        NewReportSingle = 21006,
        NewReportMulti = 21007,
        NewReportMedical = 21008,
        /// <summary>
        /// Declared before 21009 and 21010 yet holds 21011.
        /// </summary>
        NewReportCustom = 21011,
        NewReportOk = 21009,
        NewReportCancel = 21010
    }
}
