/*
 * Settings pages for wallet data entries that hold a single value. The abstract page shows one
 * entry and, on Save, hands its text to the setter delegate supplied by its subclass. Each
 * subclass passes its label, the current value, and a lambda that writes the same DataEntry field
 * back.
 */
using System;
using Client.Helpers;
using Client.Interfaces;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Properties;

namespace Client.Views.Connections.DataEntrySettings
{
	/// <summary>
	/// Page of a wallet data entry: its one number.
	/// </summary>
	public abstract class WalletDataEntrySettingsView : SettingsGrid, ISettingPage
	{
		private readonly Gtk.Entry txtValue;
		private readonly Action<string> save;

		protected WalletDataEntrySettingsView(Connection connection, string label, string value, Action<string> save) : base(connection)
		{
			// Added with true, as the password rows of the other pages are.
			this.txtValue = this.AddEntry(label, value, true);
			this.save = save;
			this.ShowAll();
		}

		/// <summary>
		/// No name or folder is edited here; the text is stored as typed and the page always
		/// accepts it.
		/// </summary>
		public bool Save()
		{
			this.save(this.txtValue.Text);
			return true;
		}
	}

	[EditorForTypeDescriptor(typeof(DataEntryDriverLicenseConnectionTypeDescriptor))]
	public class DriverLicenseSettingsView : WalletDataEntrySettingsView
	{
		public DriverLicenseSettingsView(Connection connection)
			: base(connection, UIResources.lblDriverLicense, connection.DataEntry.WalletDriverLicense, value => connection.DataEntry.WalletDriverLicense = value)
		{
		}
	}

	[EditorForTypeDescriptor(typeof(DataEntryMembershipConnectionTypeDescriptor))]
	public class MembershipSettingsView : WalletDataEntrySettingsView
	{
		public MembershipSettingsView(Connection connection)
			: base(connection, UIResources.lblMembershipNumber, connection.DataEntry.WalletMembership, value => connection.DataEntry.WalletMembership = value)
		{
		}
	}

	[EditorForTypeDescriptor(typeof(DataEntrySocialSecurityNumberConnectionTypeDescriptor))]
	public class SocialSecurityNumberSettingsView : WalletDataEntrySettingsView
	{
		public SocialSecurityNumberSettingsView(Connection connection)
			: base(connection, UIResources.lblSocialSecurityNumber, connection.DataEntry.WalletSocialSecurityNumber, value => connection.DataEntry.WalletSocialSecurityNumber = value)
		{
		}
	}
}
