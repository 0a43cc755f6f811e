/*
 * Holds a login prompt result: email, password and a cancel flag.
 */
namespace Daldevel.RemoteDesktopManager.Services
{
    public interface IS3LoginResult
    {
        bool Canceled { get; }

        string Email { get;  }

        string Password { get; }
    }
}
