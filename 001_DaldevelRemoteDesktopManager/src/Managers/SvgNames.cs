namespace Daldevel.RemoteDesktopManager.Managers
{
    /// <summary>
    /// Names of the icons of the kinds of entry.
    /// </summary>
    public static class SvgNames
    {
        public const string DriverLicense = "DriverLicense";
        public const string Membership = "Membership";
        public const string PrivateKey = "PrivateKey";
        public const string SocialNumber = "SocialNumber";
        public const string WindowsCredentialManager = "WindowsCredentialManager";
    }
}
