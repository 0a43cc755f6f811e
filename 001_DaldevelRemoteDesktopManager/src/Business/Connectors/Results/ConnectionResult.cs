using System;

namespace Daldevel.RemoteDesktopManager.Business.Connectors.Results
{
    /// <summary>
    /// Outcome of opening an entry.
    /// </summary>
    public class ConnectionResult
    {
        public ConnectionResult(Connection connection)
        {
            this.Connection = connection;
        }

        public Connection Connection { get; }

        public bool Success { get; set; }

        public string ErrorMessage { get; set; }
    }

    /// <summary>
    /// An entry opened in a tab of the main window, with the mode it was asked for.
    /// </summary>
    public class EmbeddedConnectionResult : ConnectionResult
    {
        public EmbeddedConnectionResult(Connection connection, OpenConnectionMode mode) : base(connection)
        {
            this.OpenConnectionMode = mode;
        }

        public OpenConnectionMode OpenConnectionMode { get; }
    }

    public class RefreshConnectionResult
    {
        public Connection Connection { get; set; }

        public bool HasRefreshed { get; set; }
    }
}
