/*
 * Manages RoleEntity roles: lists roles or role names, maps role IDs to names, deletes roles, and
 * saves a role with user-group Guids and a SaveRoleElement selector.
 */
using System;
using Daldevel.RemoteDesktopManager.Business.Entities;

namespace Daldevel.RemoteDesktopManager.Services
{
    public interface IRoleService : IService
    {
        bool DeleteRole(RoleEntity role);

        string[] GetAllRoleNames();

        RoleEntity[] GetAllRoles();

        string[] GetRoleNames(string[] roleIDs);

        SaveDataRowResult SaveRole(RoleEntity role, Guid[] userGroupInfos, SaveRoleElement saveElement);
    }
}
