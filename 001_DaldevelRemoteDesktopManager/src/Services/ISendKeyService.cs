namespace Daldevel.RemoteDesktopManager.Services
{
    /// <summary>
    /// Contract for the send key service.
    /// </summary>
    public interface ISendKeyService : IService
    {
    }
}
