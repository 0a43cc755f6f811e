/*
 * Holds a settable convert-dialog result: a cancel flag, the new entry name, and whether to keep
 * the entry in the same group.
 */
namespace Daldevel.RemoteDesktopManager.Services
{
    public interface IRefactoringConvertToResult
    {
        bool Canceled { get; set; }

        string EntryName { get; set; }

        bool KeepInTheSameGroup { get; set; }           
    }
}
