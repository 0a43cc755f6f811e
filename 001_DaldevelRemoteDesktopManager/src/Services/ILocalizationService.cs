namespace Daldevel.RemoteDesktopManager.Services
{
    /// <summary>
    /// Contract for the localization service.
    /// </summary>
    public interface ILocalizationService : IService
    {
    }
}
