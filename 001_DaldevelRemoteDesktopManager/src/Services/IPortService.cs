/*
 * Picks a random port, by default in the range 10000 to 65535. Flags exclude classes of ports and
 * custom ports, and an optional in-use check is off by default.
 */
namespace Daldevel.RemoteDesktopManager.Services
{
    public interface IPortService : IService
    {
        int RandomPort(int fromValue = 10000, int toValue = 65535, bool excludeWellKnownPorts = true, bool excludeRegisteredPorts = true, bool excludeSessionsPorts = true, int[] excludedCustomPorts = null, bool checkPortInUse = false);
    }
}
