namespace Daldevel.RemoteDesktopManager.Services
{
    /// <summary>
    /// Contract for the last pass service.
    /// </summary>
    public interface ILastPassService : IService
    {
    }
}
