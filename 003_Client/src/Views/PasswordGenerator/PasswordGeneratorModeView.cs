/*
 * Base for the password-generator mode panels: each wraps a builder-created Grid handle and copies
 * its settings to and from a PasswordConfiguration.
 */
using System;
using System.Runtime.CompilerServices;
using Daldevel.RemoteDesktopManager.Business;
using Gtk;

namespace Client.Views.PasswordGenerator
{
    public abstract class PasswordGeneratorModeView : Grid
    {
        public abstract void SaveToPasswordConfiguration(PasswordConfiguration newConfiguration);

        public abstract void LoadPasswordConfigurationIntoView(PasswordConfiguration passwordConfiguration);

        protected PasswordGeneratorModeView(IntPtr handle) : base(handle)
        {
        }
    }
}
