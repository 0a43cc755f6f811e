/*
 * Web-browser service contract: it opens a URL in the default browser, a chosen browser, or one
 * set by a connection and its web settings, and each of these returns a ConnectionResult. It
 * extracts URLs and inserts basic-authentication credentials into them, with optional URL
 * encoding. It also reads a one-time-password result from a web connection and resolves custom
 * auto-fill settings for a connection.
 */
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Business.Connectors.Results;

using Daldevel.RemoteDesktopManager.Managers;

using Daldevel.RemoteDesktopManager.Business.Entities;

namespace Daldevel.RemoteDesktopManager.Services
{
    public interface IWebBrowserService : IService
    {
        string ExtractUrl(string url);

        OtpResult GetOtpResult(IWebConnection webConnection);

        string InsertBasicAuthentication(string url, string userName, string domain, string password, bool urlEncode);

        ConnectionResult OpenBrowser(string url);

        ConnectionResult OpenBrowser(string url, WebBrowserApplication application);

        ConnectionResult OpenBrowser(Connection connection, WebConnection webConnection, string url, WebBrowserApplication webBrowserApplication, OpenConnectionMode openConnectionMode);

        ConnectionResult OpenBrowserDefault(string url);

        void ResolveCustomAutoFillSettings(Connection connection);
    }
}
