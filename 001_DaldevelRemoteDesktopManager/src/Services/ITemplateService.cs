namespace Daldevel.RemoteDesktopManager.Services
{
    /// <summary>
    /// Contract for the template service.
    /// </summary>
    public interface ITemplateService : IService
    {
    }
}
