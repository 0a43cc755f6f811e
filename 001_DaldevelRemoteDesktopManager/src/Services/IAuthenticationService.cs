namespace Daldevel.RemoteDesktopManager.Services
{
    /// <summary>
    /// Contract for the authentication service.
    /// </summary>
    public interface IAuthenticationService : IService
    {
    }
}
