/*
 * Supplies credentials straight from the connection's API settings: Execute copies APIID into
 * UserName and APIKey into Password, and fails only when the resolve mode is None.
 */
namespace Daldevel.RemoteDesktopManager.Business
{
	public class CredentialApiKeyResolver : CredentialResolver
	{
		public CredentialApiKeyResolver(CredentialsConnection credentialsConnection)
			: base(credentialsConnection, CredentialResolveMode.Prompt)
		{

		}

		public override bool Execute(CredentialsConnection credentialConnection, Connection owner, CredentialRepositoryDestination destination)
		{
			if (this.CredentialResolveMode == CredentialResolveMode.None)
			{
				return false;
			}

			UserName = credentialConnection.APIID;
			this.Password = credentialConnection.APIKey;
			return true;
		}
	}
}
