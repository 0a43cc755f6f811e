using System;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// A session that is open, from the time it was opened until it is closed.
    /// </summary>
    public class OpenedConnection
    {
        private readonly Action close;

        public OpenedConnection(Connection connection, Action close)
        {
            this.ConnectionID = connection.ID;
            this.Title = connection.Name;
            this.StartTime = DateTime.Now;
            this.Embedded = true;
            this.close = close;
        }

        public Guid ConnectionID { get; }

        public string Title { get; }

        public DateTime StartTime { get; }

        public bool Embedded { get; }

        public void Close()
        {
            this.close();
        }
    }
}
