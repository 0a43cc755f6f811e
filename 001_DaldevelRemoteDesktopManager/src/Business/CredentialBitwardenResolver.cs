/*
 * Resolves a user name and password from a Bitwarden vault for a connection. Execute picks the
 * master password, either stored or prompted for, and initializes BitwardenService with it. It
 * then takes the account from a selection dialog or by matching the stored account Id.
 * InjectDynamicValue stores a dynamic value as the account Id and switches list prompting off, so
 * Execute does a fixed-Id lookup. For the same reason, HasPromptForCredentials reports no prompt
 * once a dynamic value exists.
 */
using static Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using PasswordManagerAccess.Bitwarden;
using System;
using System.Linq;

namespace Daldevel.RemoteDesktopManager.Business
{
	public class CredentialBitwardenResolver : CredentialResolver
	{
		public CredentialBitwardenResolver(CredentialsConnection credentialsConnection)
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

				string password = credentialConnection.BitwardenPassword;

				// Prompting needs the Prompt mode; in any other non-None mode the resolver gives
				// up with false instead of showing UI.
				if (credentialConnection.BitwardenAlwaysPromptForPassword)
				{
					if (this.CredentialResolveMode != CredentialResolveMode.Prompt)
					{
						return false;
					}

					password = Daldevel.RemoteDesktopManager.Kernel.UIService.ShowLoginPassword(
						UIResources.gbBitwardenPassword,
						ImageResources.CredentialBitwardenLarge);
				}

				// The service is initialized with email, password and custom URL before
				// GetAccounts is called below; a failed initialization shows an error and returns
				// false.
				if (!Kernel.BitwardenService.Initialize(
					credentialConnection.BitwardenEmail,
					password,
					credentialConnection.BitwardenCustomUrl))
				{
					Kernel.UIService.ShowErrorMessage(
						string.Format(MsgResources.UnableToRetrieveXCredentials, BusinessResources.CredentialResolverConnectionType_Bitwarden));
					return false;
				}

				if (credentialConnection.BitwardenAlwaysPromptWithList)
				{
					if (this.CredentialResolveMode != CredentialResolveMode.Prompt)
					{
						return false;
					}

					var result = Kernel.UIService.ShowSelectBitwardenEntry(
						credentialConnection.BitwardenEmail,
						password,
						credentialConnection.BitwardenCustomUrl);

					if (result.Cancelled || result.SelectedAccount == null)
					{
						return false;
					}

					var account = result.SelectedAccount;
					this.UserName = account.Username;
					this.Password = account.Password;

					return true;
				}

				// Without list prompting, the account whose Id equals BitwardenAccountId is used;
				// an Id that no longer exists in the vault gives null and returns false.
				var foundAccount = Kernel.BitwardenService.GetAccounts().FirstOrDefault(x => x.Id == credentialConnection.BitwardenAccountId);
				if (foundAccount == null)
				{
					return false;
				}

				this.UserName = foundAccount.Username;
				this.Password = foundAccount.Password;

				return true;
			}
			catch (Exception ex)
			{
				// Any failure, including one from the dialogs, is logged and reported with a
				// generic message, and the result is false rather than a cancel exception.
				LogManager.LogDebug(ex);
				Kernel.UIService.ShowErrorMessage(MsgResources.AnUnexpectedErrorHasOccuredPleaseCheckTheExecutionLog);
				return false;
			}
		}

		public override bool HasPromptForCredentials(Connection connection)
		{
			if (!string.IsNullOrEmpty(connection.CredentialDynamicValue))
			{
				return false;
			}

			return credentialsConnection.BitwardenAlwaysPromptForPassword || credentialsConnection.BitwardenAlwaysPromptWithList;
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

			credentialConnection.BitwardenAccountId = dynamicValue;
			credentialConnection.BitwardenAlwaysPromptWithList = false;
		}
	}
}
