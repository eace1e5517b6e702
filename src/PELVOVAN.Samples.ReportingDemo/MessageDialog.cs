using System;
using System.Windows;
using PELVOVAN.Reporting.Interfaces;

namespace PELVOVAN.Samples.ReportingDemo {
  /// <summary>
  /// Interaction logic for MessageDialog.xaml
  /// </summary>
  public partial class MessageDialog : Window {

    private IReporting _reporting;


    /// <summary>
		/// New instance of the MessageDialog.
		/// </summary>
    /// <param name="reporting">Brivarel reporting.</param>
    /// <param name="windowTitle">Title of dialog window.</param>
    /// <param name="message">Message to display.</param>
    public MessageDialog(IReporting reporting, string windowTitle, string message) {

      InitializeComponent();

      _reporting = reporting;

      // The handler stays attached to reporting for as long as reporting lives, since it is never
      // removed here.
      reporting.CommandEvent += new EventHandler<PELVOVAN.Reporting.CommandEventArgs>(Reporting_CommandEvent);

      Title = windowTitle;
      labelMessage.Content = message;
    }


    /// <summary>
    /// Occurs on result of dialog.
    /// </summary>
    public event MessageResultEventHandler MessageResult;


    /// <summary>
		/// Gets or sets result of dialog.
		/// </summary>
    public bool Result {
      get;
      set;
    }


    // event signals button pressed to dialog owner
    protected virtual void OnMessageResult() {

      // Copying to a local first keeps the event from going null between the check and the call.
      MessageResultEventHandler handler = MessageResult;

      if (handler != null) {
        handler(this, EventArgs.Empty);
      }

    }

    private void Reporting_CommandEvent(object sender, PELVOVAN.Reporting.CommandEventArgs args) {

      // Only 21009 and 21010 set Result; any other rule id leaves it unchanged but still raises
      // MessageResult.
      if (args.RuleId == 21009) {
        Result = true;
      }

      if (args.RuleId == 21010) {
        Result = false;
      }

      OnMessageResult();
    }

  }
}
