using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Business.Connectors.Results;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Services;

namespace Client.Services
{
	/// <summary>
	/// Opens entries as session tabs of the main window, and closes and focuses them.
	/// </summary>
	public class EmbeddedViewService : IEmbeddedViewService
	{
		public ConnectionResult OpenEmbedded(Connection connection, OpenConnectionMode mode)
		{
			if (this.Focus(connection))
			{
				return new ConnectionResult(connection) { Success = true };
			}
			ConnectionResult result = new ConnectionResult(connection) { ErrorMessage = Daldevel.RemoteDesktopManager.Properties.UIResources.lblFeatureNotSupported };
			UIManager.ShowErrorMessage(result.ErrorMessage);
			return result;
		}

		public bool Close(Connection connection)
		{
			var container = EmbeddedViewManager.FindSessionTab(connection);
			container?.EmbeddedView.Close();
			return container != null;
		}

		public bool Focus(Connection connection)
		{
			var container = EmbeddedViewManager.FindSessionTab(connection);
			if (container == null)
			{
				return false;
			}
			EmbeddedViewManager.TabContainer.CurrentPage = EmbeddedViewManager.TabContainer.PageNum((Gtk.Widget)container);
			return true;
		}
	}
}
