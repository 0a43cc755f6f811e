/*
 * Holds a two-factor prompt result: cancel, the go-offline choice, the two-factor flag and the
 * entered validation code.
 */
namespace Daldevel.RemoteDesktopManager.Services
{
    public interface IRDMS2FLoginResult
    {
        bool Canceled { get; }

        bool GoOffline { get; }

        bool IsTwoFactor { get; }

        string ValidationCode { get; }
    }
}
