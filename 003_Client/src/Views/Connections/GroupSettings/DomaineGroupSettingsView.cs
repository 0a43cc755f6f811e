/*
 * Edits the Domain value held in a group connection's GroupDetails. The constructor builds the
 * widget tree from its builder resource, binds the entry and fills it from the connection. Save
 * writes the entry text back to that same connection.
 */
using System;
using Daldevel.RemoteDesktopManager.Business;
using BuilderHelper = Client.Helpers.BuilderHelper;
using Client.Helpers;
using Client.Interfaces;
using Gdk;
using Gtk;

namespace Client.Views.Connections.GroupSettings
{
	[EditorForTypeDescriptor(typeof(GroupDomainConnectionTypeDescriptor))]
	public class DomaineGroupSettingsView : Grid, ISettingPage
	{
		private Daldevel.RemoteDesktopManager.Business.Connection conn;
		[Builder.Object] private readonly Entry txtDomain;

		public DomaineGroupSettingsView(Daldevel.RemoteDesktopManager.Business.Connection connection)
			: this(connection, BuilderHelper.CreateBuilder("Views.Connections.GroupSettings.DomaineGroupSettingsView"))
		{
		}

		private DomaineGroupSettingsView(Daldevel.RemoteDesktopManager.Business.Connection connection, Builder builder)
			: base(builder.GetRawOwnedObject("MainWidget"))
		{
			builder.Autoconnect(this);
			global::Client.Helpers.BuilderHelper.Translate(this);

			conn = connection;
			LoadSettings(connection);
		}

		public bool Save()
		{
			// The text is copied as is, so an empty entry stores an empty domain; Save returns
			// true on every call.
			conn.GroupDetails.Domain = txtDomain.Text;
			return true;
		}

		// *******************************
		// Others Methods
		// *******************************

		private void LoadSettings(Daldevel.RemoteDesktopManager.Business.Connection connection)
		{
			txtDomain.Text = connection.GroupDetails.Domain;
		}
	}
}
