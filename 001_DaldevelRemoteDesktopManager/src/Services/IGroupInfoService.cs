namespace Daldevel.RemoteDesktopManager.Services
{
    /// <summary>
    /// Contract for the group info service.
    /// </summary>
    public interface IGroupInfoService : IService
    {
    }
}
