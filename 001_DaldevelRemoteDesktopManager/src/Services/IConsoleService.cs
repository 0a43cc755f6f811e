namespace Daldevel.RemoteDesktopManager.Services
{
    /// <summary>
    /// Contract for the console service.
    /// </summary>
    public interface IConsoleService : IService
    {
    }
}
