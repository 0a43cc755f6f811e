namespace Daldevel.RemoteDesktopManager.Services
{
    /// <summary>
    /// Contract for the sticky password service.
    /// </summary>
    public interface IStickyPasswordService : IService
    {
    }
}
