namespace Daldevel.RemoteDesktopManager.Services
{
    /// <summary>
    /// Credentials resolved through AuthAnvil, with Result showing success.
    /// </summary>
    public interface IResolvedAuthAnvilResult
    {
        string Domain { get; }

        string Password { get; }

        bool Result { get; }

        string UserName { get; }
    }
}
