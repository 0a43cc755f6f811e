namespace Daldevel.RemoteDesktopManager.Services
{
    /// <summary>
    /// Contract for the group connection type service.
    /// </summary>
    public interface IGroupConnectionTypeService : IService
    {
    }
}
