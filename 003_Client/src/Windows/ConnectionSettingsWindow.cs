/*
 * Shows a modal editor for one connection, built from a Gtk.Builder UI definition, with up to
 * three pages in a Stack: a general page chosen by the connection's kind, a page made by
 * SettingsViewFactories for the connection type, and an advanced page. Saving asks each page that
 * implements ISettingPage to save, in page order, and answers Accept only if none fails. Closing
 * the window answers Cancel.
 */
using Client.Helpers;
using Client.Interfaces;
using Client.Views.Connections.ConnectionSettings;
using Client.Views.Connections.CredentialSettings;
using Client.Views.Connections.DataEntrySettings;
using Client.Views.Connections.GroupSettings;
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using Gtk;
using System;

namespace Client.Windows
{
	public class ConnectionSettingsWindow : Client.Windows.BaseModalDialog
	{
#pragma warning disable 0649, 0169
		[Builder.Object]
		private readonly Stack
			settingsStack;
#pragma warning restore 0649

		public ConnectionSettingsWindow (
			Connection connection,
			IConnectionTypeDescriptor typeDescriptor,
			bool isNew
			) : this (connection, typeDescriptor, isNew, BuilderHelper.CreateBuilder("Windows.ConnectionSettingsWindow")) { }

		private ConnectionSettingsWindow (
			Connection connection,
			IConnectionTypeDescriptor typeDescriptor,
			bool isNew,
			Builder builder
			) : base(builder.GetRawOwnedObject("SettingsWindow"))
		{
			this.Connection = connection;

			// Autoconnect binds settingsStack and the handlers named in the UI definition, so it
			// must run before the stack is used below.
			builder.Autoconnect (this);
			this.DeleteEvent += this.OnClose;

			BuilderHelper.Translate(this);

			this.Title = connection.Name;

			var generalSettings = GetGeneralSettings(connection, isNew);
			var customSettings = SettingsViewFactories.SettingsView.Create(typeDescriptor, connection);

			// Pages are added in a fixed order: General, type-specific, then Advanced. The first
			// two are skipped when their view is null, while the Advanced page is always added.
			if (generalSettings != null)
			{
				settingsStack.AddTitled(generalSettings, "tabGeneral", UIResources.lblGeneral);
			}

			if (customSettings != null)
			{
				settingsStack.AddTitled(customSettings, "tabCustomizedSettings", typeDescriptor.Name);
			}
			
			settingsStack.AddTitled(new ConnectionAdvancedSettingsView(connection), "tabAdvancedSettings", UIResources.lblAdvanced);
		}
		
		private Connection Connection {get;}

		#region Helper Methods

		/// <summary>
		/// Checks run in order and the first match wins: group, credential, data entry, then
		/// session. A connection that matches none gets null, and the window then has no General
		/// tab.
		/// </summary>
		private static Widget GetGeneralSettings (
			Connection connection,
			bool isNew
			)
		{
			if (ConnectionDefinitionManager.IsGroupType(connection))
			{
				return new GroupGeneralSettingsView(connection, isNew);
			}
			else if (ConnectionDefinitionManager.IsCredentialType(connection))
			{
				return new CredentialGeneralSettingsView(connection, connection.Group);
			}
			else if (ConnectionDefinitionManager.IsDataEntryType(connection))
			{
				return new DataEntryGeneralSettingsView(connection, connection.Group);
			}
			else if (ConnectionDefinitionManager.IsSessionType(connection.ConnectionType))
			{
				return new ConnectionGeneralSettingsView(connection, connection.Group);
			}

			return null;
		}

		private void OnSave (
			object sender,
			EventArgs args
			)
		{
			var saveFailed = false;

			foreach (var child in this.settingsStack.Children)
			{
				if (child is ISettingPage page)
				{
					// The loop stops at the first page that fails, so later pages are not saved
					// and the window stays open.
					if (!page.Save())
					{
						saveFailed = true;

						break;
					}
				}
			}

			if (!saveFailed)
			{
				this.Respond(ResponseType.Accept);
				this.Hide();
			}
		}

		/// <summary>
		/// Closing the window, or Escape, answers Cancel as the Cancel button does. It runs before
		/// Run's own handler, which would answer DeleteEvent.
		/// </summary>
		[GLib.ConnectBefore]
		private void OnClose (
			object sender,
			DeleteEventArgs args
			)
		{
			this.Respond(ResponseType.Cancel);
			// RetVal true marks the event as handled, so GTK does not destroy the window.
			args.RetVal = true;
		}

		private void OnCancel (
			object sender,
			EventArgs args
			)
		{
			this.Hide();
		}

		#endregion
	}
}
