/*
 * User-account service contract layered on IService: it lists users as UserEntity arrays, deletes
 * and saves them, resolves a user name from a user-info Guid, and supplies name and Guid pairs for
 * a combo box. SaveUser takes the edit flag, password, custom data, group Guids and save element
 * in one call and returns a SaveDataRowResult.
 */
using System;
using System.Collections.Generic;
using System.Data;

using Daldevel.RemoteDesktopManager.Business;

using Daldevel.RemoteDesktopManager.Business.Entities;
using Daldevel.RemoteDesktopManager.Business.DataSources;

using Daldevel.RemoteDesktopManager.Settings;
using Daldevel.RemoteDesktopManager.Managers;

using System.Security;

namespace Daldevel.RemoteDesktopManager.Services
{
    public interface IUserService : IService
    {

        DataTable CreateUserInfoDataTable();

        bool DeleteUser(UserEntity user);

        /// <summary>
        /// Callers that omit useCache pass true.
        /// </summary>
        UserEntity[] GetAllUsers(bool useCache = true);

        string GetUserNameByUserInfoID(Guid userInfoID);

        List<KeyValuePair<string, Guid>> GetUserNamesForComboBox();

        SaveDataRowResult SaveUser(UserEntity user, bool editMode, string password, SecuritySubDataSource.SaveUserInfoCustomData customData, Guid[] userGroupInfos, SaveUserElement saveElement);

        bool UserInfoDuplicateExists(string name, string existingID, ISecurityManager manager);
    }
}
