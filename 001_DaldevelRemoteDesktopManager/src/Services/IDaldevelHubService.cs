namespace Daldevel.RemoteDesktopManager.Services
{
    /// <summary>
    /// Contract for the daldevel hub service.
    /// </summary>
    public interface IDaldevelHubService : IService
    {
    }
}
