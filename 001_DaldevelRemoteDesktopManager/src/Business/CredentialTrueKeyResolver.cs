/*
 * Resolves credentials from a vault through the UI service in one of two ways. Either a selection
 * dialog returns an account directly, or ShowTrueKeyUI fetches the vault and hands it to a
 * callback, which finds the account whose ID matches TrueKeyAccountID. The second path blocks the
 * calling thread on a ManualResetEvent until the callback signals it. A cancellation or a missing
 * account is raised as UserCancelConnectionException, not returned as false. InjectDynamicValue
 * can preset the account ID and switch the dialog off.
 */
using PasswordManagerAccess.TrueKey;
using System.Linq;
using System.Threading;

namespace Daldevel.RemoteDesktopManager.Business
{
    public class CredentialTrueKeyResolver : CredentialResolver
    {
        public CredentialTrueKeyResolver(CredentialsConnection credentialsConnection) : base(credentialsConnection, CredentialResolveMode.Prompt)
        {
        }

        public override bool Execute(CredentialsConnection credentialConnection, Connection owner, CredentialRepositoryDestination destination)
        {
            if (credentialConnection.TrueKeyAlwaysPromptWithList) // needs user input to select appropriate credentials
            {
                if (this.CredentialResolveMode != CredentialResolveMode.Prompt)
                {
                    return false;
                }

                // Cancelling, or closing the dialog with no account chosen, throws instead of
                // returning false.
                var result = Kernel.UIService.ShowSelectTrueKeyEntry(credentialConnection);
                if (result.Canceled)
                {
                    throw new UserCancelConnectionException();
                }

                if (result.SelectedAccount == null)
                {
                    throw new UserCancelConnectionException();
                }

                this.UserName = result.SelectedAccount.Username;
                this.Password = result.SelectedAccount.Password;
            }
            else
            {
                // The event starts unset. Every exit of the callback, success or failure, sets it,
                // so the wait below ends.
                var mre = new ManualResetEvent(false);

                Kernel.UIService.ShowTrueKeyUI(credentialConnection, result =>
                {
                    if (result.Vault == null)
                    {
                        mre.Set();
                        throw new UserCancelConnectionException();
                    }

                    var fetchedAccounts = result.Vault.Accounts;
                    if (fetchedAccounts == null || fetchedAccounts.Length < 1)
                    {
                        mre.Set();
                        throw new UserCancelConnectionException();
                    }

                    // IDs are compared as lower-case invariant text; for example, a stored "ABC-1"
                    // matches an account whose ID prints as "abc-1".
                    var account = fetchedAccounts.FirstOrDefault(a => a.Id.ToString().ToLowerInvariant() == credentialConnection.TrueKeyAccountID.ToLowerInvariant());

                    if (account == null) // account not found in the vault
                    {
                        mre.Set();
                        throw new UserCancelConnectionException();
                    }

                    this.UserName = account.Username;
                    this.Password = account.Password;
                    mre.Set(); //confirm success, mre can continue working
                });

                // Blocks until the callback has signalled; the event is disposed only after the
                // wait returns.
                mre.WaitOne(); // wait for TK retrieval 
                mre.Dispose();
            }

            return true;
        }

        public override bool HasPromptForCredentials(Connection connection)
        {
            // A dynamic value means the account is already chosen, so no dialog is reported.
            if (!string.IsNullOrEmpty(connection.CredentialDynamicValue))
            {
                return false;
            }

            return credentialsConnection.TrueKeyAlwaysPromptWithList;
        }

        public override void InjectDynamicValue(CredentialsConnection credentialConnection, Connection owner, CredentialRepositoryDestination destination)
        {
            string credentialDynamicValue = GetCredentialDynamicValue(owner, destination);
            if (owner == null || credentialConnection == null || string.IsNullOrEmpty(credentialDynamicValue))
            {
                return;
            }

            credentialConnection.TrueKeyAccountID = credentialDynamicValue;
            credentialConnection.TrueKeyAlwaysPromptWithList = false;
        }
    }
}
