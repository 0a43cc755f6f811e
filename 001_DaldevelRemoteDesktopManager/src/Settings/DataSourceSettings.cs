namespace Daldevel.RemoteDesktopManager.Settings
{
    /// <summary>
    /// Settings that a data source imposes on its users; a local source imposes none.
    /// </summary>
    public class DataSourceSettings
    {
        public bool DisableLocalPassword { get; set; }
    }
}
