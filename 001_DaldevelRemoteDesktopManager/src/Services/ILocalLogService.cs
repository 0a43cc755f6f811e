namespace Daldevel.RemoteDesktopManager.Services
{
    /// <summary>
    /// Contract for the local log service.
    /// </summary>
    public interface ILocalLogService : IService
    {
    }
}
