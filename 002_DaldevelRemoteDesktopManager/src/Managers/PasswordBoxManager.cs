/*
 * Keeps one PasswordBox vault open for the application, along with in-memory, per-username caches
 * of passphrases and sessions. Init opens the vault through GetVault and Process, which take the
 * passphrase from the password cache, from a login prompt or from the connection, and store the
 * opened vault in the shared static field. Most other calls depend on that field: IsInitialized is
 * whether it is set, CheckInit throws when it is not, and GetVaultSession and the Has checks
 * return null or false. SelectPasswordBoxEntry initializes on demand, shows the entry picker and
 * resolves the chosen UUID to an account. ClearAll drops both caches and the vault.
 */
using System;
using System.Runtime.InteropServices;
using Daldevel.PasswordBoxManagement;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.Utils;
using Exception = System.Exception;
using LoginException = Daldevel.PasswordBoxManagement.LoginException;


using System.Collections.Generic;
using System.Security;

namespace Daldevel.RemoteDesktopManager.Managers
{
    public static class PasswordBoxManager
    {
        const string DebugPrefix = "PasswordBoxManager.";

        /// <summary>
        /// Shared by every method. Init and Process set it and ClearVault resets it; null means not
        /// initialized.
        /// </summary>
        private static Vault vault;
        public static bool IsInitialized => vault != null;

        public static IEnumerable<Account> AccountList()
        {
            // Null when no vault is open, which SelectPasswordBoxEntry treats as a failed load.
            return vault?.Accounts;
        }

        /// <summary>
        /// Throws InvalidOperationException before touching the cache when no vault is open. An
        /// existing entry for the username is replaced, so the cache holds one passphrase per
        /// username.
        /// </summary>
        public static void AddVaultPassword(string username, SecureString password)
        {
            CheckInit();

            if (PasswordBoxCredentialCache.ContainsKey(username))
            {
                LogDebug("AddVaultPassword", "Cached already had key, updating password");
                PasswordBoxCredentialCache[username] = password;
            }
            else
            {
                LogDebug("AddVaultPassword", "Added credentials to non-persistent cache");
                PasswordBoxCredentialCache.Add(username, password);
            }
        }

        /// <summary>
        /// Unlike the password cache, this needs no open vault. A null session replaces an existing
        /// entry, leaving the key present with a null value, but is never added for a new username.
        /// </summary>
        public static void AddVaultSession(string username, Session session)
        {
            if (PasswordBoxSessionCache.ContainsKey(username))
            {
                LogDebug("AddVaultSession", "Cached already had key, updating session");
                PasswordBoxSessionCache[username] = session;
            }
            else
            {
                if (session != null)
                {
                    LogDebug("AddVaultSession", "Added session to non-persistent cache");
                    PasswordBoxSessionCache.Add(username, session);
                }
            }
        }

        /// <summary>
        /// Empties both caches before dropping the vault, so nothing cached carries over to the
        /// next Init.
        /// </summary>
        public static void ClearAll()
        {
            LogDebug("ClearAll", "called");

            ClearPasswordCache();
            ClearSessionCache();
            ClearVault();
        }

        private static void ClearSessionCache()
        {
            PasswordBoxSessionCache.Clear();
        }

        public static void ClearPasswordCache()
        {
            PasswordBoxCredentialCache.Clear();
        }

        /// <summary>
        /// Drops only the vault. Both caches keep their entries, but HasVaultPassword and
        /// GetVaultSession ignore them until a vault is open again.
        /// </summary>
        public static void ClearVault()
        {
            vault = null;
        }

        /// <summary>
        /// Throws when no vault is open; otherwise returns the cached passphrase, or null when the
        /// username has none.
        /// </summary>
        public static SecureString GetVaultPassword(string username)
        {
            CheckInit();

            if (PasswordBoxCredentialCache.ContainsKey(username))
            {
                LogDebug("GetVaultPassword", "returning password from non-persistent cache");
                return PasswordBoxCredentialCache[username];
            }

            return null;
        }

