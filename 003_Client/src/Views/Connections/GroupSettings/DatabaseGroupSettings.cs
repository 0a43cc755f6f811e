/*
 * Edits a group connection's database settings: the data source type, the data provider type and
 * the connection string held in its GroupDetails. The constructor loads the widget tree from a
 * builder resource, binds the marked fields, translates the texts and fills the controls from the
 * connection. Save later copies the controls back into that same connection object. A button
 * handler switches the connection string between shown and masked.
 */
using System;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Managers;
using BuilderHelper = Client.Helpers.BuilderHelper;
using Client.Helpers;
using Client.Enums;
using Client.Interfaces;
using Gdk;
using Gtk;
using ConnectionStringDataSourceType = Daldevel.RemoteDesktopManager.ConnectionStringDataSourceType;
using ConnectionStringDataProviderType = Daldevel.RemoteDesktopManager.ConnectionStringDataProviderType;

namespace Client.Views.Connections.GroupSettings
{
	[EditorForTypeDescriptor(typeof(GroupDatabaseConnectionTypeDescriptor))]
	public class DatabaseGroupSettings : Grid, ISettingPage
	{
		private Daldevel.RemoteDesktopManager.Business.Connection conn;
		[Builder.Object] private readonly ComboBox cbDataSource;
		[Builder.Object] private readonly ComboBox cbDataProvider;
		[Builder.Object] private readonly Entry txtConnectionString;
		[Builder.Object] private readonly Image imgShowConnectionString;

		public DatabaseGroupSettings(Daldevel.RemoteDesktopManager.Business.Connection connection)
			: this(connection, BuilderHelper.CreateBuilder("Views.Connections.GroupSettings.DatabaseGroupSettings"))
		{
		}

		/// <summary>
		/// Autoconnect fills the [Builder.Object] fields, so it must run before anything touches
		/// them; LoadSettings therefore comes last.
		/// </summary>
		private DatabaseGroupSettings(Daldevel.RemoteDesktopManager.Business.Connection connection, Builder builder)
			: base(builder.GetRawOwnedObject("MainWidget"))
		{
			builder.Autoconnect(this);
			global::Client.Helpers.BuilderHelper.Translate(this);

			conn = connection;
			imgShowConnectionString.Pixbuf = ImageResources.RibbonViewSmall;

			LoadSettings(connection);
		}

		public bool Save()
		{
			// Column 1 of each combo model holds the enum value. When no row is active, the stored
			// type is left as it was rather than reset.
			if (cbDataSource.GetActiveIter(out var source))
				conn.GroupDetails.DataSourceType = (ConnectionStringDataSourceType)cbDataSource.Model.GetValue(source, 1);

			if (cbDataProvider.GetActiveIter(out var provider))
				conn.GroupDetails.DataProviderType = (ConnectionStringDataProviderType)cbDataProvider.Model.GetValue(provider, 1);

			conn.GroupDetails.ConnectionString = txtConnectionString.Text;

			return true;
		}

		// *******************************
		// Others Methods
		// *******************************
		private void LoadSettings(Daldevel.RemoteDesktopManager.Business.Connection connection)
		{
			// The predicate is true only for the connection's current type, which ties the combo
			// to the saved choice.
			EnumHelper.PopulateLocalized<ConnectionStringDataSourceType>(cbDataSource,
				value => value == connection.GroupDetails.DataSourceType);

			EnumHelper.PopulateLocalized<ConnectionStringDataProviderType>(cbDataProvider,
				value => value == connection.GroupDetails.DataProviderType);

			txtConnectionString.Text = connection.GroupDetails.ConnectionString;
		}

		// *******************************
		// Event Handlers
		// *******************************
		private void ToggleConnectionStringVisibility(object sender, EventArgs args)
		{
			// Visibility true means the text is readable. The icon then shows the lock image, and
			// it shows the view image while the text is masked.
			if (txtConnectionString.Visibility)
			{
				imgShowConnectionString.Pixbuf = ImageResources.RibbonViewSmall;
				txtConnectionString.Visibility = false;
			}
			else
			{
				imgShowConnectionString.Pixbuf = ImageResources.RibbonLockSmall;
				txtConnectionString.Visibility = true;
			}
		}
	}
}
