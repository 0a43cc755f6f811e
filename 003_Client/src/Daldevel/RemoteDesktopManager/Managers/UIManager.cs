using System.Windows.Forms;
using Client.Interfaces;
using Client.Windows.PasswordGenerator;
using Core.Graphics;
using Daldevel.RemoteDesktopManager.Business;
using Gtk;

namespace Daldevel.RemoteDesktopManager.Managers
{
	/// <summary>
	/// The main window and the message dialogs of the client. Buttons of the three-button dialog
	/// answer by position: the first Yes, the second No, the third Cancel; closing it answers No. A dialog made in code is
	/// ended by its Dispose (the using), which destroys it; GtkSharp's Destroy() would free it under
	/// the wrapper, and the wrapper's later release then aborts the program.
	/// </summary>
	public static class UIManager
	{
		public static ILinuxMainForm FrmMain { get; set; }

		public static ViewMode ViewMode { get; set; } = ViewMode.Normal;

		public static void ShowErrorMessage(string message) => Show(MessageType.Error, ButtonsType.Close, message, null);

		public static void ShowWarningMessage(string message) => Show(MessageType.Warning, ButtonsType.Close, message, null);

		public static void ShowAccessDenied(CanSaveResult result) => ShowErrorMessage(result?.Message ?? Properties.MsgResources.AccessDenied);

		public static bool ShowConfirmationMessage(string message) => ShowConfirmationMessage(message, false, MessageBoxIcon.Question);

		public static bool ShowConfirmationMessage(string message, bool defaultYes, MessageBoxIcon icon)
		{
			return Show(MessageType.Question, ButtonsType.YesNo, message, null) == ResponseType.Yes;
		}

		public static DialogResult ShowYesNoQuestionMessage(string message)
		{
			return Show(MessageType.Question, ButtonsType.YesNo, message, null) == ResponseType.Yes ? DialogResult.Yes : DialogResult.No;
		}

		public static DialogResult ShowYesNoCancelMessage(IImage image, string message, string yesText, string noText, string cancelText, string details)
		{
			using (MessageDialog dialog = new MessageDialog(FrmMain as Window, DialogFlags.Modal, MessageType.Question, ButtonsType.None, false, "{0}", message))
			{
				dialog.SecondaryText = details;
				dialog.AddButton(yesText, ResponseType.Yes);
				dialog.AddButton(noText, ResponseType.No);
				dialog.AddButton(cancelText, ResponseType.Cancel);
				ResponseType response = (ResponseType)dialog.Run();
				switch (response)
				{
					case ResponseType.Yes:
						return DialogResult.Yes;
					case ResponseType.Cancel:
						return DialogResult.Cancel;
					default:
						// No, or the dialog closed: the second button, which every caller uses to
						// back out.
						return DialogResult.No;
				}
			}
		}

		/// <summary>
		/// Opens the password generator; with returnPassword, answers the password chosen with
		/// OK, else an empty string.
		/// </summary>
		public static string ShowPasswordGenerator(bool returnPassword = false)
		{
			using (PasswordGeneratorWindow window = new PasswordGeneratorWindow(returnPassword))
			{
				string result = window.Run() == (int)ResponseType.Accept ? window.Password : null;
				window.Destroy();
				return result ?? string.Empty;
			}
		}

		public static void ShowAbout()
		{
			using (AboutDialog dialog = new AboutDialog { ProgramName = ApplicationManager.ApplicationName, Version = Services.Local.UpdateService.CurrentVersion.ToString(), TransientFor = FrmMain as Window })
			{
				dialog.Run();
			}
		}

		public static void ShowLogFile(string text, string fileName, bool scrollToEnd, bool canClear)
		{
			EmbeddedViewManager.OpenEmbeddedLogView();
		}

		private static ResponseType Show(MessageType type, ButtonsType buttons, string message, string details)
		{
			using (MessageDialog dialog = new MessageDialog(FrmMain as Window, DialogFlags.Modal, type, buttons, false, "{0}", message))
			{
				dialog.SecondaryText = details;
				ResponseType response = (ResponseType)dialog.Run();
				return response;
			}
		}
	}
}
