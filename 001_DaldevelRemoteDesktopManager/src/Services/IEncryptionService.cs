namespace Daldevel.RemoteDesktopManager.Services
{
    /// <summary>
    /// Contract for the encryption service.
    /// </summary>
    public interface IEncryptionService : IService
    {
    }
}
