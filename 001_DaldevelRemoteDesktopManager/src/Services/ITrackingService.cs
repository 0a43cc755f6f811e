namespace Daldevel.RemoteDesktopManager.Services
{
    /// <summary>
    /// Contract for the tracking service.
    /// </summary>
    public interface ITrackingService : IService
    {
    }
}
