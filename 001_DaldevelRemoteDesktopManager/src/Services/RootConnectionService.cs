using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Business.Exceptions;

namespace Daldevel.RemoteDesktopManager.Services.Local
{
    /// <summary>
    /// The root entry of the tree. A local data source keeps no settings on its root, so the
    /// root is an entry that only carries the name of the current data source.
    /// </summary>
    public class RootConnectionService : IRootConnectionService
    {
        private Connection rootConnection;

        public bool CanAddInRoot => true;

        public bool CanEditRoot => false;

        public bool HasCredentialRoot => false;

        public bool HasRootConnection => true;

        public Connection RootConnection
        {
            get
            {
                if (Kernel.ConnectionService.DataSource == null)
                {
                    throw new RootException("No data source is loaded.");
                }
                return this.rootConnection ?? new Connection { ConnectionType = ConnectionType.Group, Name = Kernel.ConnectionService.DataSource.Name };
            }
            set => this.rootConnection = value;
        }

        public void Clear()
        {
            this.rootConnection = null;
        }

        public void Save(Connection connection)
        {
            this.rootConnection = connection;
        }
    }
}
