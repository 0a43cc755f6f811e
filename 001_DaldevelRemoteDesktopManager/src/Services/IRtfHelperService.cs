/*
 * Converts an RTF string to plain text.
 */
namespace Daldevel.RemoteDesktopManager.Services
{
    public interface IRtfHelperService : IService
    {
        string ToText(string rtf);
    }
}
