namespace Daldevel.RemoteDesktopManager.Services
{
    /// <summary>
    /// Contract for the contact type service.
    /// </summary>
    public interface IContactTypeService : IService
    {
    }
}
