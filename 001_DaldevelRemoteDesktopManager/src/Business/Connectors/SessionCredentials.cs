namespace Daldevel.RemoteDesktopManager.Business.Connectors
{
    /// <summary>
    /// The user name, domain and password a session logs on with: those of the credential entry
    /// it links through CredentialConnectionID, else the entry's own.
    /// </summary>
    public class SessionCredentials
    {
        public string UserName { get; private set; }

        public string Domain { get; private set; }

        public string Password { get; private set; }

        public static SessionCredentials Resolve(Connection connection, string userName, string domain, string password)
        {
            Connection credential = Kernel.CredentialTypeService?.GetInheritedCredentialConnection(connection);
            if (credential != null)
            {
                return new SessionCredentials { UserName = credential.Credentials.UserName, Domain = credential.Credentials.Domain, Password = credential.Credentials.Password };
            }
            return new SessionCredentials { UserName = userName, Domain = domain, Password = password };
        }
    }
}
