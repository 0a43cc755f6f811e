/*
 * Opens an entry's session inside a tab of the main window, or brings its existing tab forward.
 * OpenEmbedded tries Focus first, so an entry never gets a second tab. Otherwise CreateView picks
 * the tab class by connection type, Setup prepares it, and only then does Open show it. Close and
 * Focus both look the tab up through EmbeddedViewManager.FindSessionTab and report whether one was
 * found.
 */
using Client.Views.Embedded;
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
			// An already open tab wins: the result is a plain ConnectionResult marked successful,
			// and mode is not applied to that tab.
			if (this.Focus(connection))
			{
				return new ConnectionResult(connection) { Success = true };
			}
			EmbeddedConnectionResult result = new EmbeddedConnectionResult(connection, mode);
			BaseEmbeddedView view = CreateView(result);
			if (view == null)
			{
				result.ErrorMessage = Daldevel.RemoteDesktopManager.Properties.UIResources.lblFeatureNotSupported;
				UIManager.ShowErrorMessage(result.ErrorMessage);
				return result;
			}
			// A failed Setup leaves a view that was never opened, so Destroy releases it before
			// the error is shown, and Success is left unset.
			if (!view.Setup(connection, mode))
			{
				view.Destroy();
				result.ErrorMessage = string.Format(Daldevel.RemoteDesktopManager.Properties.MsgResources.UnableToConnectToX, connection.Name);
				UIManager.ShowErrorMessage(result.ErrorMessage);
				return result;
			}
			view.Open();
			result.Success = true;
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
			// The tab's widget is looked up by its page number in the shared TabContainer, and
			// making that page current shows it.
			EmbeddedViewManager.TabContainer.CurrentPage = EmbeddedViewManager.TabContainer.PageNum((Gtk.Widget)container);
			return true;
		}

		/// <summary>
		/// The tab for the kind of session; null for a kind that does not open in a tab.
		/// </summary>
		private static BaseEmbeddedView CreateView(EmbeddedConnectionResult result)
		{
			switch (result.Connection.ConnectionType)
			{
				case ConnectionType.RDPConfigured:
					return new EmbeddedRDPView(result);
				case ConnectionType.SSHShell:
				case ConnectionType.Telnet:
					return new EmbeddedSshTerminalView(result);
				case ConnectionType.Mac:
					return new EmbeddedARDView(result);
				default:
					return null;
			}
		}
	}
}
