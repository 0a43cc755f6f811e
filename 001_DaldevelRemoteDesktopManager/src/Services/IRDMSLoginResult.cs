/*
 * Holds a login prompt result: user name, password, the remember-password choice, a cancel flag
 * and the go-offline choice.
 */
namespace Daldevel.RemoteDesktopManager.Services
{
    public interface IRDMSLoginResult
    {
        bool Canceled { get; }

        bool GoOffline { get; }
        
        string Password { get; }

        bool RememberPassword { get; }

        string UserName { get; }
    }
}
