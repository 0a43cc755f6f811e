namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// Whether a change may be saved, and why not.
    /// </summary>
    public class CanSaveResult
    {
        public CanSaveResult(bool result, string message = null)
        {
            this.Result = result;
            this.Message = message;
        }

        public bool Result { get; }

        public string Message { get; }
    }
}
