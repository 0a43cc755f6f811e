using Daldevel.RemoteDesktopManager.Business;

namespace Daldevel.RemoteDesktopManager.Managers
{
    /// <summary>
    /// The favorites list; this program shows no such list, so it is never current.
    /// </summary>
    public static class FavoriteManager
    {
        public static bool IsCurrent => false;
    }

    /// <summary>
    /// The most recently used list; this program shows no such list, so it is never current.
    /// </summary>
    public static class MRUConnectionManager
    {
        public static bool IsCurrent => false;
    }

    /// <summary>
    /// Play lists of sessions to reopen; the sessions open at quit are remembered in the options.
    /// </summary>
    public static class PlayListManager
    {
        public static void SaveOpenedConnections()
        {
            OptionManager.Options.LastOpenedConnections = System.Array.ConvertAll(OpenedConnectionManager.OpenedConnections, o => o.ConnectionID);
        }
    }

    public static class DomainManager
    {
        /// <summary>
        /// "DOMAIN\user", or the user alone when there is no domain.
        /// </summary>
        public static string GetUserFullName(string domain, string user)
        {
            if (string.IsNullOrEmpty(domain) || string.IsNullOrEmpty(user))
            {
                return user;
            }
            return domain + "\\" + user;
        }
    }
}
