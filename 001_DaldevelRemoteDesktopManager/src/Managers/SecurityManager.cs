using System;
using Daldevel.RemoteDesktopManager.Business;

namespace Daldevel.RemoteDesktopManager.Managers
{
    /// <summary>
    /// Rights of the logged user. A local data source has no users or roles: its one user owns
    /// every entry, with every right, except adding into a folder that refuses new entries.
    /// </summary>
    public static class SecurityManager
    {
        public static bool IsAdministrator => true;

        public static Guid UserInfoID => Guid.Empty;

        public static bool CanExport => true;

        public static bool CanImport => true;

        public static bool AllowAdd => true;

        public static CanSaveResult CanEdit(Connection connection) => new CanSaveResult(connection != null);

        public static bool CanViewPassword(Connection connection) => connection != null;

        public static bool EnableEdit(Connection connection) => connection != null;

        public static bool EnableDelete(Connection connection) => connection != null;

        public static bool EnableAdd(Connection connectionWithGroup, bool isRootSelected) => isRootSelected || connectionWithGroup == null || connectionWithGroup.GroupDetails.AllowAddEntryInGroup;
    }
}