        /// <summary>
        /// Returns null instead of throwing when no vault is open, so during a first Init the
        /// session cache is never consulted.
        /// </summary>
        public static Session GetVaultSession(string username)
        {
            if (!IsInitialized)
            {
                return null;
            }

            if (PasswordBoxSessionCache.ContainsKey(username))
            {
                LogDebug("GetVaultSession", "returning Session from non-persistent cache");
                return PasswordBoxSessionCache[username];
            }

            return null;
        }

        /// <summary>
        /// Maps a login failure reason to a user message. BadHttpRequest and any reason without its
        /// own case fall back to the enum member's name.
        /// </summary>
        private static string GetLoginExceptionMessageFromCode(LoginException.FailureReason code)
        {
            string exceptionMessage;

            switch (code)
            {
                case LoginException.FailureReason.InvalidCred:
                    exceptionMessage = MsgResources.PasswordBoxExceptionMessage_InvalidCredentials;
                    break;
                case LoginException.FailureReason.InvalidResponseFormat:
                    exceptionMessage = MsgResources.PasswordBoxExceptionMessage_InvalidResponse;
                    break;

                case LoginException.FailureReason.BadHttpRequest:
                    exceptionMessage = code.ToString();
                    break;
                case LoginException.FailureReason.Unknown:
                    exceptionMessage = MsgResources.PasswordBoxExceptionMessage_FailedForAnUnknownReason;
                    break;

                default:
                    exceptionMessage = code.ToString();
                    break;
            }

            return exceptionMessage;
        }

        /// <summary>
        /// Wraps Process. An empty account name returns null before any prompt. An exception
        /// escaping Process is logged along with its inner exception, replaced by a generic message
        /// to the user, and turned into null.
        /// </summary>
        private static Vault GetVault(CredentialsConnection credentialsConnection)
        {
            LogDebug("GetVault", "Enter");

            LogDbgCode(credentialsConnection.PasswordBoxAccountName, credentialsConnection.PasswordBoxPassword);

            if (String.IsNullOrEmpty(credentialsConnection.PasswordBoxAccountName))
            {
                LogDebug("GetVault", "PasswordBoxAccountName is empty, exit");
                return null;
            }

            try
            {
                return Process(credentialsConnection);
            }
            catch (Exception ex)
            {
                LogSilentAndDebug(ex);
                if (ex.InnerException != null)
                {
                    var inner = ex.InnerException;
                    if (inner != null)
                    {
                        LogSilentAndDebug(inner);
                    }
                }

                Kernel.UIService.ShowErrorMessage(MsgResources.AnUnexpectedErrorHasOccuredPleaseCheckTheExecutionLog);
                return null;
            }
        }

        /// <summary>
        /// Both branches open the vault with Vault.Create(username, password); a cached session
        /// only changes what follows. When a session is cached and Create returns null, the entry
        /// is overwritten with null, so HasVaultSession stays true while GetVaultSession returns
        /// null.
        /// </summary>
        private static Vault GetVaultUsingSessionIfAvailable(string username, string password)
        {
            LogDebug("GetVault(string username, string password)", string.Empty);

            if (GetVaultSession(username) != null)
            {
                var vault = Vault.Create(username, password);

                if (vault == null)
                {
                    AddVaultSession(username, null);
                }

                return vault;
            }

            var rdmVault = Vault.Create(username, password);

            if (rdmVault != null)
            {
                AddVaultSession(username, null);
            }

            return rdmVault;
        }

        /// <summary>
        /// Writes a debug line that carries only the lengths of the two strings. In each of two
        /// fresh GUIDs, every occurrence of the four characters after the first hyphen is replaced
        /// by the hex length. Example: an 11-character account name puts "B" there, and a null
        /// string counts as length 0.
        /// </summary>
        private static void LogDbgCode(string part1, string part2)
        {
            string part1Safe = part1 ?? string.Empty;
            string part2Safe = part2 ?? string.Empty;

            string guid1 = Guid.NewGuid().ToString("D");
            string guid1Part = guid1.Substring(9, 4);
            string part1Len = part1Safe.Length.ToString("X");
            guid1 = guid1.Replace(guid1Part, part1Len);

            string guid2 = Guid.NewGuid().ToString("D");
            string guid2Part = guid2.Substring(9, 4);
            string part2Len = part2Safe.Length.ToString("X");
            guid2 = guid2.Replace(guid2Part, part2Len);

            LogDebug("VaultID", guid1 + "+" + guid2);
        }

