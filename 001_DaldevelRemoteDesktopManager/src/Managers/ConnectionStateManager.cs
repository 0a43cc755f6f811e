using System;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Business.DataSources;

namespace Daldevel.RemoteDesktopManager.Managers
{
    /// <summary>
    /// Check-out and edit locks of entries. They need a server data source; on a local source
    /// the feature is not supported and no entry is ever checked out or locked.
    /// </summary>
    public static class ConnectionStateManager
    {
        public static bool IsSupported => false;

        public static ConnectionStateInformationDetail[] ConnectionStateInformations => null;

        public static bool IsCheckOutFromCurrentUser(Connection connection) => false;

        public static bool IsAutomaticCheckOut(Connection connection) => false;

        public static bool HasCheckedOutEntriesByUser(Guid userInfoId) => false;

        public static bool IsNotSupportedCheckOut(Connection connection) => true;

        public static bool IsRequiredCheckOutFulfilled(Connection connection) => true;

        public static bool ClearCurrentUserLockEdit(ConnectionStateInformationDetail detail) => false;

        public static void RefreshConnectionStates()
        {
        }

        public static void LockEdit(Connection connection)
        {
        }
    }
}
