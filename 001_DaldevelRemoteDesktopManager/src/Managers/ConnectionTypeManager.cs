/*
 * Passes questions about entry kinds to the type services that Kernel holds, looking them up on
 * every call. Descriptors are found either by kind and subtype or by entry. The two Support checks
 * turn a missing descriptor into false.
 */
using Daldevel.RemoteDesktopManager.Services.Local;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Services;

namespace Daldevel.RemoteDesktopManager.Managers
{
    /// <summary>
    /// Static access to the kinds of entry; the body is ConnectionTypeService.
    /// </summary>
    public static class ConnectionTypeManager
    {
        private static ConnectionTypeService Service => (ConnectionTypeService)Kernel.ConnectionTypeService;

        public static IConnectionTypeDescriptor Find(ConnectionType connectionType, string subType) => Service.Find(connectionType, subType);

        /// <summary>
        /// Makes the same call as GetDescriptor below, so both names give the same result.
        /// </summary>
        public static IConnectionTypeDescriptor Find(Connection connection) => Service.GetDescriptor(connection);

        public static IConnectionTypeDescriptor GetDescriptor(Connection connection) => Service.GetDescriptor(connection);

        /// <summary>
        /// Comparing the bool? with true makes a null descriptor read as false instead of throwing.
        /// </summary>
        public static bool SupportEmbedded(Connection connection) => Service.GetDescriptor(connection)?.SupportEmbedded == true;

        public static bool SupportFullScreen(ConnectionType connectionType, string subType) => Service.Find(connectionType, subType)?.SupportFullScreen == true;
    }

    /// <summary>
    /// Static access to the kinds of credential entry; the body is CredentialTypeService.
    /// </summary>
    public static class CredentialTypeManager
    {
        public static CredentialResolverConnectionTypeDescriptor Find(Connection connection) => Kernel.CredentialTypeService.Find(connection);

        /// <summary>
        /// Unlike the overload above, this one casts Kernel.CredentialTypeService to
        /// CredentialTypeService, which throws InvalidCastException for any other implementation.
        /// </summary>
        public static CredentialResolverConnectionTypeDescriptor Find(CredentialResolverConnectionType credentialType, string subType) => ((CredentialTypeService)Kernel.CredentialTypeService).Find(credentialType, subType);
    }
}
