namespace Daldevel.RemoteDesktopManager.Services
{
    /// <summary>
    /// Contract for the html export service.
    /// </summary>
    public interface IHtmlExportService : IService
    {
    }
}
