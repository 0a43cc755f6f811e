namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// The credentials a resolver gave.
    /// </summary>
    public class CredentialInfo
    {
        public string UserName { get; set; }

        public string Domain { get; set; }

        public string Password { get; set; }

        public string Description { get; set; }
    }

    /// <summary>
    /// The user cancelled the opening of a session, as at a credential prompt.
    /// </summary>
    public class UserCancelConnectionException : System.Exception
    {
    }
}
