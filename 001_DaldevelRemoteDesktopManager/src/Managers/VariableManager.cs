/*
 * Fills in placeholder tokens of a text with the fields of one entry, returning the text untouched
 * when there is no entry or no token sign.
 */
using System;
using Daldevel.RemoteDesktopManager.Business;

namespace Daldevel.RemoteDesktopManager.Managers
{
    /// <summary>
    /// Replaces the $NAME$ variables of a text by the values of an entry.
    /// </summary>
    public static class VariableManager
    {
        public delegate string ProcessVariableAction(Connection connection);

        public static string ReplaceVariables(string value, Connection connection)
        {
            // A null or empty text, a null entry, or a text without any '$' comes back as the same
            // string without further work.
            if (string.IsNullOrEmpty(value) || connection == null || value.IndexOf('$') < 0)
            {
                return value;
            }
            // Replacement is plain and case-sensitive. With Name "web01", "ping $NAME$" gives
            // "ping web01", while "$name$" stays as written. A null field removes its token, since
            // String.Replace with a null new value deletes the matches.
            return value.Replace("$NAME$", connection.Name)
                .Replace("$HOST$", connection.Host)
                .Replace("$USERNAME$", connection.HostUserName)
                .Replace("$DOMAIN$", connection.HostDomain)
                .Replace("$GROUP$", connection.Group);
        }
    }
}
