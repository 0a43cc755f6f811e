using Daldevel.RemoteDesktopManager.Business;

namespace Daldevel.RemoteDesktopManager
{
    /// <summary>
    /// A window of the program.
    /// </summary>
    public interface IForm
    {
    }

    /// <summary>
    /// A node of a tree list, with its children.
    /// </summary>
    public interface ITreeListNode
    {
        ITreeListNode[] Nodes { get; }
    }

    /// <summary>
    /// A node that carries a tag: a folder path, or an entry.
    /// </summary>
    public interface ITagNode
    {
        object Tag { get; }
    }

    public interface ITreeList
    {
        ITreeListNode[] Nodes { get; }
    }
}

namespace Daldevel.RemoteDesktopManager.Forms
{
    /// <summary>
    /// What the core asks of the main window.
    /// </summary>
    public interface IMainForm : IForm
    {
        bool ExecutingFirstLoad { get; set; }

        Connection CurrentConnection { get; }

        Connection[] CurrentConnectionsWithGroups { get; }

        void LoadAllConnectionView(bool saveState);

        void RefreshView(bool checkOnline);

        void SetControlStates();

        void RefreshSelectedDataSource();

        void RefreshDashboard();
    }
}
