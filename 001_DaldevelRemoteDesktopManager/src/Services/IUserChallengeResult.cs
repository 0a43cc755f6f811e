/*
 * Read-only outcome of a user challenge: a cancel flag plus a friendly name and text.
 */
namespace Daldevel.RemoteDesktopManager.Services
{
    public interface IUserChallengeResult
    {
        bool Cancel { get; }
        string FriendlyName { get; }
        string FriendlyText { get; }
    }
}
