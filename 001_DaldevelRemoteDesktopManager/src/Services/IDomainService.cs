namespace Daldevel.RemoteDesktopManager.Services
{
    /// <summary>
    /// Contract for the domain service.
    /// </summary>
    public interface IDomainService : IService
    {
    }
}
