/*
 * Tracks the serial and edition in memory and keeps the serial as plain text in Registration.txt.
 * The constructor reads any stored serial but always starts as the free edition; only Register
 * changes the edition. Every validity check calls the delegate given at construction, so
 * CheckRegistration, ValidateEnterprise and Register each query it again. No date is read from a
 * serial, so UpgradeExpiration is always null, SubscriptionExpired is always false and the
 * expiration label is empty.
 */
using System;
using System.IO;
using Daldevel.RemoteDesktopManager.Managers;

namespace Daldevel.RemoteDesktopManager.Services.Local
{
    /// <summary>
    /// Registration state of this copy, derived from the serial stored in the user's
    /// configuration folder. A serial is stored only once the licence server has accepted it;
    /// without one the copy is an unregistered free edition with no subscription.
    /// </summary>
    public class RegistrationService : IRegistrationService
    {
        private readonly Func<string, bool> validate;

        /// <param name="validate">Asks the licence server whether a serial is valid.</param>
        public RegistrationService(Func<string, bool> validate)
        {
            this.validate = validate;
            // Trimmed, so a trailing newline in the file does not become part of the serial. The
            // value is not validated here.
            this.Serial = File.Exists(SerialFileName) ? File.ReadAllText(SerialFileName).Trim() : null;
            this.IsFreeEdition = true;
        }

        public static string SerialFileName => Path.Combine(OptionService.ConfigurationFolder, "Registration.txt");

        public string Serial { get; set; }

        public bool IsFreeEdition { get; set; }

        public bool IsReady => true;

        /// <summary>
        /// These two depend on the edition flag and on a serial being present. An empty serial
        /// makes both false, whatever the flag.
        /// </summary>
        public bool IsRegisteredFree => this.IsFreeEdition && !string.IsNullOrEmpty(this.Serial);

        public bool IsEnterpriseEdition => !this.IsFreeEdition && !string.IsNullOrEmpty(this.Serial);

        public bool IsRegisteredJump => false;

        public bool IsBeta => false;

        public bool IsTrial => false;

        public bool IsTrialExpired => false;

        public int TrialRemainingDays => 0;

        public int FreeRegistrationDaysLeft => 0;

        public bool SubscriptionExpired => this.UpgradeExpiration.HasValue && this.UpgradeExpiration.Value < DateTime.Today;

        public DateTime? UpgradeExpiration => this.GetExpirationDateFromSerial(this.Serial);

        public string CurrentEditionLabel => this.GetEditionLabel(this.IsFreeEdition ? ApplicationEdition.Free : ApplicationEdition.Enterprise);

        public string EnterpriseLabel => this.GetEditionLabel(ApplicationEdition.Enterprise);

        public void Buy() => TrackingManager.OpenUrl(UrlConsts.RDM_BUY);

        public bool CanUpdate() => true;

        /// <summary>
        /// Three outcomes. No serial gives NotRegistered, and a serial the validator accepts gives
        /// None. A refused serial is dropped from memory and gives InvalidSerial.
        /// </summary>
        public RegistrationError CheckRegistration()
        {
            if (string.IsNullOrEmpty(this.Serial))
            {
                return RegistrationError.NotRegistered;
            }
            if (this.IsValidLicense(this.Serial))
            {
                return RegistrationError.None;
            }
            this.Serial = null;
            return RegistrationError.InvalidSerial;
        }

        public string GetEditionLabel(ApplicationEdition edition) => edition == ApplicationEdition.Free ? "Free" : "Enterprise";

        /// <summary>
        /// The serials hold no date that this copy can read.
        /// </summary>
        public DateTime? GetExpirationDateFromSerial(string registrationSerial) => null;

        public string GetExpirationLabel() => this.GetExpirationLabel(this.UpgradeExpiration, false);

        public string GetExpirationLabel(DateTime? date, bool isSubscription) => date.HasValue ? date.Value.ToShortDateString() : string.Empty;

        public string GetTrialRemainingDaysLabel() => string.Empty;

        /// <summary>
        /// Blank or whitespace serials are refused without calling the validator. Others are
        /// trimmed first, so " ABC " and "ABC" are checked alike.
        /// </summary>
        public bool IsValidLicense(string serial) => !string.IsNullOrWhiteSpace(serial) && this.validate(serial.Trim());

        public void RequestTrial()
        {
            // No trial is offered; the same refusal message as for a rejected serial is shown.
            Kernel.UIService.ShowErrorMessage(Properties.MsgResources.TheLicenceServerRefusedThisSerial);
        }

        public void ShowFreeUpgradePeriodOver()
        {
        }

        public bool ShowRegisterEnterprise(bool closeOnCancel, bool focusJump = false) => this.Register(true);

        public bool ShowRegisterFree() => this.Register(false);

        /// <summary>
        /// Requires the enterprise edition and a serial, then asks the validator again rather than
        /// relying on an earlier check.
        /// </summary>
        public bool ValidateEnterprise() => this.IsEnterpriseEdition && this.IsValidLicense(this.Serial);

        /// <summary>
        /// Asks for a serial until one is valid or the user cancels; stores the valid one.
        /// </summary>
        private bool Register(bool enterprise)
        {
            while (true)
            {
                // The dialog answers null on cancel, which ends the loop with false.
                string serial = Kernel.UIService.ShowRegister(enterprise);
                if (serial == null)
                {
                    return false;
                }
                if (this.IsValidLicense(serial))
                {
                    // The serial is stored trimmed and the edition is set from the dialog that was
                    // used. The serial is written to the file so the next start finds it; the
                    // edition is not written.
                    this.Serial = serial.Trim();
                    this.IsFreeEdition = !enterprise;
                    Directory.CreateDirectory(OptionService.ConfigurationFolder);
                    File.WriteAllText(SerialFileName, this.Serial);
                    return true;
                }
                // A refused serial shows the error, and the loop opens the dialog again.
                Kernel.UIService.ShowErrorMessage(Properties.MsgResources.TheLicenceServerRefusedThisSerial);
            }
        }
    }
}
