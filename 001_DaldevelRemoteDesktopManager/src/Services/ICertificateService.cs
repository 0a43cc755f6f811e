namespace Daldevel.RemoteDesktopManager.Services
{
    /// <summary>
    /// Contract for the certificate service.
    /// </summary>
    public interface ICertificateService : IService
    {
    }
}
