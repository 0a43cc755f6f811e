/*
 * Message and login dialogs for callers that choose whether an error or warning should interrupt
 * them. The silent variants log the message and hand the display to ThreadManager.Invoke, while
 * the others call UIManager directly. ShowUserLogin builds a modal dialog on the main window and
 * turns its response into a UserLoginResult.
 */
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Services;
using Gtk;
using UIManager = Daldevel.RemoteDesktopManager.Managers.UIManager;

namespace Client.Services
{
	/// <summary>
	/// The messages and the login prompt of the credential resolvers.
	/// </summary>
	public partial class UIService
	{
		public void ShowErrorMessage(string message, bool silent) => this.ShowErrorMessage(message, null, silent);

		public void ShowErrorMessage(string message, string details, bool silent)
		{
			// Details go on a new line after the message; with none, the message is shown alone.
			string text = string.IsNullOrEmpty(details) ? message : message + "\n" + details;
			if (silent)
			{
				this.ShowSilentErrorMessage(text);
			}
			else
			{
				UIManager.ShowErrorMessage(text);
			}
		}

		public void ShowWarningMessage(string message, bool silent)
		{
			if (silent)
			{
				// Same path as ShowSilentErrorMessage but for warnings: logged at debug level,
				// then shown through ThreadManager.Invoke.
				LogManager.LogDebug(message);
				ThreadManager.Invoke(() => UIManager.ShowWarningMessage(message));
			}
			else
			{
				UIManager.ShowWarningMessage(message);
			}
		}

		public void ShowMessage(string message)
		{
			// The message is passed as the argument of a {0} format, so braces in it are shown as
			// text. Destroy after Run closes the dialog.
			using (MessageDialog dialog = new MessageDialog(UIManager.FrmMain as Window, DialogFlags.Modal, MessageType.Info, ButtonsType.Close, false, "{0}", message))
			{
				dialog.Run();
				dialog.Destroy();
			}
		}

		public IUserLoginResult ShowUserLogin(string userName, string domain, string password)
		{
			using (Dialog dialog = new Dialog("Login", UIManager.FrmMain as Window, DialogFlags.Modal))
			{
				Grid grid = new Grid { RowSpacing = 6, ColumnSpacing = 12, BorderWidth = 12 };
				// Null arguments prefill empty fields.
				Entry txtUserName = new Entry { Text = userName ?? string.Empty, WidthChars = 30 };
				Entry txtDomain = new Entry { Text = domain ?? string.Empty };
				// ActivatesDefault together with DefaultResponse Ok lets Enter in the password
				// field confirm the dialog.
				Entry txtPassword = new Entry { Text = password ?? string.Empty, Visibility = false, ActivatesDefault = true };
				grid.Attach(new Label("User name") { Xalign = 0 }, 0, 0, 1, 1);
				grid.Attach(txtUserName, 1, 0, 1, 1);
				grid.Attach(new Label("Domain") { Xalign = 0 }, 0, 1, 1, 1);
				grid.Attach(txtDomain, 1, 1, 1, 1);
				grid.Attach(new Label("Password") { Xalign = 0 }, 0, 2, 1, 1);
				grid.Attach(txtPassword, 1, 2, 1, 1);
				dialog.ContentArea.PackStart(grid, false, false, 0);
				dialog.AddButton("Cancel", ResponseType.Cancel);
				dialog.AddButton("OK", ResponseType.Ok);
				dialog.DefaultResponse = ResponseType.Ok;
				dialog.ShowAll();
				// Only OK returns the typed values. Cancel, or closing the window, gives Cancel
				// set and the other fields null.
				UserLoginResult result = dialog.Run() == (int)ResponseType.Ok
					? new UserLoginResult { UserName = txtUserName.Text, Domain = txtDomain.Text, Password = txtPassword.Text }
					: new UserLoginResult { Cancel = true };
				dialog.Destroy();
				return result;
			}
		}

		private class UserLoginResult : IUserLoginResult
		{
			public bool Cancel { get; set; }

			public string Domain { get; set; }

			public string Password { get; set; }

			public string UserName { get; set; }
		}
	}
}
