/*
 * Describes the driver license wallet data entry: its clipboard action, HTML, XML and CSV export
 * of WalletDriverLicense, and its category and search keywords. The constructor registers the
 * clipboard action, with OnClipboardDriverLicenseExecute doing the copy and
 * OnClipboardDriverLicenseIsEnabled deciding when the action is available.
 */
using Daldevel.RemoteDesktopManager.Business;
using static Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using System.Text;

namespace Daldevel.RemoteDesktopManager.Business
{
	public class DataEntryDriverLicenseConnectionTypeDescriptor : DataEntryConnectionTypeDescriptor
	{
		public DataEntryDriverLicenseConnectionTypeDescriptor() : base(BusinessResources.DataEntryConnectionType_DriverLicense, DataEntryConnectionType.DriverLicense, Daldevel.RemoteDesktopManager.Managers.SvgNames.DriverLicense)
		{
			this.ClipboardCustomActionList.Add(new ConnectionCustomAction(Daldevel.RemoteDesktopManager.Properties.UIResources.butDriverLicense, Managers.SvgNames.DriverLicense, OnClipboardDriverLicenseExecute, OnClipboardDriverLicenseIsEnabled));
		}

		public override Daldevel.RemoteDesktopManager.DataEntryCategory Category => DataEntryCategory.General;

		public override string[] Keywords => new string[] { "CAR", "WALLET" };

		public override string ExportToHtml(Connection connection, Business.HtmlExportParameters parameters)
		{
			// A null parameters object yields an empty string, so no HTML block is written for the
			// entry.
			if (parameters == null)
			{
				return string.Empty;
			}

			var sb = new StringBuilder();
			HtmlExportService.WriteItemContentStart(this.HtmlStyleName, sb);

			HtmlExportService.WriteRowPassword("DriverLicense", UIResources.lblDriverLicense, connection.DataEntry.WalletDriverLicense, parameters, sb);

			HtmlExportService.WriteItemContentEnd(sb);

			return sb.ToString();
		}

		public override string ExportToXml(Connection connection)
		{
			StringBuilder sb = new StringBuilder();

			// The value is wrapped in a Wallet element, and GetXmlNode builds the DriverLicense
			// node inside it.
			sb.AppendLine("<Wallet>");
			sb.AppendLine(ExportXmlManager.GetXmlNode("DriverLicense", connection.DataEntry.WalletDriverLicense));
			sb.AppendLine("</Wallet>");

			return sb.ToString();
		}

		/// <summary>
		/// Columns and values are matched by index, so GetCsvValues must put WalletDriverLicense in
		/// the same single position.
		/// </summary>
		public override string[] GetCsvColumns(Connection connection)
		{
			return new string[] {"WalletDriverLicense" };
		}

		public override string[] GetCsvValues(Connection connection)
		{
			return new string[] { connection.DataEntry.WalletDriverLicense };
		}

		private bool OnClipboardDriverLicenseExecute(object sender, Connection connection)
		{
			return DataEntryConnectionTypeDescriptor.CopyToClipboardCustomData(sender, connection, connection.DataEntry.WalletDriverLicense);
		}

		private bool OnClipboardDriverLicenseIsEnabled(object sender, Connection connection)
		{
			// The action is enabled only when the data entry has data for this type and subtype
			// and the license number is not empty.
			if (connection.DataEntry.Find(this.ConnectionType, this.SubType) == null)
			{
				return false;
			}

			return !string.IsNullOrEmpty(connection.DataEntry.WalletDriverLicense);
		}
	}
}
