namespace Daldevel.RemoteDesktopManager.Services
{
    /// <summary>
    /// Marker for every contract that ServiceContainer registers and Kernel resolves.
    /// </summary>
    public interface IService
    {
    }
}
