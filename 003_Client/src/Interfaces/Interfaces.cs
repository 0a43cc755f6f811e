using System;
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Forms;
using Gtk;

namespace Client.Interfaces
{
	/// <summary>
	/// A page of the entry settings dialog; Save answers false to keep the dialog open.
	/// </summary>
	public interface ISettingPage
	{
		bool Save();
	}

	/// <summary>
	/// A session shown in a tab of the main window.
	/// </summary>
	public interface IEmbeddedView
	{
		Connection Connection { get; }

		bool IsDetachRequested { get; }

		Widget Detach();

		/// <summary>
		/// Takes back the widget that Detach handed out.
		/// </summary>
		void Attach();

		Client.Views.Embedded.ThumbnailInfo GetThumbnail(int width, int height);

		void Close();
	}

	/// <summary>
	/// A tab page that holds a session.
	/// </summary>
	public interface IFormConnectionContainer
	{
		IEmbeddedView EmbeddedView { get; }
	}

	/// <summary>
	/// The main window as the managers and actions see it.
	/// </summary>
	public interface ILinuxMainForm : IMainForm
	{
		string CurrentGroup { get; }

		Connection CurrentGroupConnection { get; }

		Connection CurrentConnectionWithGroup { get; }

		bool IsConnectionRootSelected { get; }

		bool IsGroupSelected { get; }

		string Filter { get; set; }

		void RefreshViewChangeRepository(bool checkOnline);

		void SaveTreeState();

		void SelectConnection(Connection connection);

		void SelectGroup(string group);

		void SelectConnection(Connection connection, bool extendSelection);

		void ApplyFilter();

		void RefreshAllConnectionView(bool saveState, bool checkOnline);

		void RefreshDataSources();

		void RefreshRepositories();

		void UpdateConnectedConnection(Guid id, string groupName, string remoteAppName);

		void UpdateDisconnectedConnection(Guid id, string groupName, string remoteAppName);
	}
}
