using System;
using System.IO;
using System.Linq;
using Client.Interfaces;
using Client.Views.Embedded;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Business.Connectors.Results;
using Daldevel.RemoteDesktopManager.Services;
using Gtk;

namespace Daldevel.RemoteDesktopManager.Managers
{
	/// <summary>
	/// The tabs of the main window: the dashboard, the application log, the thumbnails overview
	/// and one tab per open session.
	/// </summary>
	public static class EmbeddedViewManager
	{
		private static EmbeddedDashboardView dashboard;
		private static Widget logView;
		private static EmbeddedThumbnailOverview thumbnailOverview;
		private static ScrolledWindow thumbnailPage;

		private static Notebook tabContainer;

		/// <summary>
		/// The notebook of the main window; a new one starts without dashboard or log tab.
		/// </summary>
		public static Notebook TabContainer
		{
			get => tabContainer;
			set
			{
				tabContainer = value;
				dashboard = null;
				logView = null;
			}
		}

		public static IFormConnectionContainer[] SessionTabs => TabContainer?.Children.OfType<IFormConnectionContainer>().ToArray() ?? new IFormConnectionContainer[0];

		public static void OpenDashboard()
		{
			if (dashboard == null)
			{
				dashboard = new EmbeddedDashboardView(UIManager.FrmMain?.CurrentConnection);
				dashboard.Show();
				TabContainer.InsertPage(dashboard, new Label("Dashboard"), 0);
			}
			TabContainer.CurrentPage = TabContainer.PageNum(dashboard);
		}

		public static void CloseDashboard()
		{
			if (dashboard != null)
			{
				TabContainer.Remove(dashboard);
				dashboard.Destroy();
				dashboard = null;
			}
		}

		public static void RefreshDashboard()
		{
			ConnectionDidChange(UIManager.FrmMain?.CurrentConnection);
		}

		/// <summary>
		/// The selection changed: the dashboard and the ribbon follow it.
		/// </summary>
		public static void ConnectionDidChange(Connection connection)
		{
			UIManager.FrmMain?.SetControlStates();
			if (dashboard != null)
			{
				dashboard.Connection = connection;
				dashboard.RefreshDashboard();
			}
		}

		/// <summary>
		/// Whether the tab in front shows that entry's session.
		/// </summary>
		public static bool IsConnectionFocused(Connection connection)
		{
			return connection != null && TabContainer?.CurrentPageWidget is IFormConnectionContainer container && container.EmbeddedView.Connection?.ID == connection.ID;
		}

		/// <summary>
		/// The tab menu: closes the tab in front.
		/// </summary>
		public static void OpenEmbeddedMenu()
		{
			Widget page = TabContainer.CurrentPageWidget;
			if (page == null)
			{
				return;
			}
			Menu menu = new Menu();
			MenuItem close = new MenuItem("Close");
			close.Activated += (sender, args) => ClosePage(page);
			menu.Append(close);
			menu.ShowAll();
			menu.PopupAtPointer(null);
		}

		/// <summary>
		/// Shows the application log in a tab, read again each time it is opened.
		/// </summary>
		public static void OpenEmbeddedLogView()
		{
			string fileName = Kernel.LogService.LogFileName;
			string text = File.Exists(fileName) ? File.ReadAllText(fileName) : string.Empty;
			if (logView == null)
			{
				TextView textView = new TextView { Editable = false, Monospace = true };
				ScrolledWindow scroll = new ScrolledWindow();
				scroll.Add(textView);
				logView = scroll;
				logView.ShowAll();
				TabContainer.AppendPage(logView, MakeTabLabel("Application log", logView));
			}
			((TextView)((ScrolledWindow)logView).Child).Buffer.Text = text;
			TabContainer.CurrentPage = TabContainer.PageNum(logView);
		}

		/// <summary>
		/// Shows the thumbnails of the open sessions in a tab.
		/// </summary>
		public static void OpenThumbnailOverview()
		{
			if (thumbnailPage == null)
			{
				thumbnailOverview = new EmbeddedThumbnailOverview();
				thumbnailPage = new ScrolledWindow { thumbnailOverview };
				thumbnailPage.ShowAll();
				TabContainer.AppendPage(thumbnailPage, new Label("Thumbnails"));
			}
			TabContainer.CurrentPage = TabContainer.PageNum(thumbnailPage);
		}

		public static void CloseThumbnailOverview()
		{
			if (thumbnailPage != null)
			{
				TabContainer.Remove(thumbnailPage);
				thumbnailOverview.Destroy();
				thumbnailPage.Destroy();
				thumbnailOverview = null;
				thumbnailPage = null;
			}
		}

		public static void CloseAllEmbeddedView()
		{
			foreach (IFormConnectionContainer container in SessionTabs)
			{
				container.EmbeddedView.Close();
			}
		}

		/// <summary>
		/// Adds a session tab and brings it in front.
		/// </summary>
		public static void AddSessionTab(Widget page, Connection connection)
		{
			page.ShowAll();
			TabContainer.AppendPage(page, MakeTabLabel(connection.Name, page));
			TabContainer.SetTabReorderable(page, true);
			TabContainer.CurrentPage = TabContainer.PageNum(page);
		}

		public static void RemoveSessionTab(Widget page)
		{
			if (TabContainer.PageNum(page) >= 0)
			{
				TabContainer.Remove(page);
			}
		}

		public static IFormConnectionContainer FindSessionTab(Connection connection)
		{
			return SessionTabs.FirstOrDefault(c => c.EmbeddedView.Connection?.ID == connection?.ID);
		}

		private static void ClosePage(Widget page)
		{
			if (page is IFormConnectionContainer container)
			{
				ActionManager.CloseConnection(container);
			}
			else if (page == dashboard)
			{
				CloseDashboard();
			}
			else if (page == thumbnailPage)
			{
				CloseThumbnailOverview();
			}
			else
			{
				TabContainer.Remove(page);
				if (page == logView)
				{
					logView = null;
				}
				page.Destroy();
			}
		}

		private static Widget MakeTabLabel(string text, Widget page)
		{
			Box box = new Box(Orientation.Horizontal, 4);
			box.PackStart(new Label(text), false, false, 0);
			Button close = new Button { Relief = ReliefStyle.None, Image = new Image(Stock.Close, IconSize.Menu) };
			close.Clicked += (sender, args) => ClosePage(page);
			box.PackStart(close, false, false, 0);
			box.ShowAll();
			return box;
		}
	}
}
