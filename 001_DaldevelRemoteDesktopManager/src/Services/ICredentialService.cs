namespace Daldevel.RemoteDesktopManager.Services
{
    /// <summary>
    /// Contract for the credential service.
    /// </summary>
    public interface ICredentialService : IService
    {
    }
}
