using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Services;

namespace Client.Services
{
	/// <summary>
	/// The actions of the client that the core starts.
	/// </summary>
	public class ActionService : IActionService
	{
		public void RefreshConnections(bool resetCache, bool resetUserInfo, bool goonline, bool changingRepository)
		{
			ActionManager.RefreshConnections(resetCache, resetUserInfo, goonline, changingRepository);
		}
	}
}
