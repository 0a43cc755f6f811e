using Daldevel.RemoteDesktopManager.Business.Options;

namespace Daldevel.RemoteDesktopManager.Managers
{
    /// <summary>
    /// Static access to the options; the body is OptionService.
    /// </summary>
    public static class OptionManager
    {
        public static Options Options => (Options)Kernel.OptionService.Options;

        public static void SaveOptions(bool forceSave)
        {
            Kernel.OptionService.SaveOptions(forceSave);
        }
    }
}
