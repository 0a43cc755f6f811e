/*
 * Zoho Vault service contract over PasswordManagerAccess.ZohoVault: InitializeVault takes a user
 * name, password and passphrase and returns a bool, and accounts are fetched by id or all at once.
 */
using PasswordManagerAccess.ZohoVault;

using System.Windows.Forms;

using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Business.Entities;

using Daldevel.RemoteDesktopManager.Settings;

namespace Daldevel.RemoteDesktopManager.Services
{
    public interface IZohoVaultService : IService
    {
        PasswordManagerAccess.ZohoVault.Account GetAccount(string id);

        PasswordManagerAccess.ZohoVault.Account[] GetAccounts();

        bool InitializeVault(string username, string password, string passphrase);
    }
}
