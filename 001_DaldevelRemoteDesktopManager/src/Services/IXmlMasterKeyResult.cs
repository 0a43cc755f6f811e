/*
 * Read-only outcome of a master-key prompt: a canceled flag and the key.
 */
using System.Windows.Forms;

namespace Daldevel.RemoteDesktopManager.Services
{
    public interface IXmlMasterKeyResult
    {
        bool Canceled { get; }

        string MasterKey { get; }
    }
}
