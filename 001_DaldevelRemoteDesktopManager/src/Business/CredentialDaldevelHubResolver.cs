/*
 * Resolves credentials from an entry in a Daldevel Hub vault. Execute connects through
 * DaldevelHubService and finds the Hub instance for the server and the owner's web API client
 * email. It loads the vault, then fetches the entry either by DaldevelHubEntryID or through a
 * selection dialog. The entry's credential fills UserName, Domain and Password, and the permission
 * flags set from it limit how the password may be used.
 */
using Daldevel.Hub.Interoperability.Entities;
using System;
using System.Linq;

namespace Daldevel.RemoteDesktopManager.Business
{
	/// <summary>
	/// Resolver for a Daldevel Hub vault; the password can be used but never viewed.
	/// </summary>
	public class CredentialDaldevelHubResolver : CredentialResolver
	{
		/// <summary>
		/// Permission marker looked for in an entry's SecurityRight; its presence is what allows
		/// the password to be used.
		/// </summary>
		private const string USE_PASSWORD_PERMISSION = "!UsePwd";

		public CredentialDaldevelHubResolver(CredentialsConnection credentialsConnection) : base(credentialsConnection, CredentialResolveMode.Prompt)
		{
		}

		public override bool Execute(CredentialsConnection credentialConnection, Connection owner, CredentialRepositoryDestination destination)
		{
			if (this.CredentialResolveMode == CredentialResolveMode.None)
			{
				return false;
			}

			var serverUrl = credentialConnection.DaldevelHubServer;
			var masterKey = credentialConnection.DaldevelHubMasterKey;

			try
			{
				if (!Kernel.DaldevelHubService.ConnectToHub(serverUrl, masterKey, credentialConnection.DaldevelHubCredentialID))
				{
					throw new UserCancelConnectionException();
				}

				// The client is looked up by owner.ID, so owner must not be null. The client's
				// email, together with the server URL, selects the Hub instance used for every
				// later call.
				var client = DataSources.RDMO.Clients.RDMOWebApiClientRegistry.Get(owner.ID);
				var instance = Daldevel.RemoteDesktopManager.Business.DataSources.Hub.HubInstanceRegistry.Get(serverUrl, client.Email);

				// DaldevelHubVaultID must be a GUID string; a missing vault returns false rather
				// than cancelling.
				var vaultStatus = instance.GetVault(Guid.Parse(credentialConnection.DaldevelHubVaultID)).Data;
				var hubVault = vaultStatus;
				if (hubVault == null)
				{
					return false;
				}

				Hub.Interoperability.Entities.Entries.HubEntry entry;
				if (!credentialConnection.DaldevelHubAlwaysPromptWithList)
				{
					entry = Kernel.DaldevelHubService.GetEntry(instance, Guid.Parse(credentialConnection.DaldevelHubEntryID));
				}
				else
				{
					if (hubVault == null)
					{
						throw new UserCancelConnectionException();
					}

					var selectedEntry = Kernel.UIService.ShowSelectDaldevelHubEntry(hubVault, serverUrl, owner.ID.ToString());
					if (selectedEntry.Canceled || selectedEntry.SelectedEntry == null)
					{
						return false;
					}

					entry = Kernel.DaldevelHubService.GetEntry(instance, selectedEntry.SelectedEntry.ID);
				}

				if (entry == null)
				{
					Kernel.UIService.ShowMessage(Properties.MsgResources.UnableToRetrieveCredentialsPleaseCheckTheApplicationLogsForMoreInformation);
					throw new UserCancelConnectionException();
				}

				this.CanViewPassword = false;
				// CanUsePassword is true only when the entry's rights include
				// USE_PASSWORD_PERMISSION; viewing and insecure use are switched off whatever the
				// rights are.
				this.CanUsePassword = entry.SecurityRight.Contains(USE_PASSWORD_PERMISSION);
				this.CanUseInsecure = false;
				this.UserName = entry.Credential.Username;
				this.Domain = entry.Credential.Domain;
				this.Password = entry.Credential.Password;
			}
			catch (Exception ex)
			{
				// A cancel thrown above is rethrown as is. Any other failure, such as a malformed
				// GUID or a null owner, is logged and shown with its message, then also becomes a
				// cancel.
				if (ex is UserCancelConnectionException)
				{
					throw;
				}

				Managers.LogManager.LogDebug(ex);
				ShowErrorMessage(Properties.MsgResources.UnableToRetrieveCredentialsPleaseCheckTheApplicationLogsForMoreInformation + "\r\n\r\n" + ex.Message);

				throw new UserCancelConnectionException();
			}

			return true;
		}

		public override bool HasPromptForCredentials(Connection connection)
		{
			if (!string.IsNullOrEmpty(connection.CredentialDynamicValue))
			{
				return false;
			}

			return credentialsConnection.DaldevelHubAlwaysPromptWithList;
		}

		public override void InjectDynamicValue(CredentialsConnection credentialConnection, Connection owner, CredentialRepositoryDestination destination)
		{
			var dynamicValue = GetCredentialDynamicValue(owner, destination);
			if (owner == null || credentialConnection == null || string.IsNullOrEmpty(dynamicValue))
			{
				return;
			}

			credentialConnection.DaldevelHubEntryID = dynamicValue;
			credentialConnection.DaldevelHubAlwaysPromptWithList = false;
		}
	}
}
