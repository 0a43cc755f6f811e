namespace Daldevel.RemoteDesktopManager.Services
{
    /// <summary>
    /// Contract for the error service.
    /// </summary>
    public interface IErrorService : IService
    {
    }
}
