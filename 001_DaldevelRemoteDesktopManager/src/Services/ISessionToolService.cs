namespace Daldevel.RemoteDesktopManager.Services
{
    /// <summary>
    /// Contract for the session tool service.
    /// </summary>
    public interface ISessionToolService : IService
    {
    }
}
