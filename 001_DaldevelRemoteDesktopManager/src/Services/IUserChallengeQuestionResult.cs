/*
 * Read-only answer to a challenge question: a cancel flag and the typed response.
 */
namespace Daldevel.RemoteDesktopManager.Services
{
    public interface IUserChallengeQuestionResult
    {
        bool Cancel { get; }
        string Response { get; }
    }
}
