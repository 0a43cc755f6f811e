using Daldevel.Utils;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// The terminal entries in their PuTTY-like form (Telnet, sub mode 0).
    /// </summary>
    public static class PuttyConnectionTypeDescriptor
    {
        /// <summary>
        /// Types the entry's after-connect commands into its open terminal.
        /// </summary>
        public static void SendCommands(Connection connection)
        {
            TerminalConfiguration terminal = connection.Terminal;
            if (!terminal.AfterConnectMacros.IsNullOrEmpty())
            {
                foreach (string macro in terminal.AfterConnectMacros)
                {
                    Kernel.SendKeyService.Send(terminal.AfterConnectMacroEnterAfterCommand ? macro + "{ENTER}" : macro, 200, terminal.AfterConnectMacroDelay, connection, connection.AllowPasswordVariable);
                }
            }
        }
    }
}
