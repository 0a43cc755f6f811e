/*
 * Resolves a login and password from a Keeper account. Execute picks the Keeper email and master
 * password from the user's account settings or from the connection, optionally prompting for the
 * password. It then takes the record from a selection dialog or by matching KeeperAccountId
 * against the records from KeeperManager.GetAccounts. InjectDynamicValue stores a dynamic value as
 * KeeperAccountId and turns list prompting off, so the next Execute uses the Id lookup.
 */
using System;
using System.Linq;

namespace Daldevel.RemoteDesktopManager.Business
{
	public class CredentialKeeperResolver : CredentialResolver
	{
		public CredentialKeeperResolver(CredentialsConnection credentialsConnection)
			: base(credentialsConnection, CredentialResolveMode.Prompt)
		{
		}

		public override bool Execute(CredentialsConnection credentialConnection, Connection owner, CredentialRepositoryDestination destination)
		{
			try
			{
				if (this.CredentialResolveMode == CredentialResolveMode.None)
				{
					return false;
				}

				string email;
				string password;
				if (credentialConnection.KeeperUseMyAccountSettings)
				{
					// The settings pane is offered only when both the stored Keeper user name and
					// password are empty; declining it returns false instead of cancelling the
					// connection.
					if (string.IsNullOrEmpty(Kernel.DataSourceService.UserSettings.KeeperUsername)
						&& string.IsNullOrEmpty(Kernel.DataSourceService.UserSettings.KeeperPassword))
					{
						//Miss some information for authentication show configuration pane
						if (this.CredentialResolveMode != CredentialResolveMode.Prompt)
						{
							return false;
						}
						if (!Kernel.UIService.ShowKeeperMyAccountSettings())
						{
							return false;
						}
					}

					email = Kernel.DataSourceService.UserSettings.KeeperUsername;
					password = Kernel.DataSourceService.UserSettings.KeeperPassword;
				}
				else
				{
					email = credentialConnection.KeeperUsername;
					password = credentialConnection.KeeperPassword;

					if (credentialConnection.KeeperAlwaysPromptForPassword)
					{
						if (this.CredentialResolveMode != CredentialResolveMode.Prompt)
						{
							return false;
						}

						// An empty password from the prompt ends the resolution with false.
						password = Kernel.UIService.ShowLoginPassword(Properties.BusinessResources.CredentialResolverConnectionType_Keeper, null);
						if (string.IsNullOrEmpty(password))
						{
							return false;
						}
					}
				}

				if (credentialConnection.KeeperAlwaysPromptWithList)
				{
					if (this.CredentialResolveMode != CredentialResolveMode.Prompt)
					{
						return false;
					}

					var result = Kernel.UIService.ShowSelectKeeperEntry(email, password);
					if (result.Canceled || result.SelectedEntry == null)
					{
						return false;
					}
					UserName = result.SelectedEntry.Login;
					this.Password = result.SelectedEntry.Password;

					return true;
				}

				// Records are fetched with the chosen email and password and matched on Uid; for
				// example, a KeeperAccountId whose Uid is no longer present gives null and false.
				var foundAccount = Managers.KeeperManager.GetAccounts(email, password).FirstOrDefault(x => x.Uid == credentialConnection.KeeperAccountId);
				if (foundAccount == null)
				{
					return false;
				}

				UserName = foundAccount.Login;
				this.Password = foundAccount.Password;

				return true;
			}
			catch (Exception ex)
			{
				// Every exception, whether from the dialogs or from KeeperManager, is logged and
				// shown as a generic error, and the result is false, not a cancel.
				Managers.LogManager.LogDebug(ex);
				Kernel.UIService.ShowErrorMessage(Properties.MsgResources.AnUnexpectedErrorHasOccuredPleaseCheckTheExecutionLog);
				return false;
			}

		}

		public override bool HasPromptForCredentials(Connection connection)
		{
			if (!string.IsNullOrEmpty(connection.CredentialDynamicValue))
			{
				return false;
			}

			return credentialsConnection.KeeperAlwaysPromptForPassword || credentialsConnection.KeeperAlwaysPromptWithList;
		}

		public override void InjectDynamicValue(CredentialsConnection credentialConnection, Connection owner, CredentialRepositoryDestination destination)
		{
			var dynamicValue = GetCredentialDynamicValue(owner, destination);
			if (owner == null || credentialConnection == null || string.IsNullOrEmpty(dynamicValue))
			{
				return;
			}

			if (string.IsNullOrWhiteSpace(dynamicValue))
			{
				return;
			}

			credentialConnection.KeeperAccountId = dynamicValue;
			credentialConnection.KeeperAlwaysPromptWithList = false;
		}
	}
}
