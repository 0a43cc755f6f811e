namespace Daldevel.RemoteDesktopManager.Services
{
    /// <summary>
    /// Contract for the data source type service.
    /// </summary>
    public interface IDataSourceTypeService : IService
    {
    }
}
