/*
 * Edits the pronounceable password-generator mode: length, case mode, digits, a more-pronounceable
 * flag and extra characters to include. The case-mode combo is filled when a configuration is
 * loaded. When saving, SelectedCaseMode reads the enum back from the active row.
 */
using Client.Helpers;
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Business;
using Gtk;

namespace Client.Views.PasswordGenerator
{
    public class PasswordGeneratorPronounceableView : PasswordGeneratorModeView
    {
        [Builder.ObjectAttribute] private readonly SpinButton spinPasswordLength;
        [Builder.ObjectAttribute] private readonly ComboBox cbCaseMode;
        [Builder.ObjectAttribute] private readonly CheckButton chkDigits;
        [Builder.ObjectAttribute] private readonly CheckButton chkMorePronounceable;
        [Builder.ObjectAttribute] private readonly Entry txtIncludeChars;
        [Builder.ObjectAttribute] private readonly ListStore caseModeStore;

        public PasswordGeneratorPronounceableView(PasswordConfiguration passwordConfiguration) : this(passwordConfiguration, BuilderHelper.CreateBuilder("Views.PasswordGenerator.PasswordGeneratorPronounceableView"))
        {
        }

        private PasswordGeneratorPronounceableView(PasswordConfiguration passwordConfiguration, Builder builder) : base(builder.GetRawOwnedObject(nameof(PasswordGeneratorPronounceableView)))
        {
            builder.Autoconnect(this);
            BuilderHelper.Translate(this);
        }

        /// <summary>
        /// Column 1 of caseModeStore holds the enum value and column 0 its localized text; with no
        /// active row, Lowercase is returned.
        /// </summary>
        private PronounceableCaseMode SelectedCaseMode
        {
            get
            {
                TreeIter iter;
                if (cbCaseMode.GetActiveIter(out iter))
                {
                    return (PronounceableCaseMode)caseModeStore.GetValue(iter, 1);
                }

                return PronounceableCaseMode.Lowercase;
            }
        }

        public override void SaveToPasswordConfiguration(PasswordConfiguration newConfiguration)
        {
            // Length is the same configuration field that the default mode writes its minimum
            // length to.
            newConfiguration.Length = spinPasswordLength.ValueAsInt;
            newConfiguration.PronounceableCaseMode = SelectedCaseMode;
            newConfiguration.IncludeDigits = chkDigits.Active;
            newConfiguration.MorePronounceable = chkMorePronounceable.Active;
            newConfiguration.CustomCharacters = txtIncludeChars.Text;
            newConfiguration.Mode = PasswordGeneratorMode.Pronounceable;
        }

        public override void LoadPasswordConfigurationIntoView(PasswordConfiguration passwordConfiguration)
        {
            // One row is appended per localized case-mode value, and the row whose mode equals the
            // configuration's becomes active, so the saved mode shows as selected.
            EnumHelper.EachLocalizedValue<PronounceableCaseMode>((mode, value) =>
            {
                TreeIter iter = caseModeStore.AppendValues(value, mode);
                if (mode == passwordConfiguration.PronounceableCaseMode)
                {
                    cbCaseMode.SetActiveIter(iter);
                }
            }, null);

            spinPasswordLength.Value = passwordConfiguration.Length;
            // IncludeDigits is shared with the default mode, which derives it from its numeric
            // minimum instead of a check box.
            chkDigits.Active = passwordConfiguration.IncludeDigits;
            chkMorePronounceable.Active = passwordConfiguration.MorePronounceable;
            txtIncludeChars.Text = passwordConfiguration.CustomCharacters;
        }
    }
}
