/*
 * Types a key string into the terminal of an entry's open session tab. Send resolves variables
 * and, if allowed, the password, then waits the initial delay. It then passes each piece from
 * Split to TerminalControl.SendText, waiting the interval between pieces. Split breaks the string
 * at brace key names, and FindTerminal searches the tab's widget tree for the first SshTerminal.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Daldevel.Protocols;
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Business.Connectors;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Services;
using Gtk;

namespace Client.Services
{
	/// <summary>
	/// Types keys into the terminal of an entry's open session. Text is typed as it is; a key
	/// name in braces ({ENTER}, {TAB}, {ESC}, {BACKSPACE}, {DELETE}, {UP}, {DOWN}, {LEFT},
	/// {RIGHT}, {HOME}, {END}, {{}, {}}) is typed as that key.
	/// </summary>
	public class SendKeyService : ISendKeyService
	{
		/// <summary>
		/// Key names map to the characters or escape sequences a terminal expects. Lookups use the
		/// upper-cased name, so {enter} works as well as {ENTER}.
		/// </summary>
		private static readonly Dictionary<string, string> Keys = new Dictionary<string, string>
		{
			{ "ENTER", "\r" }, { "TAB", "\t" }, { "ESC", "\u001b" }, { "BACKSPACE", "\u007f" }, { "BS", "\u007f" },
			{ "DELETE", "\u001b[3~" }, { "DEL", "\u001b[3~" }, { "UP", "\u001b[A" }, { "DOWN", "\u001b[B" },
			{ "RIGHT", "\u001b[C" }, { "LEFT", "\u001b[D" }, { "HOME", "\u001b[H" }, { "END", "\u001b[F" },
			{ "{", "{" }, { "}", "}" }
		};

		/// <summary>
		/// Matches a brace pair around either one brace or a run of letters. So {{} and {}} give
		/// the literal braces, and a name with a digit such as {F1} is not matched at all.
		/// </summary>
		private static readonly Regex KeyName = new Regex(@"\{(\{|\}|[A-Za-z]+)\}");

		public void Send(string keys, int initialDelay, int interval, Connection connection, bool allowPasswordVariable)
		{
			TerminalControl terminal = FindTerminal(connection);
			// With no open tab holding a terminal, or nothing to type, nothing is sent and no wait
			// happens.
			if (terminal == null || string.IsNullOrEmpty(keys))
			{
				return;
			}
			keys = VariableManager.ReplaceVariables(keys, connection);
			// $PASSWORD$ is only replaced when the caller allows it; otherwise it is typed as it
			// stands.
			if (allowPasswordVariable && keys.Contains("$PASSWORD$"))
			{
				keys = keys.Replace("$PASSWORD$", SessionCredentials.Resolve(connection, connection.HostUserName, connection.HostDomain, connection.HostPassword).Password);
			}
			Wait(initialDelay);
			bool first = true;
			foreach (string part in Split(keys))
			{
				// The interval goes between pieces, not before the first: three pieces wait
				// initialDelay once and interval twice.
				if (!first)
				{
					Wait(interval);
				}
				first = false;
				terminal.SendText(part);
			}
		}

		/// <summary>
		/// The runs of text and the keys, in order, as the terminal takes them.
		/// </summary>
		public static IEnumerable<string> Split(string keys)
		{
			// For ls{ENTER}a{{}b this yields ls, then the carriage return, then a{b as one run.
			StringBuilder text = new StringBuilder();
			int index = 0;
			foreach (Match match in KeyName.Matches(keys))
			{
				text.Append(keys, index, match.Index - index);
				index = match.Index + match.Length;
				// An unknown name such as {FOO} stays in the text exactly as typed.
				if (!Keys.TryGetValue(match.Groups[1].Value.ToUpperInvariant(), out string key))
				{
					text.Append(match.Value);
					continue;
				}
				// Escaped braces join the surrounding text instead of becoming a piece of their
				// own.
				if (match.Groups[1].Value == "{" || match.Groups[1].Value == "}")
				{
					text.Append(key);
					continue;
				}
				if (text.Length > 0)
				{
					yield return text.ToString();
					text.Clear();
				}
				yield return key;
			}
			text.Append(keys, index, keys.Length - index);
			if (text.Length > 0)
			{
				yield return text.ToString();
			}
		}

		private static TerminalControl FindTerminal(Connection connection)
		{
			Widget page = EmbeddedViewManager.FindSessionTab(connection) as Widget;
			// Depth-first search from the tab itself; a tab without an SshTerminal gives null.
			return Descendants(page).OfType<SshTerminal>().FirstOrDefault()?.TerminalControl;
		}

		private static IEnumerable<Widget> Descendants(Widget widget)
		{
			if (widget == null)
			{
				yield break;
			}
			yield return widget;
			if (widget is Container container)
			{
				foreach (Widget child in container.Children.SelectMany(Descendants))
				{
					yield return child;
				}
			}
		}

		private static void Wait(int milliseconds)
		{
			if (milliseconds <= 0)
			{
				return;
			}
			// On the main thread the wait goes through Kernel.UIService.Sleep instead of blocking
			// that thread with Thread.Sleep.
			if (ThreadManager.IsMainThread)
			{
				Kernel.UIService.Sleep(milliseconds);
			}
			else
			{
				Thread.Sleep(milliseconds);
			}
		}
	}
}
