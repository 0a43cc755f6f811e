using Client.Views.Embedded;
using Daldevel.Protocols;
using Daldevel.RemoteDesktopManager.Business;

namespace Daldevel.RemoteDesktopManager.Managers
{
	/// <summary>
	/// Logs off the remote session of an entry before it is disconnected.
	/// </summary>
	public static class LogOffManager
	{
		/// <summary>
		/// Runs the view's log-off macro; disconnect tells that the session is closed right after.
		/// </summary>
		public static void LogOffConnection(Connection connection, bool disconnect, BaseEmbeddedView view)
		{
			LogManager.LogDebug("Log off " + connection.Name);
			view?.LogOffMacro();
		}
	}

	/// <summary>
	/// The logs the program keeps of a session by itself, beside the log an entry asks for in
	/// Terminal.LogPath.
	/// </summary>
	public static class SessionLogsManager
	{
		/// <summary>
		/// The program keeps no session log of its own, so there is none to delete; the entry's
		/// own log is handled by the terminal view.
		/// </summary>
		public static void DeleteLogFile(Connection connection)
		{
		}
	}

	/// <summary>
	/// Settings of the terminal sessions.
	/// </summary>
	public static class NativeSshManager
	{
		/// <summary>
		/// Neither the entries nor the options hold syntax-colouring rules, so the terminal keeps
		/// its own colours.
		/// </summary>
		public static void SetSyntaxColoring(TerminalControl terminalControl)
		{
		}
	}
}
