using Daldevel.RemoteDesktopManager.Business.DataSources;
using Daldevel.RemoteDesktopManager.Managers;
using Gtk;
using UIManager = Daldevel.RemoteDesktopManager.Managers.UIManager;

namespace Client.Windows
{
	/// <summary>
	/// Settings that a data source keeps for all its users. A local source keeps none but its
	/// name, which is shown here.
	/// </summary>
	public class DataSourceSettingsWindow : Dialog
	{
		public DataSourceSettingsWindow(BaseConnectionDataSource dataSource) : base("Data source settings", UIManager.FrmMain as Window, DialogFlags.Modal)
		{
			this.ContentArea.PackStart(new Label(dataSource?.Name ?? string.Empty), false, false, 12);
			this.AddButton("OK", ResponseType.Ok);
			this.ShowAll();
		}
	}
}
