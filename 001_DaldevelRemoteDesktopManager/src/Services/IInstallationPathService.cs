namespace Daldevel.RemoteDesktopManager.Services
{
    /// <summary>
    /// Contract for the installation path service.
    /// </summary>
    public interface IInstallationPathService : IService
    {
    }
}
