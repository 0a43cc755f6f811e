/*
 * Holds a login prompt result: user name, domain, password, the remember-credentials choice and a
 * cancel flag.
 */
namespace Daldevel.RemoteDesktopManager.Services
{
    public interface ISQLServerLoginResult
    {
        bool Cancel { get; }

        string Domain { get; }

        string Password { get; }

        bool RememberCredentials { get; }

        string UserName { get; }
    }
}
