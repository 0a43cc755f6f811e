/*
 * Opens a quick connection from a QuickConnectParameter and returns a bool.
 */
using Daldevel.RemoteDesktopManager.Services.Managers;

namespace Daldevel.RemoteDesktopManager.Services
{
	public interface IQuickConnectService : IService
	{
		bool QuickConnect(QuickConnectParameter parameter);
    }
}
