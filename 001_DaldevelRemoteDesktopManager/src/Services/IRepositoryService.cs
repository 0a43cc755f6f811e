/*
 * Manages RepositoryEntity records: list, save, delete, and check for emptiness or name clashes.
 * It also exposes the current, default, global and none IDs. The current and default IDs are
 * strings, while the global and none IDs are Guids. When deleting, the replacement ID is nullable.
 */
using Daldevel.RemoteDesktopManager.Business.Entities;
using Daldevel.RemoteDesktopManager.Managers;
using System;

namespace Daldevel.RemoteDesktopManager.Services
{
    public interface IRepositoryService : IService
    {
        string DefaultRepositoryIDString { get; }

        Guid GlobalRepositoryID { get; }

        bool IsSupported { get; }

        Guid NoneRepositoryID { get; }

        string RepositoryID { get; }

        bool IsLocked { get; set; }

        bool DeleteRepository(Guid repositoryID, Guid? newRepositoryID);

        RepositoryEntity[] GetAllRepositories();

        bool IsRepositoryEmpty(Guid repositoryID);

        bool RepositoryNameExists(string name, string repositoryId, ISecurityManager manager);

        SaveDataRowResult SaveRepository(RepositoryEntity repository);
    }
}
