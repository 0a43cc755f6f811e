namespace Daldevel.RemoteDesktopManager.Services
{
    /// <summary>
    /// Contract for the lock service.
    /// </summary>
    public interface ILockService : IService
    {
    }
}
