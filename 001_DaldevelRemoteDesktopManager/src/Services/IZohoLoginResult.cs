/*
 * Read-only outcome of a Zoho login prompt: a cancel flag and the password.
 */
namespace Daldevel.RemoteDesktopManager.Services
{
    public interface IZohoLoginResult
    {
        bool Cancel { get; }

        string Password { get; }
    }
}
