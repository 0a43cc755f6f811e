namespace Daldevel.RemoteDesktopManager.Services
{
    /// <summary>
    /// Contract for the advanced search service.
    /// </summary>
    public interface IAdvancedSearchService : IService
    {
    }
}
