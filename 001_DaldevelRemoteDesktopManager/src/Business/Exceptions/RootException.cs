using System;

namespace Daldevel.RemoteDesktopManager.Business.Exceptions
{
    /// <summary>
    /// The root of the tree cannot be read, as when no data source is loaded.
    /// </summary>
    public class RootException : Exception
    {
        public RootException(string message) : base(message)
        {
        }
    }
}
