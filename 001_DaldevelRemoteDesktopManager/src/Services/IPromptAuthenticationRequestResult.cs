/*
 * Holds a prompt result: a cancel flag and the Rebex SSH authentication request items.
 */
using Rebex.Net;

namespace Daldevel.RemoteDesktopManager.Services
{
    public interface IPromptAuthenticationRequestResult
    {
        bool Cancel { get; }

        SshAuthenticationRequestItemCollection Items { get; }
    }
}
