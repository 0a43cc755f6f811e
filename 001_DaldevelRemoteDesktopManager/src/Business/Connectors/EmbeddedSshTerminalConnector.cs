using System;
using System.IO;
using System.Runtime.InteropServices;
using Daldevel.Protocols;
using Daldevel.Utils;

namespace Daldevel.RemoteDesktopManager.Business.Connectors
{
    /// <summary>
    /// Fills a terminal from an SSH or Telnet entry.
    /// </summary>
    public static class EmbeddedSshTerminalConnector
    {
        /// <summary>
        /// Host, port, protocol and credentials of the entry. A private key held in the entry
        /// (PrivateKeyData) is written to a file readable by the user only, whose name goes to
        /// Terminal.PrivateKeyFileName; the terminal view deletes it once connected.
        /// </summary>
        public static void SetTerminal(SshTerminal terminal, Connection connection)
        {
            SessionCredentials credentials = SessionCredentials.Resolve(connection, connection.HostUserName, connection.HostDomain, connection.HostPassword);
            terminal.Protocol = connection.ConnectionType == ConnectionType.Telnet ? TerminalProtocol.Telnet : TerminalProtocol.Ssh;
            terminal.Host = connection.Host;
            terminal.Port = connection.HostPort;
            terminal.UserName = credentials.UserName;
            terminal.Password = string.IsNullOrEmpty(credentials.Password) ? null : credentials.Password.ToSecretString();

            if (!string.IsNullOrEmpty(connection.Terminal.PrivateKeyData))
            {
                string fileName = Path.Combine(Path.GetTempPath(), "rdm-key-" + Guid.NewGuid().ToString("N"));
                File.Create(fileName).Close();
                chmod(fileName, 0x180); // 0600: ssh refuses a key that others can read.
                File.WriteAllText(fileName, connection.Terminal.PrivateKeyData.Replace("\r\n", "\n").TrimEnd('\n') + "\n");
                connection.Terminal.PrivateKeyFileName = fileName;
            }
            terminal.PrivateKeyFileName = connection.Terminal.PrivateKeyFileName;
        }

        [DllImport("libc", SetLastError = true)]
        private static extern int chmod(string path, uint mode);
    }
}
