/*
 * Describes the membership wallet entry. It files the entry under the personal category with the
 * CLUB and WALLET search keywords and writes its one stored value, WalletMembership, as HTML, XML
 * and CSV. The constructor adds one action to ClipboardCustomActionList, wired to the two private
 * handlers at the end: one copies that value and the other decides when copying is offered.
 * GetCsvColumns and GetCsvValues must stay in step, each returning a one-element array whose index
 * 0 pairs the column name with its value.
 */
using static Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using RemoteDesktopManager.AddOn;
using System.Text;
using System.Windows.Forms;

namespace Daldevel.RemoteDesktopManager.Business
{
    public class DataEntryMembershipConnectionTypeDescriptor : DataEntryConnectionTypeDescriptor
    {
        public override DataEntryCategory Category
        {
            get { return DataEntryCategory.Personal; }
        }

        public override string[] Keywords
        {
            get { return new string[] { "CLUB", "WALLET" }; }
        }
        
        public DataEntryMembershipConnectionTypeDescriptor()
            : base(BusinessResources.DataEntryConnectionType_Membership, DataEntryConnectionType.Membership, SvgNames.Membership)
        {
            // The action is bound to this instance's handlers, so its enabled check runs against
            // this descriptor's ConnectionType and SubType.
            ClipboardCustomActionList.Add(new ConnectionCustomAction(UIResources.butMembership, SvgNames.Membership, new ConnectionCustomAction.ExecuteActionHandler(OnClipboardMembershipExecute), new ConnectionCustomAction.IsEnabledActionHandler(OnClipboardMembershipIsEnabled)));
        }

        public override string ExportToHtml(Connection connection, HtmlExportParameters parameters)
        {
            // A null parameters object yields an empty fragment instead of a row.
            if (parameters == null) { return string.Empty; }
            var sb = new StringBuilder();

            // The start and end calls bracket the single row, and all three write into the same
            // builder that is returned.
            HtmlExportService.WriteItemContentStart(HtmlStyleName, sb);
            HtmlExportService.WriteRowPassword("Membership", UIResources.lblMembershipNumber, connection.DataEntry.WalletMembership, parameters, sb, true, true, false);
            HtmlExportService.WriteItemContentEnd(sb);
            return sb.ToString();
        }

        public override string ExportToXml(Connection connection)
        {
            var sb = new StringBuilder();

            sb.AppendLine("<Wallet>");
            sb.AppendLine(ExportXmlManager.GetXmlNode("Membership", connection.DataEntry.WalletMembership));
            sb.AppendLine("</Wallet>");

            return sb.ToString();
        }

        public override string[] GetCsvColumns(Connection connection)
        {
            return new[]
            {
                "WalletMembership"
            };
        }

        public override string[] GetCsvValues(Connection connection)
        {
            var dataEntry = connection.DataEntry;
            return new[]
            {
                dataEntry.WalletMembership,
            };
        }

        #region Custom Action (Clipboard)

        private bool OnClipboardMembershipExecute(object sender, Connection connection)
        {
            return CopyToClipboardCustomData(sender, connection, connection.DataEntry.WalletMembership);
        }

        private bool OnClipboardMembershipIsEnabled(object sender, Connection connection)
        {
            // Copying is enabled only when the entry holds a part matching this descriptor's type
            // and subtype and the number is non-empty; a matching entry with an empty number gives
            // false.
            if (connection.DataEntry.Find(ConnectionType, SubType) != null) { return !string.IsNullOrEmpty(connection.DataEntry.WalletMembership); }
            return false;
        }

        #endregion
    }
}
