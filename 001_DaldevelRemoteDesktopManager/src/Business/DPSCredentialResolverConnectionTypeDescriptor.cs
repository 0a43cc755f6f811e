/*
 * Describes the Daldevel password server credential type (DVLS_API) and lets the user browse for
 * an entry to use as a dynamic credential value. BrowseDynamicValue configures and signs in an
 * RDMS data source the same way CredentialDPSResolver.Execute does, then shows the entry picker.
 * It returns the entry's Id as the value and its name as the description. CreateResolver hands
 * resolution to CredentialDPSResolver.
 */
using System;

namespace Daldevel.RemoteDesktopManager.Business
{
	public class DPSCredentialResolverConnectionTypeDescriptor : CredentialResolverConnectionTypeDescriptor
	{
		public DPSCredentialResolverConnectionTypeDescriptor()
			: base(Properties.BusinessResources.CredentialResolverConnectionType_DPS, CredentialResolverConnectionType.DVLS_API, Managers.SvgNames.DPS)
		{
		}

		public override Daldevel.RemoteDesktopManager.CredentialCategory Category => Daldevel.RemoteDesktopManager.CredentialCategory.Password;

		public override string[] Keywords => new string[] {"dps", "dvls", "rdms"};

		public override CredentialDynamicParameterBrowseResult BrowseDynamicValue(Connection connection, Connection credentials, string credentialDynamicValue, string credentialDynamicDescription)
		{
			var c = credentials.Credentials;
			var dataSource = Daldevel.RemoteDesktopManager.Kernel.RDMSService.CreateRDMSConnectionDataSource();
			dataSource.Server = c.DPSServer;
			dataSource.UseAzureADAuthentication = c.DPSUseAzureADAuthentication;
			dataSource.UseWindowsAuthentication = c.DPSUseWindowsAuthentication;
			dataSource.RepositoryID = c.DPSRepositoryID;
			dataSource.CanShowOffline = false;

			string userName;
			string password;
			// When either the account-settings user name or password is empty, the settings pane
			// is shown; declining it ends the browse without selection.
			if (c.DPSUseMyAccountSettings)
			{
				if (string.IsNullOrEmpty(Daldevel.RemoteDesktopManager.Kernel.DataSourceService.UserSettings.DPSUsername)
					|| string.IsNullOrEmpty(Daldevel.RemoteDesktopManager.Kernel.DataSourceService.UserSettings.DPSPassword))
				{
					//Miss some information for authentication show configuration pane
					if (!Daldevel.RemoteDesktopManager.Kernel.UIService.ShowDPSMyAccountSettings())
					{
						return new CredentialDynamicParameterBrowseResult(false);
					}
				}

				userName = Daldevel.RemoteDesktopManager.Kernel.DataSourceService.UserSettings.DPSUsername;
				password = Daldevel.RemoteDesktopManager.Kernel.DataSourceService.UserSettings.DPSPassword;
			}
			else
			{
				userName = c.DPSUsername;
				password = c.DPSPassword;
			}

			dataSource.UserName = userName;
			dataSource.Password = password;

			try
			{
				// TryParse leaves repositoryId as Guid.Empty when DPSRepositoryID is not a GUID,
				// so the picker opens with an empty repository Id instead of throwing as
				// Guid.Parse does in the resolver.
				Guid.TryParse(c.DPSRepositoryID, out Guid repositoryId);
				var entry = Daldevel.RemoteDesktopManager.Kernel.UIService.SelectDpsEntry(dataSource, repositoryId);
				if (entry == null)
				{
					return new CredentialDynamicParameterBrowseResult(false);
				}

				var entryDetails = dataSource.GetCredentialEntryDetails(entry.Id);

				// The value is the Guid's string form, the form CredentialDPSResolver parses from
				// DPSCredentialId with Guid.Parse.
				var description = $"{entry.Name}";
				var value = $"{entry.Id}";

				return new CredentialDynamicParameterBrowseResult(true, value, description);
			}
			catch (System.Exception ex)
			{
				// A user cancel ends the browse quietly with no selection; any other exception is
				// logged and shown with the server error message before returning no selection.
				if (Kernel.ErrorService.IsException<UserCancelConnectionException>(ex))
				{
					return new CredentialDynamicParameterBrowseResult(false);
				}

				Managers.LogManager.LogDebug(ex, false, true);
				Kernel.UIService.ShowErrorMessage(Properties.MsgResources.UnableToConnectToDaldevelPasswordServer + "\r\n\r\n" + ex.Message);
				return new CredentialDynamicParameterBrowseResult(false);
			}
		}

		public override CredentialResolver CreateResolver(CredentialsConnection credentialsConnection)
		{
			return new CredentialDPSResolver(credentialsConnection);
		}

		/// <summary>
		/// Dynamic values are offered only for DVLS_API credentials that prompt with a list, which
		/// is the case where CredentialDPSResolver would otherwise show the picker on each
		/// connection.
		/// </summary>
		public override bool SupportCredentialDynamicValue(Connection connection)
		{
			return connection.Credentials.CredentialType == CredentialResolverConnectionType.DVLS_API && connection.Credentials.DPSAlwaysPromptWithList;
		}
	}
}
