namespace Daldevel.RemoteDesktopManager.Services
{
    /// <summary>
    /// Contract for the support service.
    /// </summary>
    public interface ISupportService : IService
    {
    }
}
