namespace Daldevel.RemoteDesktopManager.Services
{
    /// <summary>
    /// Contract for the bitwarden service.
    /// </summary>
    public interface IBitwardenService : IService
    {
    }
}
