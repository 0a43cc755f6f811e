/*
 * Builds one standalone HTML page from a list of connection records and returns it as a string.
 * Export has WriteEntries render the body into its own builder first, then writes the head: the
 * encoded title, a stylesheet picked by appearance and, when an export password is set, a
 * localized decryption script. It then appends the body. WriteEntries sends each top-level record,
 * by its type, to a GenerateHtml method. That method writes a title, a general section, a
 * type-specific section and an additional-info section for the record and for each direct child.
 * Password and protected values are encrypted with the export password and shown as masked
 * placeholders whose onclick calls decryptText with a per-value id. Two descriptor lists travel
 * through every writer and collect each distinct descriptor that rendered a section.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System;
using Daldevel.Images;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Business.Results;
using static Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.Utils;

namespace Daldevel.RemoteDesktopManager.Managers
{
    /// <summary>
    /// Holds no fields of its own; every method works only on the builders, records and parameters
    /// passed to it.
    /// </summary>
    public static class HtmlExportManager
    {
        /// <summary>
        /// Exports a connection to Html format.
        /// </summary>
        /// <param name="title">The title of the report.</param>
        /// <param name="connections">The connections.</param>
        public static string Export(List<Connection> connections, string title, HtmlExportParameters parameters)
        {
            // A null argument is replaced with default parameters, so the reads of Appearance,
            // Password and Mode below, and in every writer, never see null.
            if (parameters == null)
            {
                parameters = new HtmlExportParameters();
            }
            StringBuilder html = new StringBuilder();
            StringBuilder div = new StringBuilder();
            List<ConnectionConnectorDescriptor> connectionTypeDescriptors = new List<ConnectionConnectorDescriptor>();
            List<DataEntryConnectionTypeDescriptor> dataEntryConnectionTypeDescriptors = new List<DataEntryConnectionTypeDescriptor>();

            // The body is rendered before the head is built, into its own builder, and appended
            // last. The order of the markup comes from the Append calls, not from the order of
            // this call. The two descriptor lists are filled as a side effect.
            WriteEntries(connections, connectionTypeDescriptors, dataEntryConnectionTypeDescriptors, div, parameters);

            html.AppendLine("<!doctype html>");
            html.AppendLine("<html>");
            html.AppendLine("<head>");
            // AppendFormat adds no line break, so the meta element follows the title on the same
            // line. A null title becomes an empty, encoded title.
            html.AppendFormat("<title>{0}</title>", HtmlUtils.HtmlEncode(title ?? string.Empty));
            html.AppendLine("<meta charset=\"UTF-8\">");

            string cssResource;
            // The appearance picks which embedded stylesheet resource is read. White and any value
            // not listed fall back to the same light stylesheet.
            switch (parameters.Appearance)
            {
                case HtmlExportAppearance.White:
                    cssResource = "Daldevel.RemoteDesktopManager.Resources.CSS.ExportHtmlStyle.css";
                    break;
                case HtmlExportAppearance.Dark:
                    cssResource = "Daldevel.RemoteDesktopManager.Resources.CSS.dark.ExportHtmlStyleDark.css";
                    break;
                case HtmlExportAppearance.Black:
                    cssResource = "Daldevel.RemoteDesktopManager.Resources.CSS.black.ExportHtmlStyleBlack.css";
                    break;
                default:
                    cssResource = "Daldevel.RemoteDesktopManager.Resources.CSS.ExportHtmlStyle.css";
                    break;
            }
            
            // The returned stylesheet text is appended to the head unchanged, followed by a line
            // break.
            string css = ReportDescriptor.GetCssText(cssResource, new Guid("{66079BB7-D174-4E0A-895B-CC9025F52975}"), true);
            html.Append(css);
            html.AppendLine();

            StringBuilder script = new StringBuilder();
            // The decryption script is embedded only when the SecureString password converts to a
            // non-empty string. With no password, the page carries no script.
            if (!string.IsNullOrEmpty(StringUtils.FromSecureString(parameters.Password)))
            {
                script.Append(ManifestManager.GetText("Daldevel.RemoteDesktopManager.Resources.Javascript.jsencryption.js"));

                // Each %Name% placeholder in the script text is replaced, at every occurrence, by
                // the matching localized UI string, so browser prompts and error texts match the
                // application language.
                script.Replace("%PleaseEnterThePassword%", UIResources.lblPleaseEnterThePassword);
                script.Replace("%InvalidDecryptionKey%", UIResources.lblInvalidPassword);
                script.Replace("%EnterPassword%", UIResources.lblEnterPassword);
                script.Replace("%Cancel%", UIResources.butCancel);
                script.Replace("%OK%", UIResources.butOk);
                script.Replace("%BadKey%", UIResources.lblBadKey);
                script.Replace("%DecryptionErrorMaybeBadCipher%", UIResources.lblDecryptionErrorMaybeBadCipher);
                script.Replace("%DecryptionErrorMaybeBadKey%", UIResources.lblDecryptionErrorMaybeBadKey);
                script.Replace("%InvalidKeySizeSpecified%", UIResources.lblInvalidKeySizeSpecified);

                html.Append(script);
            }

            html.AppendLine("</head>");
            // The div builder already holds the complete body element from WriteEntries, so it
            // goes straight after the closing head tag.
            html.Append(div);

            html.AppendLine("</html>");
            
            return html.ToString();
        }

        #region Html Method
        /// <summary>
        /// Concatenates already-built fragments inside a data-section div: icon first, then label
        /// and value inside the label holder, then the action. Nothing is encoded here, so callers
        /// must pass safe markup. A null icon or action appends nothing.
        /// </summary>
        public static string GetRow(string label, string value, string icon = "", string action = "")
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendLine("<div class=\"data-section\">");
            sb.Append(icon);
            sb.AppendLine("   <div class=\"data-section--label-holder\">");
            sb.Append(label);
            sb.Append(value);
            sb.AppendLine("    </div>");
            sb.Append(action);
            sb.AppendLine("</div>");
            
            return sb.ToString();
        }

        /// <summary>
        /// Returns an empty string when rows is null or has no rows. Otherwise each column name
        /// becomes a header cell and each inner array becomes one row, with cells joined by CRLF.
        /// For example, cols {"A","B"} and rows {{"1","2"}} give one header row and one body row of
        /// two cells each. Cell text is inserted raw, and cols must not be null because Select is
        /// called on it.
        /// </summary>
        public static string GetRowTable(string[] cols, string[][] rows)
        {
            if (rows == null || !rows.Any())
            {
                return string.Empty;
            }
            StringBuilder sb = new StringBuilder();
            sb.Append("<div class=\"table-holder\">");
            sb.Append("<table class=\"data-section\">");
            sb.Append("<thead><tr>");
            sb.Append(string.Join("\r\n", cols.Select(col => "<th>"+col+"</th>")));
            sb.Append("</tr></thead>");
            sb.Append("<tbody>");
            sb.Append(string.Join("\r\n", rows.Select(row => "<tr>" + string.Join("\r\n", row.Select(col => "<th>"+col+"</th>")) +"</tr>")));
            sb.Append("</tbody>");
            sb.Append("</table>");
            sb.Append("</div>");

            return sb.ToString();
        }

        /// <summary>
        /// The built-in SVG lookup is tried first and the custom SVG store second. The first test
        /// checks only for null or empty, so a whitespace-only built-in result is kept and then
        /// turned into an empty string by the second test.
        /// </summary>
        public static string GetRowIcon(string svgName, ImagePaletteType palette)
        {
            var svg = ImageResources.GetSvgRaw(svgName, palette);
            if (string.IsNullOrEmpty(svg))
            {
                svg = ImageResources.GetCustomSvgRaw(svgName, palette);
            }
            if (string.IsNullOrWhiteSpace(svg))
            {
                return string.Empty;
            }

            return string.Format("<div class=\"data-section--icon\">{0}</div>", svg);
        }

        /// <summary>
        /// Both the class name and the label are inserted raw.
        /// </summary>
        public static string GetRowLabel(string label, string className)
        {
            return string.Format("<div class=\"data-section--label {0}\"><span>{1}</span></div>", className, label);
        }

        /// <summary>
        /// With htmlEncode set, the value is encoded after TrimIllegalPathChars unless
        /// preserveLineBreaks is set. In that case it is encoded as is and the preserveBreaks class
        /// is added. Placeholder {1} is that optional class and {2} is the caller's class. With
        /// defaults, a value "a&lt;b" and class "Host" give an encoded "a&amp;lt;b" inside class
        /// "data-section--value  Host".
        /// </summary>
        public static string GetRowValue(string value, string className, bool htmlEncode = true, bool preserveLineBreaks = false)
        {
            return string.Format("<div class=\"data-section--value {1} {2}\">{0}</div>", (htmlEncode ? HtmlUtils.HtmlEncode(preserveLineBreaks ? value : value.TrimIllegalPathChars()) : value), preserveLineBreaks ? "preserveBreaks" : string.Empty, className);
        }

        /// <summary>
        /// Wraps the action markup, unencoded, in the action column of a row.
        /// </summary>
        public static string GetRowAction(string action)
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendLine("<div class=\"data-section--action\">");
            sb.Append(action);
            sb.AppendLine("</div>");

            return sb.ToString();
        }

        /// <summary>
        /// The href passes through GetHrefAttribute and the svg is inserted raw. The link opens in
        /// a new tab.
        /// </summary>
        public static string GetRowActionButtonHref(string href,string svg)
        {
            StringBuilder sb = new StringBuilder();

            sb.AppendFormat("<span class=\"data-action-button\">\n" +
                            "\t\t\t\t\t                <a href=\"{0}\" target=\"_blank\" class=\"ui-button\">\n" +
                            "\t\t\t\t\t\t                {1}\n" +
                            "\t\t\t\t\t                </a>\n" +
                            "                                </span>", GetHrefAttribute(href), svg);

            return sb.ToString();
        }

        /// <summary>
        /// The action text is placed raw inside a double-quoted onclick attribute, so it must
        /// contain no double quote. The callers in this class pass a generated decryptText call.
        /// </summary>
        public static string GetRowActionButton(string action, string svg)
        {
            StringBuilder sb = new StringBuilder();

            sb.AppendFormat("<span class=\"data-action-button\">\n" +
                            "\t\t\t\t\t                <button onclick=\"{0}\" class=\"ui-button\" >\n" +
                            "\t\t\t\t\t\t                {1}\n" +
                            "\t\t\t\t\t                </button>\n" +
                            "                                </span>", action, svg);

            return sb.ToString();
        }

        /// <summary>
        /// The visible text defaults to the href itself and is always encoded, while the href goes
        /// through GetHrefAttribute. For example, "tel:123" with no text shows "tel:123" and links
        /// to it.
        /// </summary>
        public static string GetRowValueHref(string href, string text = null)
        {
            return string.Format("<a href=\"{0}\" target=\"_blank\" class=\"link\">{1}</a>", GetHrefAttribute(href), HtmlUtils.HtmlEncode(text ?? href));
        }

        /// <summary>
        /// Whitespace and control characters are stripped only to test the scheme, so "java
        /// script:x" or "JavaScript:x" compact to a blocked scheme and yield "#". An allowed href
        /// is returned encoded from the original text, keeping any spaces. A null href becomes an
        /// empty attribute.
        /// </summary>
        private static string GetHrefAttribute(string href)
        {
            string compact = new string((href ?? string.Empty).Where(c => !char.IsWhiteSpace(c) && !char.IsControl(c)).ToArray());
            if (compact.StartsWith("javascript:", StringComparison.OrdinalIgnoreCase) || compact.StartsWith("vbscript:", StringComparison.OrdinalIgnoreCase))
            {
                return "#";
            }

            return HtmlUtils.HtmlEncode(href ?? string.Empty);
        }

        /// <summary>
        /// The id and the encrypted data are inserted raw, and the onclick passes the same id to
        /// decryptText. Each id must therefore be unique on the page so the click finds its own
        /// span.
        /// </summary>
        public static string GetRowValuePassword(string data, string id)
        {
            return string.Format("<span id=\"{0}\" data=\"{1}\">\n" +
                                    "                                        <a class=\"encrypted\" onclick=\"javascript:decryptText('{0}')\">&#x25CF;&#x25CF;&#x25CF;&#x25CF;&#x25CF;&#x25CF;</a>\n" +
                                    "                                    </span>", id, data);
        }

        /// <summary>
        /// The format string comes from FormatManager, long or short depending on the flag.
        /// </summary>
        public static string GetRowValueDate(DateTime dateTime, bool longDateFormat = false)
        {
            return dateTime.ToString(FormatManager.GetDateFormat(longDateFormat));
        }
        
        /// <summary>
        /// The result depends on the input. Empty data or null parameters give an empty string. No
        /// export password, with plaintext allowed, gives the data as is (encoded when asked).
        /// PasswordExcluded mode gives only a six-dot mask. Any other case gives encrypted data
        /// with a mask and a view button.
        /// </summary>
        public static string GetProtectedBlock(string data, HtmlExportParameters parameters, bool htmlEncode = true)
        {
            if (string.IsNullOrEmpty(data) || parameters == null)
            {
                return string.Empty;
            }

            // This test runs before the mode test, so plaintext wins even in PasswordExcluded mode
            // when no password is set and plaintext is allowed.
            if (StringUtils.IsNullOrEmpty(parameters.Password) && parameters.AllowUnencryptedPassword)
            {
                return htmlEncode ? HtmlUtils.HtmlEncode(data) : data;
            }

            if (parameters.Mode == HtmlExportMode.PasswordExcluded)
            {
                return "<span class=\"encrypted\">&#x25CF;&#x25CF;&#x25CF;&#x25CF;&#x25CF;&#x25CF;</span>";
            }

            // A fresh GUID per call ties the span and the button to the same id, so several blocks
            // can share one page. Encoding happens before encryption, so the text the script
            // decrypts is already HTML-encoded.
            return string.Format("  <span class=\"data-action-button\">\n" +
                                 "                        <span id=\"{0}\" data=\"{1}\">\n" +
                                 "                            <a class=\"encrypted\" onclick=\"javascript:decryptText('{0}')\">&#x25CF;&#x25CF;&#x25CF;&#x25CF;&#x25CF;&#x25CF;</a>\n" +
                                 "                        </span>\n" +
                                 "\t\t\t\t\t    <button class=\"ui-button\" onclick=\"javascript:decryptText('{0}')\">\n" +
                                 "\t\t\t\t\t\t    <svg id=\"view\" viewBox=\"0 0 72 72\">\n" +
                                 "\t\t\t\t\t\t      <path d=\"M37.2 13.8h-1.1-.1H34.8C17.5 14.6 4.6 34.4 3.6 36c1 1.6 13.9 21.4 31.2 22.2H37.2C54.5 57.4 68.4 36 68.4 36c-1-1.6-13.9-21.4-31.2-22.2zm-1 5.6c6.4 0 12 3.6 14.8 8.8-3.5-.9-8.5-1.9-14.4-2H35c-5.4.1-10 .9-13.5 1.8 2.9-5.2 8.4-8.6 14.7-8.6zm0 33.7c-9.3 0-16.9-7.5-16.9-16.9 0-1 .1-2 .3-3 2.6-.8 6.8-1.9 12.1-2.3-1.5 1.3-2.5 3.2-2.5 5.3 0 3.8 3.1 6.9 6.9 6.9 3.8 0 6.9-3.1 6.9-6.9 0-2.1-.9-3.9-2.4-5.2 5.5.5 9.7 1.7 12.1 2.5.1.9.2 1.8.2 2.7.1 9.4-7.4 16.9-16.7 16.9z\"></path>\n" +
                                 "\t\t\t\t\t\t    </svg>\n" +
                                 "\t\t\t\t\t    </button>\n" +
                                 "                    </span>", Guid.NewGuid().ToString(), (htmlEncode ? HtmlUtils.HtmlEncode(data) : data).GibberishAesEncrypt(parameters.Password.FromSecureString()));
        }

        /// <summary>
        /// A null date yields an empty string. Otherwise the short date format from FormatManager
        /// is used.
        /// </summary>
        public static string ToDateString(DateTime? dateTime)
        {
            if (dateTime.HasValue)
            {
                return dateTime.GetValueOrDefault().ToString(FormatManager.GetDateFormat(false));
            }
            return string.Empty;
        }

        /// <summary>
        /// An empty or null section writes nothing, so no empty container div is left in the
        /// output. Otherwise the section is wrapped in a container carrying the style name.
        /// </summary>
        public static void WriteItemContent(StringBuilder section, string htmlStyleName, StringBuilder div)
        {
            if (section == null || string.IsNullOrEmpty(section.ToString()))
            {
                return;
            }

            WriteItemContentStart(htmlStyleName, div);
            div.Append(section);
            WriteItemContentEnd(div);
        }

        /// <summary>
        /// A null builder is ignored through the null-conditional call. Every start must be matched
        /// by one end call to keep the divs balanced.
        /// </summary>
        public static void WriteItemContentEnd(StringBuilder div)
        {
            div?.Append("</div>");
        }
        
        /// <summary>
        /// The style name is inserted raw as a second class beside data-section-container.
        /// </summary>
        public static void WriteItemContentStart(string htmlStyleName, StringBuilder div)
        {
            div?.AppendFormat("<div class=\"data-section-container {0}\">", htmlStyleName);
        }

        /// <summary>
        /// A null or empty value writes no row at all, so the report never shows a label with a
        /// blank value. The body builder must not be null.
        /// </summary>
        public static void WriteRow(string className, string label, string value, StringBuilder body, bool htmlEncode = true, bool preserveLineBreaks = false)
        {
            if (string.IsNullOrEmpty(value))
            {
                return;
            }

            body.Append(HtmlExportManager.GetRow(HtmlExportManager.GetRowLabel(label, className), HtmlExportManager.GetRowValue(value, className, htmlEncode, preserveLineBreaks)));
        }

        /// <summary>
        /// A null date or DateTime.MinValue is treated as unset and skipped. The formatted date is
        /// passed with htmlEncode false, so it is not trimmed or encoded.
        /// </summary>
        public static void WriteRowDate(string className, string label, DateTime? date, StringBuilder body, bool longDateFormat = false)
        {
            if (date == null || date == DateTime.MinValue)
            {
                return;
            }

            body.Append(HtmlExportManager.GetRow(HtmlExportManager.GetRowLabel(label, className), HtmlExportManager.GetRowValue(HtmlExportManager.GetRowValueDate(date.Value, longDateFormat), className, false)));
        }

        /// <summary>
        /// The value column shows the href as a link. The optional icon comes from svgName and
        /// palette, and the action column adds an open-web button pointing at the same href.
        /// htmlEncode is false because GetRowValueHref has already encoded the link markup.
        /// </summary>
        public static void WriteRowHref(string className, string label, string href, StringBuilder body, string svgName = "", ImagePaletteType palette = ImagePaletteType.Neutral)
        {
            if (string.IsNullOrEmpty(href))
            {
                return;
            }

            var openWebButton = ImageResources.GetSvgRaw(SvgNames.OpenWeb, ImagePaletteType.Neutral);
            body.Append(HtmlExportManager.GetRow(
                                            HtmlExportManager.GetRowLabel(label, className),
                                            HtmlExportManager.GetRowValue(HtmlExportManager.GetRowValueHref(href), className,false),
                                            HtmlExportManager.GetRowIcon(svgName, palette),
                                            HtmlExportManager.GetRowAction(HtmlExportManager.GetRowActionButtonHref(href, openWebButton))));
        }

        /// <summary>
        /// Nothing is written unless the value is non-empty, parameters are present and
        /// IncludeConnectionPassword is set. When none of the three branches below applies, the row
        /// is still written, with its label, an empty value and no action.
        /// </summary>
        public static void WriteRowPassword(string className, string label, string value, HtmlExportParameters parameters, StringBuilder body, bool allowRevealPassword = false, bool htmlEncode = true, bool preserveLineBreaks = false)
        {
            if (string.IsNullOrEmpty(value) || parameters == null || !parameters.IncludeConnectionPassword)
            {
                return;
            }

            string innerHTML = string.Empty;
            string action = null;
            // The value is encoded here when requested, so GetRowValue is called with htmlEncode
            // false to avoid encoding it twice.
            if (StringUtils.IsNullOrEmpty(parameters.Password) && parameters.AllowUnencryptedPassword)
            {
                innerHTML = GetRowValue(htmlEncode ? HtmlUtils.HtmlEncode(value) : value, className, false, preserveLineBreaks);
            }
            else if (allowRevealPassword && parameters.Mode != HtmlExportMode.PasswordExcluded)
            {
                // The same generated id is used by the masked span and by the view button's
                // onclick, so either one reveals this value.
                string id = Guid.NewGuid().ToString();
                string onclickFct = $"javascript:decryptText('{id}')";
                // The value is encoded first when requested and then encrypted with the export
                // password taken from the SecureString. Only the ciphertext goes into the span's
                // data attribute.
                innerHTML = GetRowValue(GetRowValuePassword((htmlEncode ? HtmlUtils.HtmlEncode(value) : value).GibberishAesEncrypt(parameters.Password.FromSecureString()), id), className, false, preserveLineBreaks);
                
                action = GetRowAction(GetRowActionButton(onclickFct, "<svg id=\"view\" viewBox=\"0 0 72 72\">\n" +
                                                                        "\t\t\t\t\t\t              <path d=\"M37.2 13.8h-1.1-.1H34.8C17.5 14.6 4.6 34.4 3.6 36c1 1.6 13.9 21.4 31.2 22.2H37.2C54.5 57.4 68.4 36 68.4 36c-1-1.6-13.9-21.4-31.2-22.2zm-1 5.6c6.4 0 12 3.6 14.8 8.8-3.5-.9-8.5-1.9-14.4-2H35c-5.4.1-10 .9-13.5 1.8 2.9-5.2 8.4-8.6 14.7-8.6zm0 33.7c-9.3 0-16.9-7.5-16.9-16.9 0-1 .1-2 .3-3 2.6-.8 6.8-1.9 12.1-2.3-1.5 1.3-2.5 3.2-2.5 5.3 0 3.8 3.1 6.9 6.9 6.9 3.8 0 6.9-3.1 6.9-6.9 0-2.1-.9-3.9-2.4-5.2 5.5.5 9.7 1.7 12.1 2.5.1.9.2 1.8.2 2.7.1 9.4-7.4 16.9-16.7 16.9z\"></path>\n" +
                                                                        "\t\t\t\t\t\t            </svg>"));
            }
            else if (parameters.Mode == HtmlExportMode.PasswordExcluded)
            {
                innerHTML = "<span class=\"encrypted\">&#x25CF;&#x25CF;&#x25CF;&#x25CF;&#x25CF;&#x25CF;</span>";
            }

            // innerHTML is passed as the row value unchanged, with no icon; the action stays null
            // unless the reveal branch set it.
            body.Append(HtmlExportManager.GetRow(HtmlExportManager.GetRowLabel(label,className),
                        innerHTML,
                        null,
                        action));
        }

        /// <summary>
        /// Renders the number as a tel: link plus a call button with an inline phone icon. An empty
        /// number writes nothing.
        /// </summary>
        public static void WriteRowPhone(string className, string label, string phone, StringBuilder body)
        {
            if (string.IsNullOrEmpty(phone))
            {
                return;
            }

            // The number is not encoded here; GetHrefAttribute encodes the href and
            // GetRowValueHref encodes the visible text.
            string tel = $"tel:{phone}";
            body.Append(HtmlExportManager.GetRow
            (
                HtmlExportManager.GetRowLabel(label, className),
                HtmlExportManager.GetRowValue(HtmlExportManager.GetRowValueHref(tel, phone), className, false),
                null,
                HtmlExportManager.GetRowAction(HtmlExportManager.GetRowActionButtonHref(tel, "<svg id=\"phone\" viewBox=\"0 0 72 72\">\n" +
                                                                                                  "                                  <path d=\"M48.9 42.5l-5.6 4.8c-1.1-.7-2.7-1.8-4.9-3.6-2.1-1.8-4.3-3.9-6.6-6.2-1.1-1.2-2.1-2.3-3-3.3L24.9 38c.9 1 1.9 2.1 3 3.3 2.4 2.5 4.8 4.7 7 6.6 4.8 4 7.4 5.2 7.7 5.3l1.5.6 5.2-4.5 8.1 5.2c-3.3 2.9-6.8 5.6-8.3 6-1.6-.1-12.8-3.2-25.4-15.9-10.7-10.9-12-20.4-12.1-22.7 1.9-3.6 4.7-6.4 6.6-8.2l5.2 9.1-5.3 4.7.7 1.8c.1.2.6 1.3 1.7 3l8.2-7 1.5-1.3L19.9 5.7l-2.4 1.7c-.3.2-7.3 5.1-11.1 12.7l-.3.5v.6c0 .5-.3 13 13.8 27.2C33 61.5 45.6 65.9 49.3 65.9c.3 0 .6 0 .8-.1 4.2-.8 11.5-7.7 13.7-9.8l2.4-2.4-17.3-11.1z\"></path>\n" +
                                                                                                  "                                </svg>"))));
        }

        /// <summary>
        /// Builds a callto: link from the phone number or user name and adds a button with the
        /// Skype icon. An empty input writes nothing.
        /// </summary>
        public static void WriteRowSkype(string className, string label, string phoneOrUsername, StringBuilder body)
        {
            if (string.IsNullOrEmpty(phoneOrUsername))
            {
                return;
            }
            
            string skypeSvg = ImageResources.GetSvgRaw(SvgNames.Skype, ImagePaletteType.Neutral);
            string skypeHref = string.Format("callto:{0}",phoneOrUsername);

            body.Append(
                HtmlExportManager.GetRow(HtmlExportManager.GetRowLabel(label, className),
                    HtmlExportManager.GetRowValue(HtmlExportManager.GetRowValueHref(skypeHref, phoneOrUsername), className,false),
                    null,
                    HtmlExportManager.GetRowAction(HtmlExportManager.GetRowActionButtonHref(skypeHref, skypeSvg))));

        }

        /// <summary>
        /// A null list writes nothing. An empty list also writes nothing, because All is true for
        /// no elements.
        /// </summary>
        public static void WriteRowTags(string className, string label, IEnumerable<string> ilist, StringBuilder body)
        {
            if (ilist == null)
            {
                return;
            }
            
            List<string> tagslist = ilist.ToList();
            // Only a list where every entry is blank is skipped. For {"db","","prod"}, three spans
            // are written and the middle one is empty.
            if (tagslist.All(string.IsNullOrWhiteSpace))
            {
                return;
            }

            StringBuilder tagdiv = new StringBuilder();
            tagslist.ForEach(x=> { tagdiv.AppendFormat("<span class=\"KeywordTag\">{0}</span>", HtmlUtils.HtmlEncode(x ?? string.Empty)); });

            // Each tag has already been encoded into its span, so WriteRow gets htmlEncode false.
            // The class becomes, for example, "Tags Tag".
            WriteRow(className + " Tag", label, tagdiv.ToString(), body, false);
        }
        #endregion

        #region Connection
        /// <summary>
        /// The top-level record is resolved with ApplyVariables at the Main level, and each direct
        /// child at Child1. Both use the hide flag set by PasswordExcluded mode. Only one level of
        /// children is visited; grandchildren are not walked.
        /// </summary>
        private static void GenerateHtmlConnection(Connection connection, StringBuilder body,
            List<ConnectionConnectorDescriptor> connectionTypeDescriptors, List<DataEntryConnectionTypeDescriptor> dataEntryConnectionTypeDescriptors, HtmlExportParameters parameters)
        {
            bool hideSecurePasswordInHtmlExport = parameters.Mode == HtmlExportMode.PasswordExcluded;
            var appliedVariables = VariableManager.ApplyVariables(false, hideSecurePasswordInHtmlExport, connection, NodeLevel.Main);

            WriteTitleSection(appliedVariables, body, parameters);
            WriteGeneralSectionConnection(appliedVariables, body);
            WriteConnectionSection(appliedVariables, body, connectionTypeDescriptors, parameters);
            WriteAdditionalInfoSection(appliedVariables, body);

            // The switch reads the child's own type, but every writer receives the
            // variable-applied result.
            foreach (Connection child in connection.Children)
            {
                Connection applyVariable = VariableManager.ApplyVariables(false, hideSecurePasswordInHtmlExport, child, NodeLevel.Child1);
                WriteTitleSection(applyVariable, body, parameters);

                // Any type not listed uses the same layout as a plain connection.
                switch (child.ConnectionType)
                {
                    case ConnectionType.Connection:
                        WriteGeneralSectionConnection(applyVariable, body);
                        WriteConnectionSection(applyVariable, body, connectionTypeDescriptors, parameters);
                        break;
                    case ConnectionType.DataEntry:
                        WriteGeneralSectionDataEntry(applyVariable, body);
                        WriteDataEntrySection(applyVariable, body, dataEntryConnectionTypeDescriptors, parameters);
                        break;
                    case ConnectionType.Contact:
                        WriteGeneralSectionContact(applyVariable, body);
                        WriteConnectionSection(applyVariable, body, connectionTypeDescriptors, parameters);
                        break;
                    default:
                        WriteGeneralSectionConnection(applyVariable, body);
                        WriteConnectionSection(applyVariable, body, connectionTypeDescriptors, parameters);
                        break;
                }
                
                WriteAdditionalInfoSection(applyVariable, body);
            }
        }
        #endregion

        #region Contact
        /// <summary>
        /// Unlike GenerateHtmlConnection, the top-level contact is written as passed, without
        /// ApplyVariables. Its children are resolved at Child1 and dispatched by type in the same
        /// way.
        /// </summary>
        private static void GenerateHtmlContact(Connection connection, StringBuilder body,
            List<ConnectionConnectorDescriptor> connectionTypeDescriptors, List<DataEntryConnectionTypeDescriptor> dataEntryConnectionTypeDescriptors, HtmlExportParameters parameters)
        {

            // This flag is used only for the children, since the top-level record is not passed
            // through ApplyVariables here.
            bool hideSecurePasswordInHtmlExport = parameters.Mode == HtmlExportMode.PasswordExcluded;

            WriteTitleSection(connection, body, parameters);
            WriteGeneralSectionContact(connection, body);
            WriteConnectionSection(connection, body, connectionTypeDescriptors, parameters);
            WriteAdditionalInfoSection(connection, body);

            foreach (Connection child in connection.Children)
            {
                Connection applyVariable = VariableManager.ApplyVariables(false, hideSecurePasswordInHtmlExport, child, NodeLevel.Child1);
                WriteTitleSection(applyVariable, body, parameters);

                switch (child.ConnectionType)
                {
                    case ConnectionType.Connection:
                        WriteGeneralSectionConnection(applyVariable, body);
                        WriteConnectionSection(applyVariable, body, connectionTypeDescriptors, parameters);
                        break;
                    case ConnectionType.DataEntry:
                        WriteGeneralSectionDataEntry(applyVariable, body);
                        WriteDataEntrySection(applyVariable, body, dataEntryConnectionTypeDescriptors, parameters);
                        break;
                    case ConnectionType.Contact:
                        WriteGeneralSectionContact(applyVariable, body);
                        WriteConnectionSection(applyVariable, body, connectionTypeDescriptors, parameters);
                        break;
                    default:
                        WriteGeneralSectionConnection(applyVariable, body);
                        WriteConnectionSection(applyVariable, body, connectionTypeDescriptors, parameters);
                        break;
                }

                WriteAdditionalInfoSection(applyVariable, body);
            }
        }
        #endregion

        #region DataEntry
        /// <summary>
        /// The top-level data entry is written as passed, with its general and data-entry sections.
        /// Each direct child is resolved at Child1 and dispatched by type as in the other
        /// GenerateHtml methods.
        /// </summary>
        private static void GenerateHtmlDataEntry(Connection connection, StringBuilder body,
            List<ConnectionConnectorDescriptor> connectionTypeDescriptors, List<DataEntryConnectionTypeDescriptor> dataEntryConnectionTypeDescriptors, HtmlExportParameters parameters)
        {
            bool hideSecurePasswordInHtmlExport = parameters.Mode == HtmlExportMode.PasswordExcluded;

            WriteTitleSection(connection, body, parameters);
            WriteGeneralSectionDataEntry(connection, body);
            WriteDataEntrySection(connection, body, dataEntryConnectionTypeDescriptors, parameters);
            WriteAdditionalInfoSection(connection, body);

            foreach (Connection child in connection.Children)
            {
                Connection applyVariable = VariableManager.ApplyVariables(false, hideSecurePasswordInHtmlExport, child, NodeLevel.Child1);
                WriteTitleSection(applyVariable, body, parameters);

                switch (child.ConnectionType)
                {
                    case ConnectionType.Connection:
                        WriteGeneralSectionConnection(applyVariable, body);
                        WriteConnectionSection(applyVariable, body, connectionTypeDescriptors, parameters);
                        break;
                    case ConnectionType.DataEntry:
                        WriteGeneralSectionDataEntry(applyVariable, body);
                        WriteDataEntrySection(applyVariable, body, dataEntryConnectionTypeDescriptors, parameters);
                        break;
                    case ConnectionType.Contact:
                        WriteGeneralSectionContact(applyVariable, body);
                        WriteConnectionSection(applyVariable, body, connectionTypeDescriptors, parameters);
                        break;
                    default:
                        WriteGeneralSectionConnection(applyVariable, body);
                        WriteConnectionSection(applyVariable, body, connectionTypeDescriptors, parameters);
                        break;
                }

                WriteAdditionalInfoSection(applyVariable, body);
            }
        }
        #endregion

        /// <summary>
        /// Converts the image to PNG in base64. Any exception is logged at debug level and yields
        /// an empty string. The title then gets a data URI with an empty payload instead of
        /// stopping the export.
        /// </summary>
        private static string GetImageToBase64(Core.Graphics.IImage image)
        {
            try
            {
                return ImageUtilsService.ImageToBase64(image, System.Drawing.Imaging.ImageFormat.Png);
            }
            catch (Exception e)
            {
                LogManager.LogDebug(e, false, true);
                return string.Empty;
            }
        }

        /// <summary>
        /// The container is opened and closed directly, without the empty check in
        /// WriteItemContent. When both dates are unset, an empty AdditionalInfo div is still
        /// written.
        /// </summary>
        private static void WriteAdditionalInfoSection(Connection connection, StringBuilder body)
        {
            WriteItemContentStart("AdditionalInfo", body);
            WriteRowDate("ModifiedOn", UIResources.lblModifiedOn, connection.UpdateDateTime, body, true);
            WriteRowDate("CreationDate", UIResources.lblCreationDate, connection.CreationDateTime, body, true);
            WriteItemContentEnd(body);
        }

        /// <summary>
        /// In Url mode the formatted description URL becomes a link row. In Rich mode the RTF is
        /// converted to text; otherwise the plain description is used. Both text cases are encoded
        /// and keep their line breaks.
        /// </summary>
        private static void WriteConnectionDescription(Connection connection, StringBuilder body)
        {
            if (connection.DescriptionMode == DescriptionMode.Url)
            {
                WriteRowHref("Description", UIResources.lblDescription, connection.DescriptionUrlFormatted, body);
            }
            else
            {
                WriteRow("Description", UIResources.lblDescription, connection.DescriptionMode == DescriptionMode.Rich ? RtfHelper.ToText(connection.DescriptionRtf) : connection.Description, body, true, true);
            }
        }

        /// <summary>
        /// Keywords are resolved from the record's meta information. When none is enabled,
        /// including when the list is empty, no tag row is written.
        /// </summary>
        private static void WriteConnectionKeywords(Connection connection, StringBuilder body)
        {
            SortableBindingList<Keyword> keywords = KeywordsManager.GetKeywords(connection.MetaInformation.Keywords, connection.ToSingleArray());
            if (keywords.All(keyword => keyword.Enabled == false))
            {
                return;
            }

            WriteRowTags("Tags", UIResources.lblTags, keywords.Where(c => c.Enabled).Select(c => c.Value), body);
        }

        /// <summary>
        /// A type and sub-type with no registered connector write nothing. Otherwise the descriptor
        /// is added to the shared list once, and it renders its own HTML using the export
        /// parameters.
        /// </summary>
        private static void WriteConnectionSection(Connection connection, StringBuilder body, List<ConnectionConnectorDescriptor> connectionTypeDescriptors, HtmlExportParameters parameters)
        {
            ConnectionConnectorDescriptor descriptor = ConnectionTypeManager.FindConnector(connection.ConnectionType, connection.ConnectionSubType);
            if (descriptor == null)
            {
                return;
            }

            if (!connectionTypeDescriptors.Contains(descriptor))
            {
                connectionTypeDescriptors.Add(descriptor);
            }

            body.AppendLine(descriptor.ExportToHtml(connection, parameters));
        }

        /// <summary>
        /// Each connection type listed on the data entry renders its own section, so one record can
        /// produce several.
        /// </summary>
        private static void WriteDataEntrySection(Connection connection, StringBuilder body, List<DataEntryConnectionTypeDescriptor> dataEntryConnectionTypeDescriptors, HtmlExportParameters parameters)
        {
            connection.DataEntry.ConnectionTypes.ForEach(connectionType =>
            {
                var descriptor = DataEntryConnectionTypeManager.Find(connectionType.DataEntryConnectionType, connectionType.SubConnectionType);
                if (descriptor == null)
                {
                    // A missing descriptor is logged at info level, and the return leaves only
                    // this lambda, so the other connection types are still written.
                    LogManager.LogInfo($"No type descriptor for {connectionType.DataEntryConnectionType}-{connectionType.SubConnectionType}");
                    return;
                }

                if (!dataEntryConnectionTypeDescriptors.Contains(descriptor))
                {
                    dataEntryConnectionTypeDescriptors.Add(descriptor);
                }

                // Each descriptor renders its own HTML from the whole record and the export
                // parameters.
                body.AppendLine(descriptor.ExportToHtml(connection, parameters));
            });
        }

        /// <summary>
        /// Wraps all records in one body element and picks a generator by each top-level record's
        /// type. Unknown types use the connection generator. The order of the output follows the
        /// order of the input list.
        /// </summary>
        private static void WriteEntries(IEnumerable<Connection> connections,
            List<ConnectionConnectorDescriptor> connectionTypeDescriptors, List<DataEntryConnectionTypeDescriptor> dataEntryConnectionTypeDescriptor, 
            StringBuilder body, HtmlExportParameters parameters)
        {
            body.AppendLine("<body>");

            connections.ForEach(
                c =>
                {
                    switch (c.ConnectionType)
                    {
                        case ConnectionType.Connection:
                            GenerateHtmlConnection(c, body, connectionTypeDescriptors, dataEntryConnectionTypeDescriptor, parameters);
                            break;
                        case ConnectionType.DataEntry:
                            GenerateHtmlDataEntry(c, body, connectionTypeDescriptors, dataEntryConnectionTypeDescriptor, parameters);
                            break;
                        case ConnectionType.Contact:
                            GenerateHtmlContact(c, body, connectionTypeDescriptors, dataEntryConnectionTypeDescriptor, parameters);
                            break;
                        default:
                            GenerateHtmlConnection(c, body, connectionTypeDescriptors, dataEntryConnectionTypeDescriptor, parameters);
                            break;
                    }
                });

            body.AppendLine("</body>");
        }

        private static void WriteWarningMessage(Connection connection, StringBuilder body, HtmlExportParameters parameters)
        {
            // A null state array is treated as empty. The record's state is matched by its ID.
            ConnectionStateInformation connectionState = (ConnectionStateManager.ConnectionStateInformations ?? new ConnectionStateInformation[] { })
                .FirstOrDefault(x => x.ConnectionID == connection.ID);

            // The banner is written only when ShowState is enabled and a state exists for this
            // record.
            if (!parameters.ShowState || connectionState == null)
            {
                return;
            }

            // A CheckOut state writes an "info" banner with the check-out user and comment, and only
            // if a check-out record is found. A Locked state writes a "warn" banner with the
            // locked-edit text and no user. Other states write nothing.
            switch (connectionState.State)
            {
                case ConnectionStateType.CheckOut:
                    // The check-out record is looked up by the ID's string form. A null result
                    // means no banner is written even though the state is CheckOut.
                    ConnectionStateInformationDetail checkOut = ConnectionManager.DataSource.State.GetCheckOut(connection.ID.ToString(), true);
                    if (checkOut != null)
                    {
                        body.AppendLine(AppendWarningMessage(checkOut.Comment, checkOut.UserID.GetUserNameByUserInfoID(), UIResources.lblCheckedOut, "info"));
                    }
                    break;
                case ConnectionStateType.Locked:
                    body.AppendLine(AppendWarningMessage(string.Empty, string.Empty, UIResources.lblLockedEdit, "warn"));
                    break;
            }
        }

        /// <summary>
        /// Returns empty only when both the message and the state title are empty. The hover title
        /// is the user plus " | " and the message when a message exists. For example, user "ops"
        /// and message "patching" give "ops | patching". The state title and the hover text are
        /// encoded; stateColor is inserted raw as a class.
        /// </summary>
        private static string AppendWarningMessage(string message, string user, string stateTitle, string stateColor)
        {
            if (string.IsNullOrEmpty(message) && string.IsNullOrEmpty(stateTitle))
            {
                return string.Empty;
            }

            string details = string.IsNullOrEmpty(message) ? string.Empty : " | " + message;
            string titleText = HtmlUtils.HtmlEncode(user + details);
            string stateText = HtmlUtils.HtmlEncode(stateTitle ?? string.Empty);
            return $"\t\n" +
                   $"            <div title=\"{titleText}\" class=\"ui-messages {stateColor}\">\n" +
                   $"                <span class=\"icon-warning\"></span>\n" +
                   $"                <span class=\"ui-messages-detail\">{stateText}</span>\n" +
                   $"            </div>";
        }

        #region General Section
        /// <summary>
        /// Rows are collected in a separate builder so the whole General container can be left out
        /// when no row was written. The folder row appears only when GroupMain differs from the
        /// record's name.
        /// </summary>
        private static void WriteGeneralSectionConnection(Connection connection, StringBuilder body)
        {
            StringBuilder innerBody = new StringBuilder();
            
            if (connection.GroupMain != connection.Name)
            {
                WriteRow("Group", UIResources.lblFolder, connection.GroupMain, innerBody);
            }

            // For a record in an external repository, its repository ID is converted to a Guid and
            // the repository name is shown as the vault row.
            if (connection.IsExternalRepository)
            {
                WriteRow("Repository", UIResources.lblVault, RepositoryManager.GetRepositoryName(connection.RepositoryID.ToGuid()), innerBody);
            }

            WriteConnectionDescription(connection, innerBody);
            WriteRowDate("Expiration", UIResources.lblExpiration, connection.MetaInformation.Expiration, innerBody, false);
            WriteConnectionKeywords(connection, innerBody);

            if (string.IsNullOrEmpty(innerBody.ToString()))
            {
                return;
            }

            WriteItemContentStart("General", body);
            body.Append(innerBody);
            WriteItemContentEnd(body);
        }

        /// <summary>
        /// A contact's General section holds only the folder, the description and the tags. As with
        /// connections, the container is left out when every row was skipped.
        /// </summary>
        private static void WriteGeneralSectionContact(Connection connection, StringBuilder body)
        {
            StringBuilder innerBody = new StringBuilder();

            if (connection.GroupMain != connection.Name)
            {
                WriteRow("Group", UIResources.lblFolder, connection.GroupMain, innerBody);
            }

            WriteConnectionDescription(connection, innerBody);
            WriteConnectionKeywords(connection, innerBody);

            if (string.IsNullOrEmpty(innerBody.ToString()))
            {
                return;
            }

            WriteItemContentStart("General", body);
            body.Append(innerBody);
            WriteItemContentEnd(body);
        }

        /// <summary>
        /// A data entry's General section adds a website link, the expiration date, tags, the
        /// employee and the host (as a link) to the folder and description rows. It is left out
        /// when nothing was written.
        /// </summary>
        private static void WriteGeneralSectionDataEntry(Connection connection, StringBuilder body)
        {
            StringBuilder innerBody = new StringBuilder();

            if (connection.GroupMain != connection.Name)
            {
                WriteRow("Folders", UIResources.lblFolder, connection.GroupMain, innerBody);
            }

            WriteConnectionDescription(connection, innerBody);
         
            string linkHref = new[] { connection.DataEntry.DownloadUrl, connection.DataEntry.Url, connection.DataEntry.UrlMain }.FirstOrDefault(x => !string.IsNullOrEmpty(x));
            WriteRowHref("DescriptionUrl", UIResources.lblWebsite, linkHref, innerBody);
            WriteRowDate("Expiration", UIResources.lblExpiration, connection.MetaInformation.Expiration, innerBody, false);
            WriteConnectionKeywords(connection, innerBody);

            WriteRow("Employee", UIResources.lblEmployee, connection.DataEntry.Employee, innerBody);
            WriteRowHref("MachineName", UIResources.lblHost, connection.DataEntry.Host, innerBody);
            
            if (string.IsNullOrEmpty(innerBody.ToString()))
            {
                return;
            }

            WriteItemContentStart("General", body);
            body.Append(innerBody);
            WriteItemContentEnd(body);
        }
        #endregion

        /// <summary>
        /// A record's own small image is embedded as a base64 PNG. Without it, the SVG named by the
        /// record is loaded with its descriptor's palette; when that is empty, a custom SVG in the
        /// custom image's color is used. The image markup is inserted raw, while the expanded name
        /// and the type name are encoded.
        /// </summary>
        private static void WriteTitleSection(Connection connection, StringBuilder body, HtmlExportParameters parameters)
        {
            string imageData;

            if (connection.SmallImage != null)
            {
                imageData = $"<image src=\"data:image/png;base64,{GetImageToBase64(connection.SmallImage)}\" />";
            }
            else
            {
                var descriptor = ConnectionTypeManager.GetDescriptor(connection);
                // When no descriptor is found, a fixed palette value is passed in its place.
                imageData = ImageResources.GetSvgRaw(connection.SvgName, descriptor?.ImagePaletteType ?? (ImagePaletteType)6);
                if (string.IsNullOrEmpty(imageData)) // from custom images
                {
                    string color = CustomImageManager.GetCustomImageColorHex(connection.ImageName);
                    imageData = ImageResources.GetCustomSvgRaw(connection.SvgName, color);
                }
            }

            // The state banner is written before the header div, so it appears above the record's
            // title on the page.
            WriteWarningMessage(connection, body, parameters);
            body.AppendLine("<div class=\"dashboard-header\">");
            body.AppendFormat( "  <div class=\"image-container\">\n" +
                                "                        {0}\n" +
                                "\t                </div>\n" +
                                "\t                <span class=\"dashboard-header_title\">\n" +
                                "\t\t                <span class=\"title-style\">{1}</span>\n" +
                                "\t\t                <small>{2}</small>\n" +
                                "\t                </span>", imageData, HtmlUtils.HtmlEncode(connection.NameExpanded ?? string.Empty), HtmlUtils.HtmlEncode(ConnectionTypeManager.GetTypeName(connection) ?? string.Empty));
            body.AppendLine("\n                </div>");
        }
    }
}
