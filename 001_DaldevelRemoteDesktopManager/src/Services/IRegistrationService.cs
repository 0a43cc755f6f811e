/*
 * Reports licence state: edition, trial, beta, subscription and expiry details. It also runs
 * registration actions such as buying, requesting a trial and showing registration prompts. Serial
 * and IsFreeEdition have setters. CheckRegistration returns a RegistrationError, and
 * IsValidLicense tests any serial string.
 */
using System;

namespace Daldevel.RemoteDesktopManager.Services
{
    public interface IRegistrationService : IService
    {
        string CurrentEditionLabel { get; }
        
        string EnterpriseLabel { get; }

        int FreeRegistrationDaysLeft { get; }

        bool IsBeta { get; }

        bool IsEnterpriseEdition { get; }

        bool IsFreeEdition { get; set; }

        bool IsReady { get; }

        bool IsRegisteredFree { get; }

        bool IsRegisteredJump { get; }

        bool IsTrial { get; }

        bool IsTrialExpired { get; }

        string Serial { get; set; }

        bool SubscriptionExpired { get; }

        int TrialRemainingDays { get; }
        
        DateTime? UpgradeExpiration { get; }

        void Buy();

        bool CanUpdate();

        RegistrationError CheckRegistration();

        string GetEditionLabel(ApplicationEdition edition);

        DateTime? GetExpirationDateFromSerial(string registrationSerial);

        string GetExpirationLabel();

        /// <summary>
        /// This overload takes the date and the subscription flag explicitly; the parameterless
        /// overload takes neither.
        /// </summary>
        string GetExpirationLabel(DateTime? date, bool isSubscription);

        string GetTrialRemainingDaysLabel();

        bool IsValidLicense(string serial);

        void RequestTrial();

        void ShowFreeUpgradePeriodOver();

        /// <summary>
        /// closeOnCancel must always be passed, while focusJump defaults to false.
        /// </summary>
        bool ShowRegisterEnterprise(bool closeOnCancel, bool focusJump = false);

        bool ShowRegisterFree();
                
        bool ValidateEnterprise();
    }
}
