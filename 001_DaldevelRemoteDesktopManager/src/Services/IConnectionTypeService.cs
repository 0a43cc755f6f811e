using Daldevel.RemoteDesktopManager.Business;

namespace Daldevel.RemoteDesktopManager.Services
{
    /// <summary>
    /// Contract for the registry of the kinds of entry.
    /// </summary>
    public interface IConnectionTypeService : IService
    {
        IConnectionTypeDescriptor Find(Connection connection);

        IConnectionTypeDescriptor GetDescriptor(Connection connection);

        bool IsSupported(Connection connection);

        bool SupportOpen(ConnectionType connectionType, string subType);
    }
}
