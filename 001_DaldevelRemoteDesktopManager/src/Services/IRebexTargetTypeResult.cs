/*
 * Holds a prompt result: a cancel flag and the chosen BatchActionPuttyRebexConnectionType.
 */
namespace Daldevel.RemoteDesktopManager.Services
{
    public interface IRebexTargetTypeResult
    {
        bool Canceled { get; }

        BatchActionPuttyRebexConnectionType TargetType { get; }
    }
}
