/*
 * Declares writers that append the HTML of exported entries to StringBuilder buffers instead of
 * returning text.
 */
using System.Text;
using Daldevel.RemoteDesktopManager.Business;

namespace Daldevel.RemoteDesktopManager.Services
{
    /// <summary>
    /// Contract for the html export service.
    /// </summary>
    public interface IHtmlExportService : IService
    {
        void WriteItemContentStart(string htmlStyleName, StringBuilder div);

        void WriteItemContentEnd(StringBuilder div);

        /// <summary>
        /// By default a password row is not revealable, is HTML-encoded, and does not keep line
        /// breaks.
        /// </summary>
        void WriteRowPassword(string className, string label, string value, HtmlExportParameters parameters, StringBuilder body, bool allowRevealPassword = false, bool htmlEncode = true, bool preserveLineBreaks = false);
    }
}
