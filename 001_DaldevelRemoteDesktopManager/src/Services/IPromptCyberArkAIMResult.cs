/*
 * Holds a prompt result: a cancel flag and the entered result string.
 */
namespace Daldevel.RemoteDesktopManager.Services
{
    public interface IPromptCyberArkAIMResult
    {
        bool Canceled { get; }

        string Result { get; }
    }
}
