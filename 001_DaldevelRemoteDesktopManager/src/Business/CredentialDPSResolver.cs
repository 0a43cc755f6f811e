/*
 * Resolves credentials from a Daldevel password server entry. Execute first configures an RDMS
 * data source from the connection's server, authentication flags and repository. It signs that
 * source in with either the user's account settings or the connection's own user name and
 * password. It then gets the entry Id by list selection or from DPSCredentialId and reads the
 * entry's user name, domain and password. Failures end the connection with
 * UserCancelConnectionException rather than a false result, except where the resolve mode forbids
 * prompting.
 */
using System;

namespace Daldevel.RemoteDesktopManager.Business
{
	public class CredentialDPSResolver : CredentialResolver
	{
		public CredentialDPSResolver(CredentialsConnection credentialsConnection) : base(credentialsConnection, CredentialResolveMode.Prompt)
		{
		}

		public override bool Execute(CredentialsConnection credentialConnection, Connection owner, CredentialRepositoryDestination destination)
		{
			if (this.CredentialResolveMode == CredentialResolveMode.None)
			{
				return false;
			}

			var dataSource = Daldevel.RemoteDesktopManager.Kernel.RDMSService.CreateRDMSConnectionDataSource();
			dataSource.Server = credentialConnection.DPSServer;
			dataSource.UseAzureADAuthentication = credentialConnection.DPSUseAzureADAuthentication;
			dataSource.UseWindowsAuthentication = credentialConnection.DPSUseWindowsAuthentication;
			dataSource.RepositoryID = credentialConnection.DPSRepositoryID;
			dataSource.CanShowOffline = false;

				string userName;
			string password;
			if (credentialConnection.DPSUseMyAccountSettings)
			{
				// This check runs outside the try, so if the settings pane is closed without
				// confirming, the cancel exception reaches the caller directly and never passes
				// through the error message below.
				if (string.IsNullOrEmpty(Daldevel.RemoteDesktopManager.Kernel.DataSourceService.UserSettings.DPSUsername)
					|| string.IsNullOrEmpty(Daldevel.RemoteDesktopManager.Kernel.DataSourceService.UserSettings.DPSPassword))
				{
					//Miss some information for authentication show configuration pane
					if (this.CredentialResolveMode != CredentialResolveMode.Prompt)
					{
						return false;
					}
					if (!Daldevel.RemoteDesktopManager.Kernel.UIService.ShowDPSMyAccountSettings())
					{
						throw new UserCancelConnectionException();
					}
				}

				userName = Daldevel.RemoteDesktopManager.Kernel.DataSourceService.UserSettings.DPSUsername;
				password = Daldevel.RemoteDesktopManager.Kernel.DataSourceService.UserSettings.DPSPassword;
			}
			else
			{
				userName = credentialConnection.DPSUsername;
				password = credentialConnection.DPSPassword;
			}

			dataSource.UserName = userName;
			dataSource.Password = password;

			try
			{
				var entryId = default(Guid);

				// List selection takes priority over a stored Id. It parses DPSRepositoryID with
				// Guid.Parse, so a value that is not a GUID throws, and the catch below turns that
				// into an error message and a cancel.
				if (credentialConnection.DPSAlwaysPromptWithList)
				{
					if (this.CredentialResolveMode != CredentialResolveMode.Prompt)
					{
						return false;
					}
					var entry = Daldevel.RemoteDesktopManager.Kernel.UIService.SelectDpsEntry(dataSource, Guid.Parse(credentialConnection.DPSRepositoryID));
					if (entry == null)
					{
						throw new UserCancelConnectionException();
					}
					entryId = entry.Id;
				}
				else if (!string.IsNullOrEmpty(credentialConnection.DPSCredentialId))
				{
					entryId = Guid.Parse(credentialConnection.DPSCredentialId);
				}

				// entryId stays Guid.Empty when list prompting is off and DPSCredentialId is
				// empty; for example, a connection with neither set shows the entry-not-found
				// message and cancels.
				if (entryId == Guid.Empty)
				{
					Daldevel.RemoteDesktopManager.Kernel.UIService.ShowErrorMessage(Daldevel.RemoteDesktopManager.Properties.MsgResources.UnableToFindTheEntryInDPSPleaseMakeSureYourSettingsAreValid);
					throw new UserCancelConnectionException();
				}
				var entryDetails = dataSource.GetCredentialEntryDetails(entryId);

				if (entryDetails == null)
				{
					Daldevel.RemoteDesktopManager.Kernel.UIService.ShowErrorMessage(Daldevel.RemoteDesktopManager.Properties.MsgResources.UnableToFindTheEntryInDPSPleaseMakeSureYourSettingsAreValid);
					throw new UserCancelConnectionException();
				}

				this.UserName = entryDetails.UserName;
				this.Domain = entryDetails.Domain;
				this.Password = entryDetails.Password;

				return true;
			}
			catch (System.Exception ex)
			{
				// Cancels raised inside the try pass through unchanged, so a user cancel is not
				// reported as a server error; every other exception is logged, shown with its
				// message and converted into a cancel.
				if (Kernel.ErrorService.IsException<UserCancelConnectionException>(ex))
				{
					throw;
				}

				Managers.LogManager.LogDebug(ex, false, true);
				Kernel.UIService.ShowErrorMessage(Properties.MsgResources.UnableToConnectToDaldevelPasswordServer + "\r\n\r\n" + ex.Message);
				throw new UserCancelConnectionException();
			}
		}

		public override bool HasPromptForCredentials(Connection connection)
		{
			if (!string.IsNullOrEmpty(connection.CredentialDynamicValue))
			{
				return false;
			}

			return credentialsConnection.DPSAlwaysPromptWithList;
		}

		public override void InjectDynamicValue(CredentialsConnection credentialConnection, Connection owner, CredentialRepositoryDestination destination)
		{
			var dynamicValue =GetCredentialDynamicValue(owner, destination);
			if (owner == null || credentialConnection == null || string.IsNullOrEmpty(dynamicValue))
			{
				return;
			}

			credentialConnection.DPSCredentialId = dynamicValue;
			credentialConnection.DPSAlwaysPromptWithList = false;
		}
	}
}
