namespace Daldevel.RemoteDesktopManager.Services
{
    /// <summary>
    /// Reset dialog result.
    /// </summary>
    public interface IResetPasswordResult
    {
        bool Canceled { get; set; }

        string Password { get; set; }
    }
}
