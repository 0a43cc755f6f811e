namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// An entry to edit, and whether it is new.
    /// </summary>
    public class ConnectionEditorParameters
    {
        public Connection Connection { get; set; }

        public bool IsNew { get; set; }
    }
}
