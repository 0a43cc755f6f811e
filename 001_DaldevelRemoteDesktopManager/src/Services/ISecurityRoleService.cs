/*
 * Answers permission questions. Per-Connection checks cover editing, security, inventory reports,
 * remote tools, connection history and password viewing. HasAccess covers both data-source rights
 * and connection rights. GetInheritedAccessInfo returns InheritedRoleInfo for one right on a
 * connection, FormatRoles builds a string from role names, and UserHasRole tests membership by
 * user ID and name.
 */
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Managers;

namespace Daldevel.RemoteDesktopManager.Services
{
    public interface ISecurityRoleService : IService
    {
        bool CanEdit(Connection connection);

        bool CanEditSecurity(Connection connection);

        bool CanExecuteInventoryReport(Connection connection);

        bool CanExecuteRemoteTools(Connection connection);

        bool CanViewConnectionHistory(Connection connection);

        bool CanViewPassword(Connection connection);

        bool CanViewPasswordHistory(Connection connection);

        string FormatRoles(string[] roles);

        InheritedRoleInfo GetInheritedAccessInfo(Connection connection, SecurityRoleRight right);

        bool HasAccess(SecurityRoleDataSourceRight right);

        bool HasAccess(Connection connection, SecurityRoleRight right);

        bool UserHasRole(string[] roles, string userInfoID, string userName);
    }
}
