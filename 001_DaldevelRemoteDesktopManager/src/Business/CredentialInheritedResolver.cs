/*
 * Resolves credentials for a connection that inherits them from its groups. For gateway use,
 * Execute first copies the RDP gateway's inheritance mode onto the owner. It then gets the
 * inherited groups from GroupConnectionTypeService and scans them from the last element to the
 * first, taking the first group that holds credentials: its own username or password, a linked
 * credential entry, or a credentials override. A group's own values are copied as they are. A
 * linked entry goes through SetPrivateKey and CredentialTypeManager.PrepareCredentials and is then
 * read back. HasPromptForCredentials walks the same list the same way and lets the first
 * qualifying group decide.
 */
#region

using RemoteDesktopManager.AddOn;
using static Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.UI.WinForms;
using Path = System.IO.Path;
using File = System.IO.File;
using Directory = System.IO.Directory;


#endregion

namespace Daldevel.RemoteDesktopManager.Business
{
    public class CredentialInheritedResolver : CredentialResolver
    {
        public CredentialInheritedResolver(CredentialsConnection credentialsConnection) : base(credentialsConnection, CredentialResolveMode.Authentify)
        {
        }

        public override bool Execute(CredentialsConnection credentialConnection, Connection owner, CredentialRepositoryDestination destination)
        {
            // This applies to a gateway connection, or to an RDP connection whose credentials are
            // wanted for its gateway, and only when a specified gateway is used. It writes onto
            // owner itself, so the copied mode stays on the connection after this call.
            if (owner.ConnectionType == ConnectionType.Gateway || (owner.ConnectionType == ConnectionType.RDPConfigured && destination == CredentialRepositoryDestination.RDPGateway))
            {
                if (owner.RDP != null && owner.RDP.GatewayUsageMethod == RDPGatewayUsageMethod.UseGatewaySpecified)
                {
                    owner.CredentialInheritedMode = owner.RDP.GatewayCredentialInheritedMode;
                }
            }

            // Strict, and any mode not listed, keep walkParent true; only InheritParentFirst sets
            // it false. What the flag does is decided inside GetInheritedGroups.
            bool walkParent = true;

            switch (owner.CredentialInheritedMode)
            {
                case CredentialInheritedMode.Strict:
                {
                    break;
                }
                case CredentialInheritedMode.InheritParentFirst:
                {
                    walkParent = false;
                    break;
                }
            }

            Connection[] hosts = Kernel.GroupConnectionTypeService.GetInheritedGroups(owner, walkParent);

            // The array is read from its end backwards and the first qualifying group wins, so a
            // group later in the array takes precedence over earlier ones.
            for (int i = hosts.Length - 1; i > -1; i--)
            {
                Connection host = hosts[i];
                if (host != null)
                {
                    CredentialInfo credInfo = this.GetCredentialInfo(host);

                    // A group qualifies if it links a credential entry, has a username or
                    // password, or carries a credentials override.
                    if (!string.IsNullOrEmpty(host.CredentialConnectionID) || !string.IsNullOrEmpty(credInfo.UserName) || !string.IsNullOrEmpty(credInfo.Password) || Kernel.ConnectionOverrideService.HasCredentialsOverride(host, OverrideMode.Credentials))
                    {
                        // A group linked to the personal credential ID is skipped unless it has a
                        // credentials override, and the scan moves on.
                        if (host.CredentialConnectionID == Constants.PersonalCredentialConnectionInternalID && !Kernel.ConnectionOverrideService.HasCredentialsOverride(host, OverrideMode.Credentials))
                        {
                            continue;
                        }

                        // Overrides and credential preparation below work on this clone, not on
                        // the group itself.
                        Connection clone = host.Clone(true, false);

                        if (Kernel.ConnectionOverrideService.HasOverride(clone, OverrideMode.Credentials))
                        {
                            Kernel.ConnectionOverrideService.ApplyOverride(clone, OverrideMode.Credentials, true);
                            // The values are read again from the clone because the override may
                            // have replaced them.
                            credInfo = this.GetCredentialInfo(clone);
                        }

                        // When the clone, after any override, links this fixed credential
                        // identifier, resolution fails with no values set.
                        if (clone.CredentialConnectionID == "56EDBCA3-E76A-457B-8F6A-6B78F3D084CE")
                        {
                            return false;
                        }

                        // With no linked entry the clone's own values are used. An enabled domain
                        // override replaces only the domain, taking it from the clone's meta
                        // information.
                        if (string.IsNullOrEmpty(clone.CredentialConnectionID))
                        {
                            if (clone.DomainOverrideType == DomainOverrideType.OverrideEnabled)
                            {
                                credInfo.Domain = clone.MetaInformation.Domain;
                            }

                            this.SetCredentialValues(credInfo);
                            return true;
                        }
                        else
                        {
                            // SetPrivateKey runs first so DataPrivateKey can be filled from a
                            // prompt-type entry. PrepareCredentials then runs on the clone in this
                            // resolver's mode, and the values are read from the clone afterwards.
                            this.SetPrivateKey(clone);
                            CredentialTypeManager.PrepareCredentials(clone, clone.CredentialConnectionID, CredentialRepositoryDestination.ConnectionHost, clone.CredentialPrivateVaultSearchString, this.CredentialResolveMode);
                            credInfo = this.GetCredentialInfo(clone);
                            if (clone.DomainOverrideType == DomainOverrideType.OverrideEnabled)
                            {
                                credInfo.Domain = clone.MetaInformation.Domain;
                            }

                            this.SetCredentialValues(credInfo);
                            return true;
                        }
                    }
                }
            }

            // Reached when no group qualified, including an empty list; this still counts as
            // success with nothing set.
            return true;
        }

