using System;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// A vault as a role lists it.
    /// </summary>
    public class Repository
    {
        public Repository(Guid id)
        {
            this.ID = id;
        }

        public Guid ID { get; }
    }

    /// <summary>
    /// Whether a vault is locked, and the master password hash last confirmed for it.
    /// </summary>
    public class RepositorySecurity
    {
        public RepositorySecurity(Guid id, bool locked, byte[] lastConfirmedPasswordHash)
        {
            this.ID = id;
            this.Locked = locked;
            this.LastConfirmedPasswordHash = lastConfirmedPasswordHash;
        }

        public Guid ID { get; }

        public bool Locked { get; set; }

        public byte[] LastConfirmedPasswordHash { get; set; }
    }
}
