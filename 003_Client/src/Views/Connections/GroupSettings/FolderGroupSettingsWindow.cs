/*
 * Edits the host domain, user name and password stored directly on a connection, not in its
 * GroupDetails, for a folder group. The constructor builds the widgets from a builder resource,
 * sets the two button icons and loads the three values. Save copies the entries back to the same
 * connection. Two handlers let the user fill the password from the password generator and toggle
 * whether it is shown.
 */
using System;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Business;
using Client.Enums;
using Client.Helpers;
using Client.Interfaces;
using Gdk;
using Gtk;

using UIManager = Daldevel.RemoteDesktopManager.Managers.UIManager;
using BuilderHelper = Client.Helpers.BuilderHelper;

namespace Client.Views.Connections.GroupSettings
{
	[EditorForTypeDescriptor(typeof(GroupFolderConnectionTypeDescriptor))]
	public class FolderGroupSettingsWindow : Grid, ISettingPage
	{
		[Builder.Object] private readonly Entry txtDomain;
		[Builder.Object] private readonly Entry txtUsername;
		[Builder.Object] private readonly Entry txtPassword;
		[Builder.Object] private readonly Image imgShowPassword;
		[Builder.Object] private readonly Image imgBtnPasswordGen;

		private Daldevel.RemoteDesktopManager.Business.Connection conn;

		public FolderGroupSettingsWindow(Daldevel.RemoteDesktopManager.Business.Connection connection)
			: this(connection, BuilderHelper.CreateBuilder("Views.Connections.GroupSettings.FolderGroupSettingsWindow"))
		{
		}

		private FolderGroupSettingsWindow(Daldevel.RemoteDesktopManager.Business.Connection connection, Builder builder)
			: base(builder.GetRawOwnedObject("MainWidget"))
		{
			builder.Autoconnect(this);
			global::Client.Helpers.BuilderHelper.Translate(this);

			conn = connection;
			imgShowPassword.Pixbuf = ImageResources.RibbonViewSmall;
			imgBtnPasswordGen.Pixbuf = ImageResources.RibbonPasswordGeneratorSmall;
			LoadSettings(connection);
		}

		public bool Save()
		{
			// Each of the three entries is written back unchanged, and an empty entry stores an
			// empty value.
			conn.HostDomain = txtDomain.Text;
			conn.HostUserName = txtUsername.Text;
			conn.HostPassword = txtPassword.Text;

			return true;
		}

		// *******************************
		// Others Methods
		// *******************************

		private void LoadSettings(Daldevel.RemoteDesktopManager.Business.Connection connection)
		{
			txtUsername.Text = connection.HostUserName;
			txtPassword.Text = connection.HostPassword;
			txtDomain.Text = connection.HostDomain;
		}

		// *******************************
		// Event Handlers
		// *******************************

		private void ShowPasswordGenerator(object sender, EventArgs args)
		{
			var result = UIManager.ShowPasswordGenerator(true);
			// A null or empty result from the generator keeps the current password instead of
			// clearing it.
			txtPassword.Text = !string.IsNullOrEmpty(result) ? result : txtPassword.Text;
		}

		private void TogglePasswordVisibility(object sender, EventArgs args)
		{
			// This follows the same pattern as the other settings pages: the lock icon shows while
			// the text is readable, and the view icon shows while it is masked.
			if (txtPassword.Visibility)
			{
				imgShowPassword.Pixbuf = ImageResources.RibbonViewSmall;
				txtPassword.Visibility = false;
			}
			else
			{
				imgShowPassword.Pixbuf = ImageResources.RibbonLockSmall;
				txtPassword.Visibility = true;
			}
		}
	}
}
