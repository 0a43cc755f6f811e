namespace Daldevel.RemoteDesktopManager.Services
{
    /// <summary>
    /// Contract for the azure auth service.
    /// </summary>
    public interface IAzureAuthService : IService
    {
    }
}