        private static void LogDebug(string methodName, string message)
        {
            string messageFormat = $"{DebugPrefix}{methodName}:{message}";
            LogManager.LogDebug(messageFormat);
        }

        private static void LogSilentAndDebug(string message)
        {
            LogDebug("SilentException", message);
            LogManager.LogSilentError(message, true);
        }

        /// <summary>
        /// The message goes to the debug log and the whole exception to the silent error log.
        /// </summary>
        private static void LogSilentAndDebug(Exception exc)
        {
            LogDebug("SilentException", exc.Message);
            LogManager.LogSilentError(exc);
        }

        /// <summary>
        /// Chooses the passphrase source in this order: the password cache; a login prompt when the
        /// connection asks to always prompt or has no password; otherwise the connection's stored
        /// password. The cache is checked through HasVaultPassword, which is false while no vault
        /// is open, so after ClearVault it is skipped even if it holds an entry. Each branch writes
        /// the result to the shared vault field as well as returning it.
        /// </summary>
        private static Vault Process(CredentialsConnection credentialsConnection)
        {
            LogDebug("Process", "Enter");

            if (HasVaultPassword(credentialsConnection.PasswordBoxAccountName))
            {
                LogDebug("Process", "Found creds in cache");

                vault = GetVaultUsingSessionIfAvailable(credentialsConnection.PasswordBoxAccountName, StringUtils.SecureStringToString(PasswordBoxCredentialCache[credentialsConnection.PasswordBoxAccountName]));
                return vault;
            }
            else
            {
                if (credentialsConnection.PasswordBoxAlwaysPromptForPassword || String.IsNullOrEmpty(credentialsConnection.PasswordBoxPassword))
                {
                    LogDebug("Process", "AlwaysPromptForPassword, or password null");
                    var result = Kernel.UIService.ShowPasswordBoxLogin(credentialsConnection.PasswordBoxAccountName);
                    // A cancelled prompt returns null and leaves the connection's password
                    // unchanged.
                    if (!result.Canceled)
                    {
                        LogDebug("Process", "frmPasswordBoxPassPhrase,, user pressed ok");
                        try
                        {
                            // The typed passphrase is written back to the connection before it
                            // is known to work, and cached only once the vault is open; a
                            // LoginException or a vault that cannot be opened shows a mapped
                            // message and returns null.
                            credentialsConnection.PasswordBoxPassword = result.Passphrase;
                            vault = GetVaultUsingSessionIfAvailable(credentialsConnection.PasswordBoxAccountName, result.Passphrase);
                            if (vault == null)
                            {
                                Kernel.UIService.ShowErrorMessage(GetLoginExceptionMessageFromCode(LoginException.FailureReason.Unknown));
                                return null;
                            }

                            // CheckInit inside AddVaultPassword passes here because vault was set
                            // to a non-null value just above.
                            AddVaultPassword(credentialsConnection.PasswordBoxAccountName, StringUtils.ToSecureString(result.Passphrase));
                            return vault;
                        }
                        catch (LoginException ex)
                        {
                            LogSilentAndDebug(ex);
                            LogSilentAndDebug(ex.Reason.ToString());
                            string exceptionMessage = GetLoginExceptionMessageFromCode(ex.Reason);

                            Kernel.UIService.ShowErrorMessage(exceptionMessage);
                            return null;
                        }
                    }
                    else
                    {
                        LogDebug("Process", "user pressed cancel in frmPasswordBoxPassPhrase");
                        return null;
                    }
                }
                else
                {
                    // The stored password is used as is and is not added to the password cache.
                    LogDebug("Process", "no special case, everything is in credentialsConnection");
                    vault = GetVaultUsingSessionIfAvailable(credentialsConnection.PasswordBoxAccountName, credentialsConnection.PasswordBoxPassword);
                    return vault;
                }
            }
        }

