namespace Daldevel.RemoteDesktopManager.Services
{
    /// <summary>
    /// Contract for the network service.
    /// </summary>
    public interface INetworkService : IService
    {
    }
}
