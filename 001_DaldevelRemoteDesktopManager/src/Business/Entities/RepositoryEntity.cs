/*
 * Holds one vault's ID, name and settings; the stored master password hash is the only setting.
 */
using System;
using Core.Graphics;

namespace Daldevel.RemoteDesktopManager.Business.Entities
{
    /// <summary>
    /// A vault of a data source, with its settings.
    /// </summary>
    public class RepositoryEntity
    {
        public Guid ID { get; set; }

        /// <summary>
        /// Guid.ToString gives the 36-character hyphenated form, which is lowercased here.
        /// </summary>
        public string IDString => this.ID.ToString().ToLowerInvariant();

        public string Name { get; set; }

        public IImage LargeImage => ImageResources.RibbonRepositorySmall;

        public RepositorySettings RepositorySettings { get; set; } = new RepositorySettings();

        public override string ToString() => this.Name;
    }

    public class RepositorySettings
    {
        /// <summary>
        /// An empty hash never passes Managed.VerifyPassword, which needs exactly 48 bytes.
        /// </summary>
        public byte[] MasterPasswordHash { get; set; } = new byte[0];
    }

    public enum SaveDataRowResult
    {
        Success,
        Failure
    }
}
