namespace Daldevel.RemoteDesktopManager.Services
{
    /// <summary>
    /// Contract for the session tool type service.
    /// </summary>
    public interface ISessionToolTypeService : IService
    {
    }
}
