namespace Daldevel.RemoteDesktopManager.Services
{
    /// <summary>
    /// Contract for the tray notifier service.
    /// </summary>
    public interface ITrayNotifierService : IService
    {
    }
}
