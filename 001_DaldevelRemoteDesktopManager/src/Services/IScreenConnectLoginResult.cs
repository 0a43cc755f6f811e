/*
 * Holds a login prompt result: username, password, a one-time password and a cancel flag.
 */
namespace Daldevel.RemoteDesktopManager.Services
{
    public interface IScreenConnectLoginResult
    {
        bool Canceled { get; }

        string OneTimePassword { get; }

        string Password { get; }

        string Username { get; }
    }
}
