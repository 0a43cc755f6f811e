/*
 * Edits the default password-generator mode through five spin buttons: minimum length and minimum
 * counts of lowercase, uppercase, numeric and symbol characters. Saving copies each value into the
 * flat configuration fields and into the Complexity object, then derives the include flags from
 * them. Loading reads only the flat fields.
 */
using Client.Helpers;
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Business;
using Gtk;

namespace Client.Views.PasswordGenerator
{
    public class PasswordGeneratorDefaultView : PasswordGeneratorModeView
    {
        [Builder.ObjectAttribute] private readonly SpinButton spinMinimumLength;
        [Builder.ObjectAttribute] private readonly SpinButton spinMinimumLowercase;
        [Builder.ObjectAttribute] private readonly SpinButton spinMinimumUppercase;
        [Builder.ObjectAttribute] private readonly SpinButton spinMinimumNumeric;
        [Builder.ObjectAttribute] private readonly SpinButton spinMinimumSymbol;

        public PasswordGeneratorDefaultView(PasswordConfiguration passwordConfiguration) : this(passwordConfiguration, BuilderHelper.CreateBuilder("Views.PasswordGenerator.PasswordGeneratorDefaultView"))
        {
        }

        private PasswordGeneratorDefaultView(PasswordConfiguration passwordConfiguration, Builder builder) : base(builder.GetRawOwnedObject(nameof(PasswordGeneratorDefaultView)))
        {
            builder.Autoconnect(this);
            BuilderHelper.Translate(this);
        }

        public override void SaveToPasswordConfiguration(PasswordConfiguration newConfiguration)
        {
            // A configuration without Complexity gets a new one, so the chained assignments below
            // have a target.
            if (newConfiguration.Complexity == null)
            {
                newConfiguration.Complexity = new PasswordComplexity();
            }

            // Each chained assignment stores the same spin value twice; a length of 16, for
            // example, sets both Length and Complexity.MinimumLengthCount to 16.
            newConfiguration.Length = newConfiguration.Complexity.MinimumLengthCount = spinMinimumLength.ValueAsInt;
            newConfiguration.LowerCaseMin = newConfiguration.Complexity.MinimumLowerCaseCount = spinMinimumLowercase.ValueAsInt;
            newConfiguration.UpperCaseMin = newConfiguration.Complexity.MinimumUpperCaseCount = spinMinimumUppercase.ValueAsInt;
            newConfiguration.DigitsMin = newConfiguration.Complexity.MinimumNumericCount = spinMinimumNumeric.ValueAsInt;
            newConfiguration.SpecialCharMin = newConfiguration.Complexity.MinimumSymbolCount = spinMinimumSymbol.ValueAsInt;

            // A character class is included only when its minimum is above zero: a symbol minimum
            // of 0 clears IncludeSpecialChar, while 2 sets it.
            newConfiguration.IncludeLowerCase = spinMinimumLowercase.ValueAsInt > 0;
            newConfiguration.IncludeUpperCase = spinMinimumUppercase.ValueAsInt > 0;
            newConfiguration.IncludeDigits = spinMinimumNumeric.ValueAsInt > 0;
            newConfiguration.IncludeSpecialChar = spinMinimumSymbol.ValueAsInt > 0;

            newConfiguration.Mode = PasswordGeneratorMode.Default;
        }

        public override void LoadPasswordConfigurationIntoView(PasswordConfiguration passwordConfiguration)
        {
            // Only the flat fields are read here; Complexity is not consulted when the view is
            // filled.
            spinMinimumLowercase.Value = passwordConfiguration.LowerCaseMin;
            spinMinimumUppercase.Value = passwordConfiguration.UpperCaseMin;
            spinMinimumNumeric.Value = passwordConfiguration.DigitsMin;
            spinMinimumSymbol.Value = passwordConfiguration.SpecialCharMin;
            spinMinimumLength.Value = passwordConfiguration.Length;
        }
    }
}
