namespace Daldevel.RemoteDesktopManager.Services
{
    /// <summary>
    /// Contract for the backup service.
    /// </summary>
    public interface IBackupService : IService
    {
    }
}
