using Client.Interfaces;
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Managers;

namespace Client.Views.Controls
{
	/// <summary>
	/// What the main window's selection allows.
	/// </summary>
	public class ConnectionControlStates
	{
		public ConnectionControlStates(ILinuxMainForm form)
		{
			this.IsRootSelected = form?.IsConnectionRootSelected == true;
			this.ConnectionWithGroup = form?.CurrentConnection ?? form?.CurrentGroupConnection;
			this.CanAdd = SecurityManager.AllowAdd && ConnectionManager.IsReady;
			this.IsTypeAvailable = this.ConnectionWithGroup != null && Kernel.ConnectionTypeService.IsSupported(this.ConnectionWithGroup);
		}

		public bool IsRootSelected { get; }

		public Connection ConnectionWithGroup { get; }

		public bool CanAdd { get; }

		/// <summary>
		/// Entries of a local data source carry no attachments.
		/// </summary>
		public bool HasEmbeddedDataInAttachment => false;

		/// <summary>
		/// Entries of a local data source stand in one folder only.
		/// </summary>
		public bool HasCrossDepartmentGroup => false;

		public bool IsTypeAvailable { get; }
	}
}
