namespace Daldevel.RemoteDesktopManager.Services
{
    /// <summary>
    /// Contract for the import export service.
    /// </summary>
    public interface IImportExportService : IService
    {
    }
}
