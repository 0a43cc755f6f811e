namespace Daldevel.RemoteDesktopManager.Services
{
    /// <summary>
    /// Contract for the data source authentication service.
    /// </summary>
    public interface IDataSourceAuthenticationService : IService
    {
    }
}
