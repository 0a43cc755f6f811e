namespace Daldevel.RemoteDesktopManager.Services
{
    /// <summary>
    /// Contract for the data entry connection type service.
    /// </summary>
    public interface IDataEntryConnectionTypeService : IService
    {
    }
}
