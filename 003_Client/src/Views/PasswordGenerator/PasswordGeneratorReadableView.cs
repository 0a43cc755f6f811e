/*
 * Edits the readable password-generator mode through three spin buttons for syllables, numerics
 * and symbols, copying them to and from the matching configuration fields.
 */
using Client.Helpers;
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Business;
using Gtk;

namespace Client.Views.PasswordGenerator
{
    public class PasswordGeneratorReadableView : PasswordGeneratorModeView
    {
        [Builder.ObjectAttribute] private readonly SpinButton spinSyllables;
        [Builder.ObjectAttribute] private readonly SpinButton spinNumeric;
        [Builder.ObjectAttribute] private readonly SpinButton spinSymbols;

        public PasswordGeneratorReadableView(PasswordConfiguration passwordConfiguration) : this(passwordConfiguration, BuilderHelper.CreateBuilder("Views.PasswordGenerator.PasswordGeneratorReadableView"))
        {
        }

        private PasswordGeneratorReadableView(PasswordConfiguration passwordConfiguration, Builder builder) : base(builder.GetRawOwnedObject(nameof(PasswordGeneratorReadableView)))
        {
            builder.Autoconnect(this);
            BuilderHelper.Translate(this);
        }

        public override void SaveToPasswordConfiguration(PasswordConfiguration newConfiguration)
        {
            // Spin values are read as integers, and Mode is set to Readable so the saved
            // configuration names this mode.
            newConfiguration.Syllables = spinSyllables.ValueAsInt;
            newConfiguration.Numerics = spinNumeric.ValueAsInt;
            newConfiguration.Symbols = spinSymbols.ValueAsInt;
            newConfiguration.Mode = PasswordGeneratorMode.Readable;
        }

        public override void LoadPasswordConfigurationIntoView(PasswordConfiguration passwordConfiguration)
        {
            // GTK clamps a value outside a spin button's adjustment range, so a stored count
            // beyond that range shows as the nearest limit.
            spinSyllables.Value = passwordConfiguration.Syllables;
            spinNumeric.Value = passwordConfiguration.Numerics;
            spinSymbols.Value = passwordConfiguration.Symbols;
        }
    }
}
