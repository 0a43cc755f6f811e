/*
 * Describes the Keeper credential type and lets the user pick a Keeper record as a dynamic
 * credential value, returning its Uid as the value and its Title as the description;
 * CreateResolver hands resolution to CredentialKeeperResolver.
 */
namespace Daldevel.RemoteDesktopManager.Business
{
	public class KeeperCredentialResolverConnectionTypeDescriptor : CredentialResolverConnectionTypeDescriptor
	{
		public KeeperCredentialResolverConnectionTypeDescriptor()
			: base(Properties.BusinessResources.CredentialResolverConnectionType_Keeper, CredentialResolverConnectionType.Keeper, Managers.SvgNames.Keeper)
		{
		}

		public override Daldevel.RemoteDesktopManager.CredentialCategory Category => Daldevel.RemoteDesktopManager.CredentialCategory.Password;

		public override CredentialDynamicParameterBrowseResult BrowseDynamicValue(Connection connection, Connection credentials, string credentialDynamicValue, string credentialDynamicDescription)
		{
			// The credentials are serialized, variables in the text are replaced, and the result
			// is loaded back, so the email and password read below have their variables expanded.
			credentials = Managers.SerializationManager.LoadObjectFromString<Connection>(Managers.VariableManager.ReplaceVariables(Managers.SerializationManager.SaveObjectToString(credentials), credentials), true);

			string email;
			string password;
			if (credentials.Credentials.KeeperUseMyAccountSettings)
			{
				// Here the settings pane is shown when only the Keeper user name is empty, and
				// declining it ends the browse without a selection.
				if (string.IsNullOrEmpty(Kernel.DataSourceService.UserSettings.KeeperUsername))
				{
					if (!Kernel.UIService.ShowKeeperMyAccountSettings())
					{
						return new CredentialDynamicParameterBrowseResult(false);
					}
				}

				email = Kernel.DataSourceService.UserSettings.KeeperUsername;
				password = Kernel.DataSourceService.UserSettings.KeeperPassword;
			}
			else
			{
				email = credentials.Credentials.KeeperUsername;
				password = credentials.Credentials.KeeperPassword;

				if (credentials.Credentials.KeeperAlwaysPromptForPassword)
				{
					password = Kernel.UIService.ShowLoginPassword(Properties.BusinessResources.CredentialResolverConnectionType_Keeper, null);
					if (string.IsNullOrEmpty(password))
					{
						return new CredentialDynamicParameterBrowseResult(false);
					}
				}
			}

			var result = Kernel.UIService.ShowSelectKeeperEntry(email, password);
			if (result.Canceled || result.SelectedEntry == null)
			{
				return new CredentialDynamicParameterBrowseResult(false);
			}

			return new CredentialDynamicParameterBrowseResult(true, result.SelectedEntry.Uid, result.SelectedEntry.Title);
		}

		public override CredentialResolver CreateResolver(CredentialsConnection credentialsConnection)
		{
			return new CredentialKeeperResolver(credentialsConnection);
		}

		/// <summary>
		/// Dynamic values are offered only for Keeper credentials that prompt with a list; the Uid
		/// returned by browsing is what the resolver matches against KeeperAccountId.
		/// </summary>
		public override bool SupportCredentialDynamicValue(Connection connection)
		{
			return connection.Credentials.CredentialType == CredentialResolverConnectionType.Keeper && connection.Credentials.KeeperAlwaysPromptWithList;
		}
	}
}
