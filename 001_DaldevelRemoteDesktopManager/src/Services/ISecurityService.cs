namespace Daldevel.RemoteDesktopManager.Services
{
    /// <summary>
    /// Contract for the security service.
    /// </summary>
    public interface ISecurityService : IService
    {
    }
}
