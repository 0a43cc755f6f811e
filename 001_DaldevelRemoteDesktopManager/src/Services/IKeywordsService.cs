namespace Daldevel.RemoteDesktopManager.Services
{
    /// <summary>
    /// Contract for the keywords service.
    /// </summary>
    public interface IKeywordsService : IService
    {
    }
}
