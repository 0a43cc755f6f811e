namespace Daldevel.RemoteDesktopManager.Services
{
    /// <summary>
    /// Contract for the add on service.
    /// </summary>
    public interface IAddOnService : IService
    {
    }
}
