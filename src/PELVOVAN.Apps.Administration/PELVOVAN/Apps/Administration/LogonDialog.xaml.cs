/*
 * Shows a WPF logon window that fills in the product title, the last user name and a starting
 * language, then signs in through the central repository. OKButton_Click and the static TryLogOn
 * both reach DoLogonInternal, which opens the data session and records the user. TryLogOn saves
 * the name only on success, so the next constructor call prefills it. The language choice is kept
 * in the same Settings store, and changing a language that was already saved can restart the
 * process. With suppressUI set, failures go to the log and console instead of message boxes.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Security;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using PELVOVAN.Apps.Administration.Properties;
using PELVOVAN.CentralRepository;
using PELVOVAN.Internal.Common;
using PELVOVAN.Internal.Common.Utils;

namespace PELVOVAN.Apps.Administration
{
	public sealed partial class LogonDialog : Window
	{
		public LogonDialog()
		{
			this.InitializeComponent();
			Assembly assembly = base.GetType().Assembly;
			object[] customAttributes = assembly.GetCustomAttributes(typeof(AssemblyProductAttribute), false);
			if (customAttributes.Length == 1)
			{
				string product = ((AssemblyProductAttribute)customAttributes[0]).Product;
				string prefix = "Microsoft ";
				if (product != null && product.StartsWith(prefix))
				{
					product = product.Remove(0, prefix.Length - 1);
				}
				this.TitleText.Text = product;
			}
			// An empty saved name, as on first use, falls back to the fixed default account name.
			if (string.IsNullOrEmpty(Settings.Default.LastLogOnName))
			{
				this.UserNameBox.Text = "ADMINISTRATOR";
			}
			else
			{
				this.UserNameBox.Text = Settings.Default.LastLogOnName;
			}
			// The saved language tag is tried first; a match ends the constructor, so the culture
			// fallbacks below are skipped.
			ComboBoxItem comboBoxItem = this.LanguageBox.Items.OfType<ComboBoxItem>().FirstOrDefault<ComboBoxItem>((ComboBoxItem cbitem) => cbitem.Tag.ToString() == Settings.Default.LastLogOnLanguage);
			if (comboBoxItem != null)
			{
				this.LanguageBox.SelectedItem = comboBoxItem;
				return;
			}
			CultureInfo ietfLanguageTag = App.CurrentCulture;
			comboBoxItem = this.LanguageBox.Items.OfType<ComboBoxItem>().FirstOrDefault<ComboBoxItem>((ComboBoxItem cbitem) => cbitem.Tag.ToString() == ietfLanguageTag.IetfLanguageTag);
			if (comboBoxItem == null)
			{
				// This fallback compares only the part of each item tag before the first hyphen
				// with the parent culture. For culture de-AT the parent is de, and an item tagged
				// de-DE splits to de and matches.
				comboBoxItem = this.LanguageBox.Items.OfType<ComboBoxItem>().FirstOrDefault<ComboBoxItem>((ComboBoxItem cbitem) => cbitem.Tag.ToString().Split(new char[] { '-' })[0] == ietfLanguageTag.Parent.IetfLanguageTag);
			}
			if (comboBoxItem == null)
			{
				this.LanguageBox.SelectedIndex = 1;
				return;
			}
			this.LanguageBox.SelectedItem = comboBoxItem;
		}

		private void CancelButton_Click(object sender, RoutedEventArgs e)
		{
			base.DialogResult = new bool?(false);
			base.Close();
		}

		public static bool TryLogOn(string userName, string password, bool suppressUI)
		{
			bool loggedOn;
			try
			{
				Mouse.OverrideCursor = Cursors.Wait;
				if (LogonDialog.DoLogonInternal(userName, password, suppressUI))
				{
					// The cursor is restored before the settings write; the finally block resets
					// it again on every path, including exceptions.
					Mouse.OverrideCursor = null;
					// The name is stored only after a successful logon, so a failed attempt keeps
					// the previous prefill.
					Settings.Default.LastLogOnName = userName;
					Settings.Default.Save();
					loggedOn = true;
				}
				else
				{
					loggedOn = false;
				}
			}
			finally
			{
				Mouse.OverrideCursor = null;
			}
			return loggedOn;
		}

		private static bool DoLogonInternal(string userName, string password, bool suppressUI)
		{
			User user;
			bool loggedOn;
			try
			{
				AuthenticationResult authenticationResult = CentralRepositoryFactory.OpenDataSession(userName, password, out user);
				if (authenticationResult == AuthenticationResult.Authenticated)
				{
					// The authenticated user is handed to the details pages; every other result
					// leaves it unset.
					DetailsPageBase.SetLoggedInUser(user);
					loggedOn = true;
				}
				else if (authenticationResult == AuthenticationResult.InsufficientRights)
				{
					// An account without the rights to log on here gets the same message resource as
					// a wrong password.
					string message = StringResourceHelper.GetString("strIncorrectUserNamePasswordWarning");
					if (!suppressUI)
					{
						string caption = StringResourceHelper.GetString("strCaption_Error");
						MessageBox.Show(message, caption, MessageBoxButton.OK, MessageBoxImage.Exclamation);
					}
					else
					{
						PELVOVANContainer.CurrentLog.Warn(message);
						Console.WriteLine(message);
					}
					loggedOn = false;
				}
				else if (authenticationResult == AuthenticationResult.InvalidPassword || authenticationResult == AuthenticationResult.UserNotFound)
				{
					string message = StringResourceHelper.GetString("strInvalidUserNameOrPassword");
					if (!suppressUI)
					{
						string caption = StringResourceHelper.GetString("strCaption_Error");
						MessageBox.Show(message, caption, MessageBoxButton.OK, MessageBoxImage.Exclamation);
					}
					else
					{
						PELVOVANContainer.CurrentLog.Warn(message);
						Console.WriteLine(message);
					}
					loggedOn = false;
				}
				else
				{
					// Any result not matched above gets the generic logon-failed message.
					string message = StringResourceHelper.GetString("strLogonFailed");
					if (!suppressUI)
					{
						string caption = StringResourceHelper.GetString("strCaption_Error");
						MessageBox.Show(message, caption, MessageBoxButton.OK, MessageBoxImage.Exclamation);
					}
					else
					{
						PELVOVANContainer.CurrentLog.Warn(message);
						Console.WriteLine(message);
					}
					loggedOn = false;
				}
			}
			catch (Exception exception)
			{
				string message = StringResourceHelper.GetString("strLogonFailed");
				if (suppressUI)
				{
					ApplicationLogger.BuildErrorMessage(exception, message);
				}
				else
				{
					ApplicationLogger.ShowErrorDialog(exception, message, MessageBoxImage.Hand, true);
				}
				// An exception may come after the session was partly opened, so it is closed
				// before failure is returned.
				CentralRepositoryFactory.CloseDataSession();
				loggedOn = false;
			}
			return loggedOn;
		}

		private void LanguageComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			MessageBoxResult messageBoxResult = MessageBoxResult.None;
			// Only the first added item is read. Reselecting the language that is already saved,
			// as the constructor can do, neither prompts nor saves.
			if (Settings.Default.LastLogOnLanguage != ((ComboBoxItem)e.AddedItems[0]).Tag.ToString())
			{
				// With no saved language, as on first run, the choice is stored without asking,
				// and no restart follows because the result stays None.
				if (!string.IsNullOrEmpty(Settings.Default.LastLogOnLanguage))
				{
					string message = StringResourceHelper.GetString("strSystemMustRestartOnLanguageChange");
					string caption = StringResourceHelper.GetString("strCaption_PELVOVANForAD");
					messageBoxResult = MessageBox.Show(message, caption, MessageBoxButton.YesNo, MessageBoxImage.Question);
				}
				Settings.Default.LastLogOnLanguage = ((ComboBoxItem)e.AddedItems[0]).Tag.ToString();
				Settings.Default.Save();
				if (messageBoxResult == MessageBoxResult.Yes)
				{
					// Starts a new copy from the current process name plus .exe, disposes only the
					// returned handle, then shuts this instance down. Answering No still keeps the
					// new tag for the next start.
					using (Process.Start(string.Concat(Process.GetCurrentProcess().ProcessName, ".exe")))
					{
					}
					ApplicationLogger.ShutdownApplication();
				}
			}
		}

		private void LogonDialog_Loaded(object sender, RoutedEventArgs e)
		{
			// Focus goes to the password because the constructor has already filled in the user
			// name.
			this.PasswordBox.Focus();
			this.PasswordBox.SelectAll();
		}

		private void OKButton_Click(object sender, RoutedEventArgs e)
		{
			if (LogonDialog.TryLogOn(this.UserNameBox.Text, this.PasswordBox.Password, false))
			{
				base.DialogResult = new bool?(true);
				base.Close();
			}
		}

		private void OnGotFocus(object sender, RoutedEventArgs e)
		{
			this.UserNameBox.SelectAll();
		}

		private void OnGotMouseCapture(object sender, MouseEventArgs e)
		{
			this.PasswordBox.SelectAll();
		}
	}
}
