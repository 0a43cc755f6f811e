using Daldevel.RemoteDesktopManager.Business;

namespace Daldevel.RemoteDesktopManager.Forms
{
    /// <summary>
    /// A tree of entries that the main window shows.
    /// </summary>
    public interface ITreeConnectionSource
    {
        Connection CurrentConnection { get; }

        Connection[] CurrentConnectionsWithGroups { get; }

        string CurrentGroup { get; }

        void CollapseAll();

        void ExpandAll();
    }

    /// <summary>
    /// Something that lists entries.
    /// </summary>
    public interface IConnectionSource
    {
        Connection CurrentConnection { get; }
    }
}

namespace Daldevel.RemoteDesktopManager
{
    /// <summary>
    /// What a tree of entries shows.
    /// </summary>
    public enum ConnectionViewMode
    {
        Folder,
        Favorites,
        PrivateData
    }
}
