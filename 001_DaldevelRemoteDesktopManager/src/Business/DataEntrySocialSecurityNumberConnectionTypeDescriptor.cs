/*
 * Describes the social security number wallet entry. It files the entry under the personal
 * category with the SSN and WALLET keywords and writes its single value,
 * WalletSocialSecurityNumber, into HTML, XML and CSV output. The constructor registers one
 * clipboard action in ClipboardCustomActionList, and its execute and enabled delegates point at
 * the two private handlers below. The CSV column list and value list each hold one element and
 * must keep the same order.
 */
using static Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using RemoteDesktopManager.AddOn;
using System.Text;
using System.Windows.Forms;

namespace Daldevel.RemoteDesktopManager.Business
{
    public class DataEntrySocialSecurityNumberConnectionTypeDescriptor : DataEntryConnectionTypeDescriptor
    {
        public override DataEntryCategory Category
        {
            get { return DataEntryCategory.Personal; }
        }

        public override string[] Keywords
        {
            get { return new string[] { "SSN", "WALLET" }; }
        }

        public DataEntrySocialSecurityNumberConnectionTypeDescriptor()
            : base(BusinessResources.DataEntryConnectionType_SocialSecurityNumber, DataEntryConnectionType.SocialSecurityNumber, SvgNames.SocialNumber)
        {
            // Both delegates capture this instance, so the enabled test compares the entry against
            // this descriptor's ConnectionType and SubType.
            ClipboardCustomActionList.Add(new ConnectionCustomAction(UIResources.butSocialSecurityNumber, SvgNames.SocialNumber, new ConnectionCustomAction.ExecuteActionHandler(OnClipboardSocialSecurityNumberExecute), new ConnectionCustomAction.IsEnabledActionHandler(OnClipboardSocialSecurityNumberIsEnabled)));
        }

        public override string ExportToHtml(Connection connection, HtmlExportParameters parameters)
        {
            // With no export parameters, nothing is written and an empty string comes back.
            if (parameters == null) { return string.Empty; }
            var sb = new StringBuilder();

            HtmlExportService.WriteItemContentStart(HtmlStyleName, sb);
            HtmlExportService.WriteRowPassword("SocialSecurityNumber", UIResources.lblSocialSecurityNumber, connection.DataEntry.WalletSocialSecurityNumber, parameters, sb, true, true, false);
            HtmlExportService.WriteItemContentEnd(sb);
            return sb.ToString();
        }

        public override string ExportToXml(Connection connection)
        {
            var sb = new StringBuilder();

            sb.AppendLine("<Wallet>");
            // The number is written as a single element inside a Wallet wrapper.
            sb.AppendLine(ExportXmlManager.GetXmlNode("SocialSecurityNumber", connection.DataEntry.WalletSocialSecurityNumber));
            sb.AppendLine("</Wallet>");

            return sb.ToString();
        }

        public override string[] GetCsvColumns(Connection connection)
        {
            return new[]
            {
                "WalletSocialSecurityNumber"
            };
        }

        public override string[] GetCsvValues(Connection connection)
        {
            var dataEntry = connection.DataEntry;
            // Values must follow the order of GetCsvColumns, which here is just the number at
            // index 0.
            return new[]
            {
                dataEntry.WalletSocialSecurityNumber
            };
        }

        #region Custom Action (Clipboard)

        private bool OnClipboardSocialSecurityNumberExecute(object sender, Connection connection)
        {
            return CopyToClipboardCustomData(sender, connection, connection.DataEntry.WalletSocialSecurityNumber);
        }

        private bool OnClipboardSocialSecurityNumberIsEnabled(object sender, Connection connection)
        {
            // The copy command is offered only if the entry contains a part of this type and
            // subtype and the number is not empty; without such a part the result is false even
            // when a number is stored.
            if (connection.DataEntry.Find(ConnectionType, SubType) != null) { return !string.IsNullOrEmpty(connection.DataEntry.WalletSocialSecurityNumber); }
            return false;
        }

        #endregion
    }
}
