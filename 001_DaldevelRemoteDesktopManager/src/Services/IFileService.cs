namespace Daldevel.RemoteDesktopManager.Services
{
    /// <summary>
    /// Contract for the file service.
    /// </summary>
    public interface IFileService : IService
    {
    }
}
