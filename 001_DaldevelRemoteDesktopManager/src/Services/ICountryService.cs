namespace Daldevel.RemoteDesktopManager.Services
{
    /// <summary>
    /// Contract for the country service.
    /// </summary>
    public interface ICountryService : IService
    {
    }
}
