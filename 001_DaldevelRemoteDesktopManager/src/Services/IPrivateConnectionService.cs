/*
 * Gives access to private connection entries as several Connection arrays, including a cache, a
 * view with sub-connections, and credential entries. Lookups work by ID, name or group. Status
 * flags report whether the store is supported, ready, current and read-only. SaveConnectionContent
 * writes a raw content string.
 */
using Daldevel.RemoteDesktopManager.Business;

namespace Daldevel.RemoteDesktopManager.Services
{
    public interface IPrivateConnectionService : IService
    {
        Connection[] Connections { get; }

        Connection[] ConnectionsCache { get; }

        Connection[] ConnectionWithSubConnections { get; }

        Connection[] CredentialsAndCredentialDataEntries { get; }

        int EntryCount { get; }

        bool IsCurrent { get; }

        bool IsReadOnly { get; }

        bool IsReady { get; }

        bool IsSupported { get; }

        Connection[] ConnectionsNoMultiGroup();

        Connection FindConnection(string connectionId);

        /// <summary>
        /// allowNull defaults to true.
        /// </summary>
        Connection FindConnectionGroup(string groupName, bool allowNull = true);

        string FindConnectionIDByName(string name);

        Connection[] FindConnectionGroups(string groupName);

        Connection[] FindConnectionsInGroup(string groupName);

        string GetPrivateConnectionCacheID();

        bool IsPrivateConnection(Connection connection);

        void Refresh();

        void SaveConnectionContent(string content);
    }
}
