namespace Daldevel.RemoteDesktopManager.Services
{
    /// <summary>
    /// Contract for the system service.
    /// </summary>
    public interface ISystemService : IService
    {
    }
}
