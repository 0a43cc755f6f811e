// Stand-in for outside password-manager client libraries that are not to be had here. The core's
// service contracts (IOnePasswordService, IZohoVaultService) name these types; nothing in the
// program calls them, so each one is only its name.
namespace PasswordManagerAccess.OnePassword
{
    public class Vault
    {
    }
}

namespace PasswordManagerAccess.ZohoVault
{
    public class Account
    {
    }
}

namespace OnePasswordManagement
{
    public class Keychain
    {
    }

    public class KeychainItem
    {
    }

    public class OnePasswordWebEndpoint
    {
    }
}
