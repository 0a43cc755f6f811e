/*
 * Gives the rest of the program static access to the personal vault by forwarding every member to
 * the PrivateConnectionService held by Kernel. Nothing is cached here. Each call reads
 * Kernel.PrivateConnectionService again, so a service replaced in Kernel is used from the next
 * call on.
 */
using Daldevel.RemoteDesktopManager.Services.Local;
using System;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Business.DataSources;
using Daldevel.RemoteDesktopManager.Services;

namespace Daldevel.RemoteDesktopManager.Managers
{
    /// <summary>
    /// Static access to the personal vault; the body is PrivateConnectionService.
    /// </summary>
    public static class PrivateConnectionManager
    {
        /// <summary>
        /// The cast throws InvalidCastException if Kernel holds any other type, and every member
        /// below goes through it.
        /// </summary>
        private static PrivateConnectionService Service => (PrivateConnectionService)Kernel.PrivateConnectionService;

        public static bool IsCurrent => Service.IsCurrent;

        public static bool IsSupported => Service.IsSupported;

        public static Connection[] Connections => Service.Connections;

        public static BaseConnectionDataSource PrivateDataSource => Service.PrivateDataSource;

        public static Connection[] ConnectionsNoMultiGroup() => Service.ConnectionsNoMultiGroup();

        /// <summary>
        /// The Guid is handed on in its string form, since the service looks entries up by text.
        /// </summary>
        public static Connection FindConnection(Guid id, string groupMain) => Service.FindConnection(id.ToString());

        public static Connection FindConnectionGroup(string groupName, bool allowNull) => Service.FindConnectionGroup(groupName, allowNull);

        public static Connection[] FindConnectionsInGroup(string groupName) => Service.FindConnectionsInGroup(groupName);

        public static void Refresh() => Service.Refresh();
    }
}
