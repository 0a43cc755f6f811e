namespace Daldevel.RemoteDesktopManager.Services
{
    /// <summary>
    /// Contract for the connection override service.
    /// </summary>
    public interface IConnectionOverrideService : IService
    {
    }
}
