namespace Daldevel.RemoteDesktopManager.Services
{
    /// <summary>
    /// Contract for the image utils service.
    /// </summary>
    public interface IImageUtilsService : IService
    {
    }
}
