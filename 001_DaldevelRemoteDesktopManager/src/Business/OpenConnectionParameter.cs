namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// How an entry is to be opened.
    /// </summary>
    public class OpenConnectionParameter
    {
        public OpenConnectionParameter(OpenConnectionMode openConnectionMode)
        {
            this.OpenConnectionMode = openConnectionMode;
        }

        public OpenConnectionMode OpenConnectionMode { get; }
    }
}