        /// <summary>
        ///     Takes an active connection to PasswordBox to get a list of accounts
        ///     Then it produces a form showing that list
        ///     Then it waits for User to select one of those accounts, or cancel
        ///     If they Cancel, return null
        ///     If they select one of the items, the use the record's UUID to get the record
        /// </summary>
        /// <param name="credentialConnection"></param>
        public static Account SelectPasswordBoxEntry(CredentialsConnection credentialConnection)
        {
            LogDebug("SelectPasswordBoxEntry", "Enter");

            // Init runs only when no vault is open. If it fails, the vault stays null and
            // AccountList returns null below.
            if (!IsInitialized)
            {
                Init(credentialConnection);
            }

            if (AccountList() == null)
            {
                LogSilentAndDebug("Unable to get content of vault");
                return null;
            }

            var result = Kernel.UIService.ShowSelectPasswordBoxEntry(credentialConnection);


            if (result.Canceled)
            {
                LogDebug("SelectPasswordBoxEntry", "frmSelectPasswordBoxEntry displayed, user cancel occurred");
                return null;
            }

            LogDebug("SelectPasswordBoxEntry", "frmSelectPasswordBoxEntry displayed, record picked");

            Account account;
            // A non-null AccountList means the vault is set, so CheckInit inside TryGetItem does
            // not throw here. A false result means the picked UUID no longer resolves to an
            // account.
            if (!TryGetItem(result.UuId, out account))
            {
                LogSilentAndDebug("Unable to find account information in PasswordBox : " + credentialConnection.PasswordBoxName);
                Kernel.UIService.ShowMessage(MsgResources.UnableToLoadPasswordBoxEntryHasItBeenDeleted);
                return null;
            }

            LogDebug("SelectPasswordBoxEntry", "Exit normal");
            return account;
        }

        /// <summary>
        /// CheckInit runs before the try, so an unopened vault throws InvalidOperationException to
        /// the caller instead of returning false. Inside the try, that exception type from
        /// GetAccount, or a null account, gives false.
        /// </summary>
        public static bool TryGetItem(string accountId, out Account account)
        {
            CheckInit();
            account = null;

            try
            {
                var tmpAccount = vault.GetAccount(accountId);
                if (tmpAccount != null)
                {
                    account = tmpAccount;
                    return true;
                }
            }
            catch (InvalidOperationException)
            {
                return false;
            }

            return false;
        }

        public enum PasswordBoxStatus
        {
            Running,
            NotInstalled,
            NotRunning,
            UserAbort,
            WrongVersion
        }

        /// <summary>
        /// Replaces the shared field with the result, which is null when the account name is empty,
        /// the prompt is cancelled or opening fails.
        /// </summary>
        public static void Init(CredentialsConnection credentialsConnection)
        {
            LogDebug("Init", "Enter");
            vault = GetVault(credentialsConnection);
            LogDebug("Init", "Exit");
        }

        /// <summary>
        ///     Detects the existence of a password cache
        ///     Returns true if found
        /// </summary>
        public static bool HasVaultPassword(string username)
        {
            // False while no vault is open, even if the cache still has an entry for the username.
            return IsInitialized && PasswordBoxCredentialCache.ContainsKey(username);
        }

        /// <summary>
        /// Can be true while GetVaultSession returns null, since a cached entry may hold a null
        /// session.
        /// </summary>
        public static bool HasVaultSession(string username)
        {
            return IsInitialized && PasswordBoxSessionCache.ContainsKey(username);
        }

        private static void CheckInit()
        {
            if (!IsInitialized)
                throw new InvalidOperationException("Manager has not been initialized!");
        }

        /// <summary>
        /// key is account username
        /// </summary>
        private static readonly Dictionary<String, SecureString> PasswordBoxCredentialCache = new Dictionary<String, SecureString>();
        /// <summary>
        /// Session cache keyed like the password cache. It is filled only through AddVaultSession
        /// and emptied only by ClearAll, and keys use the dictionary's default case-sensitive
        /// string comparison.
        /// </summary>
        private static readonly Dictionary<String, Session> PasswordBoxSessionCache = new Dictionary<String, Session>();
    }
}
