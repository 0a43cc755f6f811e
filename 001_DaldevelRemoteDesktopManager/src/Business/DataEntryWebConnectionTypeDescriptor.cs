/*
 * Describes the general web credential entry and exports its user name, domain and password as
 * HTML, XML and CSV. ExportToHtml takes its values from GetCredentialInfo, which either resolves
 * processed credentials for the console overview or reads the host credentials. ExportToXml and
 * GetCsvValues read the stored Web fields directly. Every password output passes the same gate:
 * nothing when password reveal is disabled, and otherwise the password only when it is not marked
 * administrator-only or reveal is allowed for this connection.
 */
using System;
using static Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using RemoteDesktopManager.AddOn;
using System.Text;

namespace Daldevel.RemoteDesktopManager.Business
{
    public class DataEntryWebConnectionTypeDescriptor : DataEntryConnectionTypeDescriptor
    {
        public DataEntryWebConnectionTypeDescriptor()
            : base(BusinessResources.DataEntryConnectionType_Web, DataEntryConnectionType.Web, SvgNames.Web)
        {
            IsGeneral = true;
        }

        public override bool SupportExternal
        {
            get
            {
                return true;
            }
        }

        public override string ExportToHtml(Connection connection,  HtmlExportParameters parameters)
        {
            if (parameters == null) { return string.Empty; }
            var sb = new StringBuilder();

            HtmlExportService.WriteItemContentStart(HtmlStyleName, sb);

            CredentialInfo credentialInfo = GetCredentialInfo((Connection)connection, parameters.Mode, connection.DataEntry.WebUserName, connection.DataEntry.WebDomain,
                connection.DataEntry.WebPassword, DataEntryConnectionType.Web);

            // Returning here discards the item start already written to sb, so the caller gets
            // nothing at all.
            if (credentialInfo == null) { return string.Empty; }

            if (!string.IsNullOrEmpty(credentialInfo.UserName))
            {
                HtmlExportService.WriteLabelRow("UserName", UIResources.lblUserName, credentialInfo.UserName, sb, true);
            }
            if (!string.IsNullOrEmpty(credentialInfo.Domain))
            {
                HtmlExportService.WriteLabelRow("Domain", UIResources.lblDomain, credentialInfo.Domain, sb, true);
            }
            if (parameters.IncludeConnectionPassword)
            {
                bool canResolvePassword;
                string password = string.Empty;

                // The password can be shown on these terms. With reveal disabled the result is
                // always false. Otherwise a password that is not administrator-only gives true,
                // and an administrator-only password gives whatever AllowRevealPassword returns.
                canResolvePassword = SecurityManager.RevealPasswordDisabled ? false : (!connection.DataEntry.WebPasswordForAdministrator || SecurityManager.AllowRevealPassword(connection, false));

                if (canResolvePassword)
                {
                    password = HtmlExportService.GetProtectedBlock(credentialInfo.Password, parameters);
                }
                else
                {
                    // When the password cannot be shown, the console view still gets a placeholder
                    // of six filled circles. Every other mode leaves password empty, so the row
                    // below is skipped.
                    if (parameters.Mode == HtmlExportMode.Console)
                    {
                        password = "<span class=\"encrypted\">&#x25CF;&#x25CF;&#x25CF;&#x25CF;&#x25CF;&#x25CF;</span>";
                    }
                }

                if (!string.IsNullOrEmpty(password))
                {
                    HtmlExportService.WriteLabelRow("Password", UIResources.lblPassword, password, sb, false);
                }
            }

            HtmlExportService.WriteItemContentEnd(sb);
            return sb.ToString();
        }

        public override string ExportToXml(Connection connection)
        {
            var sb = new StringBuilder();

            sb.AppendLine("<Web>");
            // UserName is always written, even when empty, while Domain is written only when it
            // has a value.
            sb.AppendLine(ImportExportService.GetXmlNode("UserName", connection.DataEntry.WebUserName));
            if (!string.IsNullOrEmpty(connection.DataEntry.WebDomain))
            {
                sb.AppendLine(ImportExportService.GetXmlNode("Domain", connection.DataEntry.WebDomain));
            }

            // This is the same reveal gate as in the HTML export; when it fails, the Password
            // element is left out entirely.
            if (!SecurityService.RevealPasswordDisabled)
            {
                if (!connection.DataEntry.WebPasswordForAdministrator || SecurityService.AllowRevealPassword(connection, false))
                {
                    sb.AppendLine(ImportExportService.GetXmlNode("Password", connection.DataEntry.WebPassword));
                }
            }

            sb.AppendLine("</Web>");

            return sb.ToString();
        }

        /// <summary>
        /// Picks the credentials to display. In console mode with ResolveCredentialsInOverview on,
        /// it returns the processed credentials and falls back to the passed userName, domain and
        /// password only when both the processed user name and password are empty; a processed
        /// domain alone does not stop the fallback. Outside that branch the passed values are
        /// unused. A password-management credential type yields an empty CredentialInfo, and any
        /// other type reads the host user name, domain and password.
        /// </summary>
        public CredentialInfo GetCredentialInfo(Connection connection, HtmlExportMode exportMode, string userName, string domain, string password, DataEntryConnectionType dataEntryConnectionType)
        {
            var credentialInfo = new CredentialInfo();

            if (exportMode == HtmlExportMode.Console && DataSourceService.DataSourceSettings.ResolveCredentialsInOverview)
            {
                credentialInfo = CredentialTypeManager.GetProcessedCredentials(connection, dataEntryConnectionType);
                if (string.IsNullOrEmpty(credentialInfo.UserName) && string.IsNullOrEmpty(credentialInfo.Password))
                {
                    credentialInfo.UserName = userName;
                    credentialInfo.Domain = domain;
                    credentialInfo.Password = password;
                }
                return credentialInfo;
            }

            if (CredentialTypeManager.Find(connection.Credentials.CredentialType, connection.Credentials.ConnectionSubType).Category == CredentialCategory.PasswordManagement) { return credentialInfo; }

            credentialInfo.UserName = ConnectionTypeService.GetHostUserName(connection, false);
            credentialInfo.Domain = ConnectionTypeService.GetHostDomain(connection, false);
            credentialInfo.Password = ConnectionTypeService.GetHostPassword(connection, false);

            return credentialInfo;
        }

        public override string[] GetCsvColumns(Connection connection)
        {
            return new string[]
            {
                "WebUserName",
                "WebDomain",
                "WebPassword"
            };
        }

        public override string[] GetCsvValues(Connection connection)
        {
            var dataEntry = connection.DataEntry;

            var password = string.Empty;

            // A hidden password still fills its column with an empty string, which keeps the three
            // values aligned with GetCsvColumns.
            if (!SecurityService.RevealPasswordDisabled)
            {
                if (!connection.DataEntry.WebPasswordForAdministrator || SecurityService.AllowRevealPassword(connection, false))
                {
                    password = dataEntry.WebPassword;
                }
            }

            return new[]
            {
                dataEntry.WebUserName ,
                dataEntry.WebDomain,
                password
            };
        }
    }
}