        /// <summary>
        /// Uses the same walk as Execute, minus the gateway mode step, and returns the host prompt
        /// setting of the first qualifying group's clone. If no group qualifies, a prompt is
        /// reported. Here a group's own values are read from GroupDetails only.
        /// </summary>
        public override bool HasPromptForCredentials(Connection connection)
        {
            bool walkParent = true;

            switch (connection.CredentialInheritedMode)
            {
                case CredentialInheritedMode.Strict:
                {
                    break;
                }
                case CredentialInheritedMode.InheritParentFirst:
                {
                    walkParent = false;
                    break;
                }
            }

            var hosts = Kernel.GroupConnectionTypeService.GetInheritedGroups(connection, walkParent);

            for (int i = hosts.Length - 1; i > -1; i--)
            {
                var host = hosts[i];
                if (host != null)
                {
                    if (!string.IsNullOrEmpty(host.CredentialConnectionID) || !string.IsNullOrEmpty(host.GroupDetails.UserName) || !string.IsNullOrEmpty(host.GroupDetails.Password) || Kernel.ConnectionOverrideService.HasOverride(host, OverrideMode.Credentials))
                    {
                        if (host.CredentialConnectionID == Constants.PersonalCredentialConnectionInternalID && !Kernel.ConnectionOverrideService.HasCredentialsOverride(host, OverrideMode.Credentials))
                        {
                            continue;
                        }

                        Connection clone = host.Clone(true, false);

                        if (Kernel.ConnectionOverrideService.HasOverride(host, OverrideMode.Credentials))
                        {
                            Kernel.ConnectionOverrideService.ApplyOverride(clone, OverrideMode.Credentials, true);
                        }

                        return Kernel.ConnectionTypeService.GetHostHasPromptForCredentials(clone);
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// A group that defines its own credentials (any group type other than inherit-from-parent)
        /// supplies them from GroupDetails. Every other connection, including inherit-from-parent
        /// groups, supplies its host fields.
        /// </summary>
        private CredentialInfo GetCredentialInfo(Connection clone)
        {
            CredentialInfo credInfo = new CredentialInfo();

            if (clone.ConnectionType == ConnectionType.Group && clone.GroupDetails.GroupType != GroupConnectionType.InheritFromParent)
            {
                credInfo.UserName = clone.GroupDetails.UserName;
                credInfo.Domain = clone.GroupDetails.Domain;
                credInfo.Password = clone.GroupDetails.Password;
            }
            else
            {
                credInfo.UserName = clone.HostUserName;
                credInfo.Domain = clone.HostDomain;
                credInfo.Password = clone.HostPassword;
            }

            return credInfo;
        }

        /// <summary>
        /// Null input leaves the current values untouched.
        /// </summary>
        private void SetCredentialValues(CredentialInfo info)
        {
            if (info == null)
            {
                return;
            }

            this.UserName = info.UserName;
            this.Domain = info.Domain;
            this.Password = info.Password;
        }

        /// <summary>
        /// Finds the entry the connection links to. DataPrivateKey is set from that entry, or from
        /// its credentials override, only when it is a prompt-type credential entry. No entry, or
        /// any other kind of entry, leaves DataPrivateKey unchanged.
        /// </summary>
        private void SetPrivateKey(Connection connection)
        {
            Connection toUse = null;

            // For a dynamic link, the search string is resolved with variables and looked up by
            // name among private connections. The ID found is stored on the connection as
            // PersonalConnectionID, which the switch below then reads.
            if (connection.CredentialConnectionID == Constants.DynamicCredentialConnectionInternalID)
            {
                string toEval = connection.CredentialPrivateVaultSearchString;
                toEval = VariableManager.ReplaceVariables(toEval, connection);


                connection.PersonalConnectionID = Kernel.PrivateConnectionService.FindConnectionIDByName(toEval);
            }
            switch (connection.CredentialConnectionID)
            {
                // Personal and prompt links have no entry to load here, so toUse stays null and
                // the method returns.
                case Constants.PersonalCredentialConnectionInternalID:
                case Constants.PromptCredentialConnectionInternalID:
                    break;
                    
                case Constants.PersonalConnectionInternalID:
                    toUse = Kernel.PrivateConnectionService.FindConnection(connection.PersonalConnectionID);
                    break;

                case Constants.MyPersonalCredentialConnectionInternalID:
                    toUse = Kernel.TemplateService.CreateMyPersonalCredentials(false);
                    break;

                // Builds a temporary credential entry from a copy of the connection's credentials,
                // forced to Prompt type so it passes the check below.
                case Constants.MyPersonalCredentialPromptEveryTimeInternalID:
                    toUse = new Connection();
                    toUse.ConnectionType = ConnectionType.Credential;
                    toUse.Credentials = connection.Credentials.Clone();
                    toUse.Credentials.CredentialType = CredentialResolverConnectionType.Prompt;
                    break;

                case Constants.DynamicCredentialConnectionInternalID:
                    toUse = Kernel.PrivateConnectionService.FindConnection(connection.PersonalConnectionID);
                    break;

                default:
                    toUse = Kernel.ConnectionService.FindConnection(connection.CredentialConnectionID);
                    break;
            }

            if (toUse == null)
            {
                return;
            }

            if (toUse.ConnectionType != ConnectionType.Credential || toUse.Credentials.CredentialType != CredentialResolverConnectionType.Prompt)
            {
                return;
            }

            // Saving to a string and loading it back lets variables anywhere in the entry be
            // replaced against the connection. The loaded object is used from here on.
            toUse = SerializationManager.LoadObjectFromString<Connection>(VariableManager.ReplaceVariables(SerializationManager.SaveObjectToString(toUse), connection));

            // An override on the entry takes precedence. If it carries a full credentials
            // connection, that is used directly. Otherwise a dynamic credential connection is
            // built from the override's fields and prepared before its key is taken.
            var personalOverride = Kernel.ConnectionOverrideService.GetConnectionOverride(toUse, OverrideMode.Credentials);
            if (personalOverride != null)
            {
                if (personalOverride.CredentialsConnection != null)
                {
                    DataPrivateKey = personalOverride.CredentialsConnection.Credentials.ToPrivateKey();
                    return;
                }

                var personalConnection = Kernel.ConnectionService.CreateConnectionDynamicInstance(ConnectionType.Credential, false);
                personalConnection.CredentialConnectionID = personalOverride.CredentialConnectionID;
                personalConnection.CredentialConnectionGroup = personalOverride.CredentialConnectionGroup;
                personalConnection.CredentialDynamicDescription = personalOverride.CredentialDynamicDescription;
                personalConnection.CredentialDynamicValue = personalOverride.CredentialDynamicValue;
                personalConnection.PersonalConnectionID = personalOverride.PersonalCredentialConnectionID;
                personalConnection.Credentials = personalOverride.Credentials;
                personalConnection = Kernel.ConnectionService.Prepare(personalConnection, true, false, false, true, true);

                DataPrivateKey = personalConnection.Credentials.ToPrivateKey();
            }
            else
            {
                DataPrivateKey = toUse.Credentials.ToPrivateKey();
            }
        }
    }
}
