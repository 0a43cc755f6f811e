/*
 * Read-only outcome of a login prompt: a cancel flag and the entered domain, user name and
 * password.
 */
namespace Daldevel.RemoteDesktopManager.Services
{
    public interface IUserLoginResult
    {
        bool Cancel{ get; }

        string Domain { get; }
        string Password { get; }
        string UserName { get; }
    }
}
