using System;
using Daldevel.RemoteDesktopManager.Business;

namespace Daldevel.RemoteDesktopManager.Managers
{
    /// <summary>
    /// The text typed in the search box and the rule that an entry matches it.
    /// </summary>
    public static class FilterManager
    {
        public static string Filter { get; set; } = string.Empty;

        public static string LastAppliedFilter { get; set; } = string.Empty;

        /// <summary>
        /// An entry matches when its name or host contains the filter, ignoring case. withGroup
        /// also matches on the folder path. No entry (such as the root row) does not match.
        /// </summary>
        public static bool Include(Connection connection, bool withGroup)
        {
            if (string.IsNullOrEmpty(Filter))
            {
                return true;
            }
            if (connection == null)
            {
                return false;
            }
            return Contains(connection.Name) || Contains(connection.Host) || (withGroup && Contains(connection.Group));
        }

        private static bool Contains(string value) => value != null && value.IndexOf(Filter, StringComparison.OrdinalIgnoreCase) >= 0;
    }
}
