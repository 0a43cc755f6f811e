/*
 * Implements the core's UI service on GTK. Properties and message boxes forward to UIManager, and
 * the rest are modal dialogs parented on the main window. Sleep keeps the GTK main loop handling
 * events while it waits, so callers on the main thread can pause without freezing the window.
 * AskText is the one-line prompt behind the password, vault and registration requests.
 * ShowSelectExportMode hands its choice to a callback instead of returning it.
 */
using System;
using System.Threading;
using DialogResult = System.Windows.Forms.DialogResult;
using Core.Graphics;
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Forms;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Services;
using Gtk;
using UIManager = Daldevel.RemoteDesktopManager.Managers.UIManager;

namespace Client.Services
{
	/// <summary>
	/// The dialogs of the client for the core; the message boxes are UIManager's.
	/// </summary>
	public partial class UIService : IUIService
	{
		public IMainForm FrmMain => UIManager.FrmMain;

		/// <summary>
		/// A plain settable flag; nothing in this class sets or reads it.
		/// </summary>
		public bool MainFormReady { get; set; }

		public ViewMode ViewMode => UIManager.ViewMode;

		public void Invoke(System.Action action) => ThreadManager.Invoke(action);

		/// <summary>
		/// Waits while the main loop goes on handling events.
		/// </summary>
		public void Sleep(int milliseconds)
		{
			// Waits by wall clock. Each pass drains every pending GTK event, then naps 10 ms, so
			// the wait can overrun by one nap plus event handling. Zero or negative returns at
			// once.
			DateTime end = DateTime.Now.AddMilliseconds(milliseconds);
			while (DateTime.Now < end)
			{
				while (Gtk.Application.EventsPending())
				{
					Gtk.Application.RunIteration();
				}
				Thread.Sleep(10);
			}
		}

		public void ShowAccessDenied(CanSaveResult result) => UIManager.ShowAccessDenied(result);

		public void ShowErrorMessage(string message) => UIManager.ShowErrorMessage(message);

		/// <summary>
		/// The details always go after a newline, and the box is raised through
		/// ThreadManager.Invoke.
		/// </summary>
		public void ShowErrorMessage(string message, string details) => ThreadManager.Invoke(() => UIManager.ShowErrorMessage(message + "\n" + details));

		/// <summary>
		/// Errors of sessions: logged, and shown without stopping the caller.
		/// </summary>
		public void ShowSilentErrorMessage(string message)
		{
			LogManager.LogDebug(message);
			ThreadManager.Invoke(() => UIManager.ShowErrorMessage(message));
		}

		public void ShowValidationMessage(string message) => UIManager.ShowWarningMessage(message);

		public void ShowWarningMessage(string message) => UIManager.ShowWarningMessage(message);

		public DialogResult ShowYesNoCancelMessage(IImage image, string message, string yesText, string noText, string cancelText, string details = null)
		{
			return UIManager.ShowYesNoCancelMessage(image, message, yesText, noText, cancelText, details);
		}

		public string ShowLoginPassword() => AskText("Password", "Password", true);

		public string ShowVaultLogin(string name, IImage image) => AskText(name, "Master password", true);

		public void ShowPackDataSource() => UIManager.ShowWarningMessage(Daldevel.RemoteDesktopManager.Properties.UIResources.lblFeatureNotSupported);

		/// <summary>
		/// A save chooser for the file, with the include-credentials switch and an optional master
		/// key typed twice below it; the callback gets the choice, or Canceled.
		/// </summary>
		public void ShowSelectExportMode(bool isXml, string fileName, Action<ExportModeResult> callback)
		{
			// Starts as Canceled, so any way out of the chooser other than a valid Export reports
			// a cancel.
			ExportModeResult result = new ExportModeResult { Canceled = true };
			string extension = isXml ? ".xml" : ApplicationManager.Descriptor.DefaultExtension;
			using (FileChooserDialog chooser = new FileChooserDialog("Export", UIManager.FrmMain as Window, FileChooserAction.Save, "Cancel", ResponseType.Cancel, "Export", ResponseType.Accept))
			{
				chooser.DoOverwriteConfirmation = true;
				chooser.CurrentName = fileName ?? string.Empty;
				FileFilter filter = new FileFilter { Name = "*" + extension };
				filter.AddPattern("*" + extension);
				chooser.AddFilter(filter);
				Switch swCredentials = new Switch { Halign = Align.Start };
				Entry txtMasterKey = new Entry { Visibility = false };
				Entry txtConfirmation = new Entry { Visibility = false };
				Grid grid = new Grid { RowSpacing = 6, ColumnSpacing = 6 };
				grid.Attach(new Label("Include credentials") { Xalign = 0 }, 0, 0, 1, 1);
				grid.Attach(swCredentials, 1, 0, 1, 1);
				grid.Attach(new Label("Master key (optional)") { Xalign = 0 }, 0, 1, 1, 1);
				grid.Attach(txtMasterKey, 1, 1, 1, 1);
				grid.Attach(new Label("Confirm master key") { Xalign = 0 }, 0, 2, 1, 1);
				grid.Attach(txtConfirmation, 1, 2, 1, 1);
				grid.ShowAll();
				chooser.ExtraWidget = grid;
				// Export with mismatched keys warns and runs the chooser again. Both fields empty
				// count as equal, so leaving out the master key is accepted.
				while (chooser.Run() == (int)ResponseType.Accept)
				{
					if (txtMasterKey.Text != txtConfirmation.Text)
					{
						UIManager.ShowWarningMessage("The master key and its confirmation differ.");
						continue;
					}
					// The extension is added only when the chosen name has none: for an XML
					// export, backup becomes backup.xml, while backup.old is kept as it is.
					string name = chooser.Filename;
					result = new ExportModeResult
					{
						FileName = System.IO.Path.HasExtension(name) ? name : name + extension,
						IncludeCredentials = swCredentials.Active,
						MasterKey = txtMasterKey.Text
					};
					break;
				}
				chooser.Destroy();
			}
			// The callback always runs, after the chooser is destroyed, with either the choice or
			// the Canceled result.
			callback(result);
		}

		public string ShowRegister(bool enterprise) => AskText(enterprise ? "Register (Enterprise)" : "Register", "Serial", false);

		public void ShowUpdateResult(string message) => UIManager.ShowWarningMessage(message);

		/// <summary>
		/// Asks for one line of text; null on cancel.
		/// </summary>
		private static string AskText(string title, string label, bool secret)
		{
			using (Dialog dialog = new Dialog(title, UIManager.FrmMain as Window, DialogFlags.Modal))
			{
				Entry entry = new Entry { Visibility = !secret, ActivatesDefault = true, WidthChars = 40 };
				dialog.ContentArea.PackStart(new Label(label) { Xalign = 0 }, false, false, 6);
				dialog.ContentArea.PackStart(entry, false, false, 6);
				dialog.AddButton("Cancel", ResponseType.Cancel);
				dialog.AddButton("OK", ResponseType.Ok);
				dialog.DefaultResponse = ResponseType.Ok;
				dialog.ShowAll();
				// Null on any response but OK; with secret set, the entry hides what is typed.
				string text = dialog.Run() == (int)ResponseType.Ok ? entry.Text : null;
				return text;
			}
		}
	}
}
