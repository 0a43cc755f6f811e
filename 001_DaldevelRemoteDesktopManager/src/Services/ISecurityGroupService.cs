/*
 * Checks add, edit and delete permissions by security group Guid, and checks deletion for a named
 * group, returning a CanSaveResult.
 */
using Daldevel.RemoteDesktopManager.Business;
using System;

namespace Daldevel.RemoteDesktopManager.Services
{
    public interface ISecurityGroupService : IService
    {
        bool CanAdd(Guid securityGroupId);

        bool CanDelete(Guid securityGroupId);

        CanSaveResult CanDeleteInGroup(string group);

        bool CanEdit(Guid securityGroupId);
    }
}
