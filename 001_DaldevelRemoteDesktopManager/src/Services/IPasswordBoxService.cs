/*
 * Defines the PasswordBox vault service. Init configures it from a credentials connection, and
 * IsInitialized, AccountList, SelectPasswordBoxEntry and TryGetItem then serve account lookups.
 */
using System.Collections.Generic;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.PasswordBoxManagement;

namespace Daldevel.RemoteDesktopManager.Services
{
   public interface IPasswordBoxService : IService
   {
        bool IsInitialized { get; }

        IEnumerable<Account> AccountList();

        void Init(CredentialsConnection credentialsConnection);

        Account SelectPasswordBoxEntry(CredentialsConnection credentialConnection);

        bool TryGetItem(string accountId, out Account account);
   }
}
