/*
 * Static pass-through to Kernel.RegistrationService for the edition, readiness and subscription
 * state and for showing the registration dialogs. No state is held here, and each call reads the
 * service anew.
 */
namespace Daldevel.RemoteDesktopManager.Managers
{
    /// <summary>
    /// Static access to the registration state; the body is RegistrationService.
    /// </summary>
    public static class RegistrationManager
    {
        public static bool IsReady => Kernel.RegistrationService.IsReady;

        public static bool IsEnterpriseEdition => Kernel.RegistrationService.IsEnterpriseEdition;

        public static bool SubscriptionExpired => Kernel.RegistrationService.SubscriptionExpired;

        public static bool ShowRegisterFree() => Kernel.RegistrationService.ShowRegisterFree();

        /// <summary>
        /// closeOnCancel is passed on unchanged, and the answer comes straight from the service.
        /// </summary>
        public static bool ShowRegisterEnterprise(bool closeOnCancel) => Kernel.RegistrationService.ShowRegisterEnterprise(closeOnCancel);
    }
}
