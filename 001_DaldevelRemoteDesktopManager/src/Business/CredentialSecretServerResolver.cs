/*
 * Resolves credentials from a secret server through SecretServerReader. The reader's Proxy answers
 * ID checks, name lookups and credential requests, and the reader is disposed when Execute leaves
 * its using block. Execute picks one secret ID in order of precedence: a filter name, after
 * variable expansion, wins over a stored ID, and with neither it asks the user to pick an entry.
 * The fetched credentials become either a private key set on the owner's client settings, with an
 * overridable user name and domain, or a plain user name, domain and password. InjectDynamicValue
 * can preset the secret ID from the connection's dynamic value.
 */
using System;
using Daldevel.RemoteDesktopManager.Properties;

namespace Daldevel.RemoteDesktopManager.Business
{
    public class CredentialSecretServerResolver : CredentialResolver
    {
        public CredentialSecretServerResolver(CredentialsConnection credentialsConnection) : base(credentialsConnection, CredentialResolveMode.Prompt)
        {
        }

        public override bool Execute(CredentialsConnection credentialConnection, Connection owner, CredentialRepositoryDestination destination)
        {
            // Default mode fails at once, before any connection to the server is tried.
            if (this.CredentialResolveMode == CredentialResolveMode.Default)
            {
                return false;
            }

            using (var reader = new SecretServerReader(credentialConnection))
            {
                // A proxy that is not connected fails without a message.
                if (!reader.Proxy.IsConnected)
                {
                    return false;
                }

                string secretId = credentialConnection.SecretServerSecretId;
                // The filter may hold variables; the expanded text is the secret name looked up
                // below.
                var secretName = Kernel.VariableService.ExpandVariables(credentialConnection.SecretServerFilter);

                // A stored ID used without a name must exist on the server; if it does not, the
                // not-found error is shown.
                if (string.IsNullOrEmpty(secretName) && !string.IsNullOrEmpty(credentialConnection.SecretServerSecretId))
                {
                    if (!reader.Proxy.IsSecretIdExists(credentialConnection.SecretServerSecretId))
                    {
                        ShowErrorMessage(MsgResources.CredentialNotFound);
                        return false;
                    }
                }

                // A non-empty name overrides the stored ID. For example, for a filter that expands
                // to "web01", the ID comes from GetIDByName("web01"), and an empty result reports
                // "web01" as not found.
                if (!string.IsNullOrEmpty(secretName))
                {
                    secretId = reader.Proxy.GetIDByName(secretName);
                    if (string.IsNullOrEmpty(secretId))
                    {
                        ShowErrorMessage(string.Format(MsgResources.UnableToFindSecretNameX, secretName));
                        return false;
                    }
                }

                // With no name and no stored ID, only Prompt mode may ask the user. A picker that
                // returns nothing yields null, and the resolve fails.
                if (string.IsNullOrEmpty(secretName) && string.IsNullOrEmpty(credentialConnection.SecretServerSecretId))
                {
                    if (this.CredentialResolveMode != CredentialResolveMode.Prompt)
                    {
                        return false;
                    }

                    secretId = GetSecretID(credentialConnection, reader);
                    if (string.IsNullOrEmpty(secretId))
                    {
                        return false;
                    }
                }

                var credentials = reader.Proxy.GetCredentials(secretId);
                if (credentials == null)
                {
                    return false;
                }

                // A server-side error text is logged and then shown through the UI service
                // directly, so Silent mode does not hide it.
                if (!string.IsNullOrEmpty(credentials.ErrorMessage))
                {
                    Kernel.LogService.LogSilentError(string.Format("SecretServer returned error {0}", credentials.ErrorMessage));
                    Kernel.UIService.ShowErrorMessage(credentials.ErrorMessage, false);
                    return false;
                }

                // Private key mode needs a connection type whose descriptor supports private keys;
                // otherwise the resolve fails.
                if (credentialConnection.SecretServerCredentialMode == SecretServerCredentialMode.PrivateKeyMode)
                {
                    var descriptor = Kernel.ConnectionTypeService.Find(owner);
                    if (descriptor == null || !descriptor.SupportPrivateKey)
                    {
                        return false;
                    }

                    // The key data and passphrase come from the secret, and the passphrase prompt
                    // is turned off.
                    var privateKey = new DataPrivateKey
                    {
                        PrivateKeyData = credentials.PrivateKey,
                        PrivateKeyType = PrivateKeyType.Default,
                        PrivateKeyPassPhrase = credentials.PrivateKeyPassword,
                        PrivateKeyPromptForPassPhrase = false
                    };

                    // Connection types outside these cases get no key, but the resolve still
                    // succeeds.
                    switch (owner.ConnectionType)
                    {
                        case ConnectionType.SSHShell:
                        case ConnectionType.MoshShell:
                        case ConnectionType.TelnetShell:
                            owner.Terminal.SetPrivateKey(privateKey);
                            break;
                        case ConnectionType.FTP:
                        case ConnectionType.SFTP:
                            owner.Ftp.SetPrivateKey(privateKey);
                            break;
                        case ConnectionType.PuTTYClient:
                            owner.Putty.SetPrivateKey(privateKey);
                            break;
                        case ConnectionType.SCP:
                            owner.Scp.SetPrivateKey(privateKey);
                            break;
                        case ConnectionType.WebDAV:
                            owner.WebDav.SetPrivateKey(privateKey);
                            break;
                    }

                    // Non-empty override values on the connection win over the secret's user name
                    // and domain. The password always comes from the connection's override, never
                    // from the secret.
                    this.UserName = string.IsNullOrEmpty(credentialConnection.SecretServerPrivateKeyModeUsername) ? credentials.Username : credentialConnection.SecretServerPrivateKeyModeUsername;
                    this.Domain = string.IsNullOrEmpty(credentialConnection.SecretServerPrivateKeyModeDomain) ? credentials.Domain : credentialConnection.SecretServerPrivateKeyModeDomain;
                    this.Password = credentialConnection.SecretServerPrivateKeyModePassword;
                }
                else
                {
                    this.UserName = credentials.Username;

                    var domain = credentials.Domain;
                    // With trimming on, only the part before the first dot is kept; for example,
                    // "corp.example.local" becomes "corp".
                    if (!string.IsNullOrEmpty(domain) && credentialConnection.SecretServerTrimMachineDomainAfterFirstDot)
                    {
                        domain = domain.Split('.')[0];
                    }
                    this.Domain = domain;
                    this.Password = credentials.Password;
                }
            }

            return true;
        }

        public override void InjectDynamicValue(CredentialsConnection credentialConnection, Connection owner, CredentialRepositoryDestination destination)
        {
            string credentialDynamicValue = GetCredentialDynamicValue(owner, destination);
            if (owner == null || credentialConnection == null || string.IsNullOrEmpty(credentialDynamicValue))
            {
                return;
            }
            credentialConnection.SecretServerSecretId = credentialDynamicValue;
            credentialConnection.PromptForCredential = false;
        }

        /// <summary>
        /// Shows the entry picker with the open reader and returns the chosen secret's ID as text,
        /// or null when nothing is chosen.
        /// </summary>
        private string GetSecretID(CredentialsConnection credentialConnection, SecretServerReader reader)
        {
            var entry = Kernel.UIService.ShowSelectSecretServerEntry(credentialConnection, reader);
            if (entry != null)
            {
                return entry.SecretId.ToString();
            }

            return null;
        }
    }
}
