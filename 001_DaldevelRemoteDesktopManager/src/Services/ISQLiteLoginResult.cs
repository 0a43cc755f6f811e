/*
 * Holds a prompt result: a cancel flag and the entered password.
 */
namespace Daldevel.RemoteDesktopManager.Services
{
    public interface ISQLiteLoginResult
    {
        bool Cancel { get; }

        string Password { get; }
    }
}
