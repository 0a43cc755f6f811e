/*
 * Holds the root Connection, which can be set or saved, with flags for adding under it, editing
 * it, and whether a root or credential root exists, plus Clear.
 */
using Daldevel.RemoteDesktopManager.Business;

namespace Daldevel.RemoteDesktopManager.Services
{
    public interface IRootConnectionService : IService
    {
        bool CanAddInRoot { get; }

        bool CanEditRoot { get;  }

        bool HasCredentialRoot { get; }

        bool HasRootConnection { get; }

        Connection RootConnection { get; set; }

        void Clear();

        void Save(Connection connection);
    }
}
