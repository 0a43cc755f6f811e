using System;
using System.Xml.Serialization;
using Core.Graphics;
using Daldevel.RemoteDesktopManager.Business.Entities;

namespace Daldevel.RemoteDesktopManager.Business.DataSources
{
    /// <summary>
    /// A place entries are loaded from and saved to. The data-source list in the options holds
    /// these, serialised with their settings; the concrete kinds add where they keep the entries.
    /// </summary>
    [Serializable]
    [XmlInclude(typeof(BaseXmlConnectionDataSource))]
    public abstract class BaseConnectionDataSource : IDisposable
    {
        public Guid ID { get; set; } = Guid.NewGuid();

        public string Name { get; set; }

        public string RepositoryID { get; set; }

        public bool MasterPasswordEnabled { get; set; }

        /// <summary>
        /// The source opened at start when the last one is reopened.
        /// </summary>
        public bool IsDefault { get; set; }

        [XmlIgnore]
        public RepositoryEntity Repository { get; set; }

        [XmlIgnore]
        public bool UserCancelled { get; set; }

        [XmlIgnore]
        public bool IsOfflineCacheDirty { get; set; }

        [XmlIgnore]
        public string ConnectionCacheVersion { get; set; }

        [XmlIgnore]
        public string ConnectionCacheID { get; set; }

        [XmlIgnore]
        public BaseOfflineEngine OfflineEngine { get; set; }

        [XmlIgnore]
        public abstract DataSourceType DataSourceType { get; }

        [XmlIgnore]
        public virtual IImage ImageSmall => ImageResources.DataSourceXmlSmall;

        [XmlIgnore]
        public virtual bool IsDataSourceSettingsSupported => false;

        [XmlIgnore]
        public virtual bool IsEnterpriseDataSource => false;

        [XmlIgnore]
        public virtual bool IsOffline => false;

        [XmlIgnore]
        public virtual bool SupportsChildGroupRename => false;

        [XmlIgnore]
        public SecuritySubDataSource Security { get; } = new SecuritySubDataSource();

        [XmlIgnore]
        public StateSubDataSource State { get; } = new StateSubDataSource();

        public abstract Connection[] GetConnections();

        public abstract void SaveConnection(Connection connection, ConnectionDataSourceDestination destination = ConnectionDataSourceDestination.Auto);

        public abstract void DeleteConnection(Connection connection);

        public virtual void BeginBatch()
        {
        }

        public virtual void EndBatch()
        {
        }

        /// <summary>
        /// Forgets what is known of the logged user; this kind keeps nothing.
        /// </summary>
        public virtual void RestUserCache()
        {
        }

        public BaseConnectionDataSource Clone()
        {
            BaseConnectionDataSource clone = (BaseConnectionDataSource)this.MemberwiseClone();
            clone.OfflineEngine = null;
            clone.Repository = null;
            return clone;
        }

        public virtual void Dispose()
        {
        }

        public override string ToString() => this.Name;
    }

    /// <summary>
    /// Security layer of a data source. Vaults, users and roles need a server; a local source
    /// has none, so every feature answers unsupported.
    /// </summary>
    public partial class SecuritySubDataSource
    {
        public bool IsSupported => false;

        public bool IsGetRepositoryNameSupported => false;

        public bool IsRepositorySupported => false;

        public bool IsTransferRepositorySupported => false;

        public bool IsRepositorySwitchSupported => false;

        public bool IsUserSupported => false;

        public bool DeleteRepository(Guid repositoryID, Guid? newRepositoryID) => false;

        public RepositoryEntity[] GetRepositories(bool useCache) => new RepositoryEntity[0];

        public bool IsRepositoryEmpty(Guid repositoryID) => true;

        public SaveDataRowResult SaveRepository(RepositoryEntity repository) => SaveDataRowResult.Failure;
    }

    /// <summary>
    /// Check-out and edit locks of a data source; a local source keeps none.
    /// </summary>
    public class StateSubDataSource
    {
        public ConnectionStateInformationDetail GetLockEdit(string connectionId) => null;

        public void ReleaseLockEdit(Guid connectionId)
        {
        }

        public void CheckIn(Guid connectionId)
        {
        }
    }

    public class ConnectionStateInformationDetail
    {
        public Guid ConnectionID { get; set; }

        public ConnectionStateType State { get; set; }

        public string CreationLoggedUserName { get; set; }
    }

    public abstract class BaseOfflineEngine
    {
        public string Version { get; set; }

        public Guid CacheID { get; set; }

        public string OfflineHash { get; set; }

        public OfflineSecurityInfo SecurityInfoObject { get; set; }

        public object WebServerInfo { get; set; }
    }

    public class OfflineSecurityInfo
    {
        public string OfflineHash { get; set; }
    }

    /// <summary>
    /// A data source on a server; none is built here, the type only names the kind.
    /// </summary>
    public interface IRDMSConnectionDataSource
    {
        IRDMSClient Client { get; }
    }

    public interface IRDMSClient
    {
        void ResetServerCache(ServerCacheElement element);
    }

    public enum ServerCacheElement
    {
        All
    }

    public abstract class RDMSConnectionDataSource : BaseConnectionDataSource, IRDMSConnectionDataSource
    {
        public abstract IRDMSClient Client { get; }

        public RDMSServerInfo ServerInfo { get; } = new RDMSServerInfo();
    }

    public class RDMSServerInfo
    {
        public bool SupportsChildGroupRename { get; set; }
    }
}
