namespace Daldevel.RemoteDesktopManager.Services
{
    /// <summary>
    /// Contract for the actions of the user interface that the core starts.
    /// </summary>
    public interface IActionService : IService
    {
        void RefreshConnections(bool resetCache, bool resetUserInfo, bool goonline, bool changingRepository);
    }
}
