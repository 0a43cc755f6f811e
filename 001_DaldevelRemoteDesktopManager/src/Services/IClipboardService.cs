namespace Daldevel.RemoteDesktopManager.Services
{
    /// <summary>
    /// Contract for the clipboard service.
    /// </summary>
    public interface IClipboardService : IService
    {
    }
}
