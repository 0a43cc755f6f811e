namespace Daldevel.RemoteDesktopManager.Services
{
    /// <summary>
    /// Contract for the name i d service.
    /// </summary>
    public interface INameIDService : IService
    {
    }
}
