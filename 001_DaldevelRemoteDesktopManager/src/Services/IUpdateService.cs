/*
 * Update-check service contract: a parameterless check, and an asynchronous one taking auto-update
 * and silent flags.
 */
namespace Daldevel.RemoteDesktopManager.Services
{
    public interface IUpdateService : IService
    {
        void CheckForUpdateAsync(bool isAutoUpdate, bool silent);
        void CheckForUpdate();
    }
}
