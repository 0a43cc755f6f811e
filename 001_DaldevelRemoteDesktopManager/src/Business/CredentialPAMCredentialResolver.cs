/*
 * Takes credentials from CredentialService.ResolvePamCredentials for the owner connection; it
 * ignores the resolve mode and signals failure by throwing UserCancelConnectionException instead
 * of returning false.
 */
namespace Daldevel.RemoteDesktopManager.Business
{
	public class CredentialPAMCredentialResolver : CredentialResolver
	{
		public CredentialPAMCredentialResolver(CredentialsConnection credentialsConnection)
			: base(credentialsConnection, CredentialResolveMode.Prompt)
		{
		}

		public override bool Execute(CredentialsConnection credentialConnection, Connection owner, CredentialRepositoryDestination destination)
		{
			if (Kernel.CredentialService.ResolvePamCredentials(owner, out var username, out var password))
			{
				this.UserName = username;
				this.Password = password;
				return true;

			}

			throw new UserCancelConnectionException();
		}
	}
}
