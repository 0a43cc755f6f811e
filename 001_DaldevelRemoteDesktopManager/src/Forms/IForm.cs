using Daldevel.RemoteDesktopManager.Business;

namespace Daldevel.RemoteDesktopManager.Forms
{
    /// <summary>
    /// A window of the program.
    /// </summary>
    public interface IForm
    {
    }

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
    }
}
