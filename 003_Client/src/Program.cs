/*
 * Starts the GTK client in a fixed order. It initialises GTK and the thread manager, registers
 * every service, loads the data sources into ConnectionManager, then builds and shows the main
 * window before entering the GTK main loop. Services must be registered first, because loading the
 * data sources reaches the data source service through Kernel. Start is separate from Main so it
 * can run without the loop, and it returns the shown window.
 */
using System;
using Client.Services;
using Client.Windows;
using Daldevel.Licensing;
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Services;
using Daldevel.RemoteDesktopManager.Services.Local;

namespace Client
{
	/// <summary>
	/// The start: GTK, the services, the options and data sources, then the main window.
	/// </summary>
	public static class Program
	{
		[STAThread]
		public static void Main(string[] args)
		{
			Start();
			// Blocks until the GTK main loop is quit.
			Gtk.Application.Run();
		}

		/// <summary>
		/// Everything before the main loop; answers the main window, shown.
		/// </summary>
		public static MainWindow Start()
		{
			// GTK must be initialised before any window or widget is created.
			Gtk.Application.Init();
			ThreadManager.Initialize();
			RegisterServices();

			// The cast requires the registered data source service to be the concrete
			// DataSourceService from RegisterServices; any other implementation makes it throw.
			ConnectionManager.DataSource = ((DataSourceService)Kernel.DataSourceService).LoadDataSources();

			MainWindow window = new MainWindow();
			window.LoadAllConnectionView(false);
			window.SetControlStates();
			window.Show();
			return window;
		}

		/// <summary>
		/// Registers each service under its contract, as Kernel resolves them.
		/// </summary>
		public static void RegisterServices()
		{
			// Each contract gets one instance, made here once. Constructors run in this order, so
			// at this point RegistrationService reads its stored serial and
			// PrivateConnectionService fixes its file path.
			ServiceContainer.Register(typeof(IOptionService), new OptionService());
			ServiceContainer.Register(typeof(ILogService), new LogService());
			ServiceContainer.Register(typeof(IConnectionService), new ConnectionService());
			ServiceContainer.Register(typeof(IDataSourceService), new DataSourceService());
			ServiceContainer.Register(typeof(IPrivateConnectionService), new PrivateConnectionService());
			ServiceContainer.Register(typeof(IOpenedConnectionService), new OpenedConnectionService());
			ServiceContainer.Register(typeof(IOfflineService), new OfflineService());
			ServiceContainer.Register(typeof(IConnectionTypeService), new ConnectionTypeService());
			ServiceContainer.Register(typeof(ICredentialTypeService), new CredentialTypeService());
			// The licence server's Validate becomes the registration service's validator and is
			// called for every serial check.
			ServiceContainer.Register(typeof(IRegistrationService), new RegistrationService(LicenseServer.Validate));
			ServiceContainer.Register(typeof(IRootConnectionService), new RootConnectionService());
			ServiceContainer.Register(typeof(IGroupConnectionService), new GroupConnectionService());
			ServiceContainer.Register(typeof(IUpdateService), new UpdateService());
			ServiceContainer.Register(typeof(ISecurityService), new SecurityService());
			ServiceContainer.Register(typeof(IUIService), new UIService());
			ServiceContainer.Register(typeof(IActionService), new ActionService());
			ServiceContainer.Register(typeof(IEmbeddedViewService), new EmbeddedViewService());
			ServiceContainer.Register(typeof(IImportExportService), new ImportExportService());
			ServiceContainer.Register(typeof(ISendKeyService), new SendKeyService());
		}
	}
}
