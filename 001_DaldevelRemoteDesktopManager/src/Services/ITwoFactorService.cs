namespace Daldevel.RemoteDesktopManager.Services
{
    /// <summary>
    /// Contract for the two factor service.
    /// </summary>
    public interface ITwoFactorService : IService
    {
    }
}
