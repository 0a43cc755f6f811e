/*
 * Edits the pattern password-generator mode: a combo with a text entry holds the pattern and is
 * fed with recently used patterns from the options, next to a shuffle check box. Saving takes the
 * entry text, so a typed pattern that is not in the list is kept. The info button opens the
 * pattern help window.
 */
using Client.Helpers;
using System;
using Client.Windows.PasswordGenerator;
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Managers;
using Gtk;

namespace Client.Views.PasswordGenerator
{
    public class PasswordGeneratorPatternView : PasswordGeneratorModeView
    {
        [Builder.ObjectAttribute] private readonly ComboBox cbPattern;
        [Builder.ObjectAttribute] private readonly Entry txtPattern;
        [Builder.ObjectAttribute] private readonly ListStore patternStore;
        [Builder.ObjectAttribute] private readonly CheckButton chkShuffleCharacters;
        [Builder.ObjectAttribute] private readonly Button butPatternInfo;
        [Builder.ObjectAttribute] private readonly Image imgPatternInfo;

        public PasswordGeneratorPatternView(PasswordConfiguration passwordConfiguration) : this(passwordConfiguration, BuilderHelper.CreateBuilder("Views.PasswordGenerator.PasswordGeneratorPatternView"))
        {
        }

        private PasswordGeneratorPatternView(PasswordConfiguration passwordConfiguration, Builder builder) : base(builder.GetRawOwnedObject(nameof(PasswordGeneratorPatternView)))
        {
            builder.Autoconnect(this);
            BuilderHelper.Translate(this);
            // The info image is set in code, and the recent patterns are loaded once at
            // construction.
            imgPatternInfo.Pixbuf = ImageResources.RibbonInformationSmall;
            LoadMruPatterns();
        }

        public void LoadMruPatterns()
        {
            // The store is cleared first so repeated calls do not duplicate entries; each pattern
            // becomes one single-column row.
            patternStore.Clear();
            if (OptionManager.Options.PasswordGenerator.MRUPatternArray.Length != 0)
            {
                foreach (var p in OptionManager.Options.PasswordGenerator.MRUPatternArray)
                {
                    patternStore.AppendValues(p);
                }
            }
        }

        public override void SaveToPasswordConfiguration(PasswordConfiguration newConfiguration)
        {
            newConfiguration.Pattern = cbPattern.Entry.Text;
            newConfiguration.PatternShuffleCharacters = chkShuffleCharacters.Active;
            newConfiguration.Mode = PasswordGeneratorMode.Pattern;
        }

        public override void LoadPasswordConfigurationIntoView(PasswordConfiguration passwordConfiguration)
        {
            // Only the entry text is set; no list row is selected for the pattern.
            cbPattern.Entry.Text = passwordConfiguration.Pattern;
            chkShuffleCharacters.Active = passwordConfiguration.PatternShuffleCharacters;
        }

        private void OnPatternInfo(object sender, EventArgs args)
        {
            new PatternHelpWindow().Run();
        }
    }
}
