namespace Daldevel.RemoteDesktopManager.Services
{
    /// <summary>
    /// Contract for the image service.
    /// </summary>
    public interface IImageService : IService
    {
    }
}
