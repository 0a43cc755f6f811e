namespace Daldevel.RemoteDesktopManager.Services
{
    /// <summary>
    /// The running application.
    /// </summary>
    public static class Application
    {
        /// <summary>
        /// Ends the main loop, which ends the program.
        /// </summary>
        public static void Shutdown()
        {
            Gtk.Application.Quit();
        }
    }
}
