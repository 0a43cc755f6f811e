namespace Daldevel.RemoteDesktopManager.Services
{
    /// <summary>
    /// Contract for the connection string service.
    /// </summary>
    public interface IConnectionStringService : IService
    {
    }
}
