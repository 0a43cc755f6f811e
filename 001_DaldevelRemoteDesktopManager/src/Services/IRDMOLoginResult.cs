/*
 * Holds a login prompt result: email, password, a cancel flag and the automatic sign-in choice.
 */
namespace Daldevel.RemoteDesktopManager.Services
{
    public interface IRDMOLoginResult
    {
        bool AutomaticSignIn { get; }

        bool Canceled { get; }

        string Email { get; }

        string Password { get; }
    }
}
