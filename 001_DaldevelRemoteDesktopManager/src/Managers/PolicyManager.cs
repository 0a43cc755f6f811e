namespace Daldevel.RemoteDesktopManager.Managers
{
    /// <summary>
    /// Policies an administrator sets on a data source; a local source sets none.
    /// </summary>
    public static class PolicyManager
    {
        public static Policy Policy { get; } = new Policy();
    }

    public class Policy
    {
        public bool DisableOpenWithParameters { get; set; }

        public bool OnlyAllowCredentialsInPrivateVault { get; set; }

        public bool DisableImportInPrivateVault { get; set; }
    }
}
