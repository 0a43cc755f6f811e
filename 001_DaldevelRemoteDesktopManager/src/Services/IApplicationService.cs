namespace Daldevel.RemoteDesktopManager.Services
{
    /// <summary>
    /// Contract for the application service.
    /// </summary>
    public interface IApplicationService : IService
    {
    }
}
