namespace Daldevel.RemoteDesktopManager.Services
{
    /// <summary>
    /// Contract for the trayicon service.
    /// </summary>
    public interface ITrayiconService : IService
    {
    }
}
