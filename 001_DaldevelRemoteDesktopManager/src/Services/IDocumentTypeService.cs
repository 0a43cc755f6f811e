namespace Daldevel.RemoteDesktopManager.Services
{
    /// <summary>
    /// Contract for the document type service.
    /// </summary>
    public interface IDocumentTypeService : IService
    {
    }
}
