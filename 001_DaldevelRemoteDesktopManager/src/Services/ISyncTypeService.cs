namespace Daldevel.RemoteDesktopManager.Services
{
    /// <summary>
    /// Contract for the sync type service.
    /// </summary>
    public interface ISyncTypeService : IService
    {
    }
}
