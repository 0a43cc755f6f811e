namespace Daldevel.RemoteDesktopManager.Services
{
    /// <summary>
    /// Contract for the drop box service.
    /// </summary>
    public interface IDropBoxService : IService
    {
    }
}
