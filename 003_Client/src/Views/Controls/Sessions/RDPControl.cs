using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Threading;
using Client.Enums;
using Client.Models;
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Business.Connectors;
using Daldevel.RemoteDesktopManager.Managers;
using Gdk;
using Gtk;

namespace Client.Views.Controls.Sessions
{
	/// <summary>
	/// An RDP session drawn by Debian's xfreerdp (package freerdp2-x11) in an X window of this
	/// widget: a Gtk.Socket whose window id goes to xfreerdp as /parent-window. The password goes
	/// to xfreerdp on its standard input, never on its command line. The session is connected
	/// once xfreerdp's window shows up in the socket; when xfreerdp ends by itself, its exit code,
	/// as a FreeRDP error code, is raised through ErrorCodeReceived on the main thread.
	/// </summary>
	public class RDPControl : Box
	{
		/// <summary>
		/// The session ended without a FreeRDP error code (a signal, or an exit code that carries
		/// none).
		/// </summary>
		public const int ConnectionLost = 0x1badb002;

		private const int FreeRdpConnectErrorClass = 2 << 16;
		private const int SIGTERM = 15;

		/// <summary>
		/// xfreerdp's own exit codes for a failed connect, with the FreeRDP ERRCONNECT code each
		/// stands for. Exit codes 1 to 12 are the server's ERRINFO codes themselves.
		/// </summary>
		private static readonly Dictionary<int, int> ConnectExitCodes = new Dictionary<int, int>
		{
			{ 131, 0x06 }, { 132, 0x09 }, { 133, 0x0C }, { 134, 0x14 }, { 135, 0x18 }, { 136, 0x01 }, { 137, 0x02 },
			{ 138, 0x03 }, { 139, 0x04 }, { 140, 0x05 }, { 141, 0x06 }, { 142, 0x07 }, { 143, 0x08 }, { 144, 0x0A },
			{ 145, 0x0B }, { 147, 0x0D }, { 148, 0x0E }, { 149, 0x13 }, { 150, 0x11 }, { 151, 0x12 }, { 152, 0x0F },
			{ 153, 0x10 }, { 154, 0x15 }, { 155, 0x16 }, { 156, 0x17 }, { 157, 0x19 }, { 158, 0x1A }, { 159, 0x1B }
		};

		private readonly Socket socket = new Socket();
		private readonly List<string> arguments = new List<string>();
		private string password;
		private Process process;
		private volatile bool running;
		private volatile bool stopping;
		private int width;
		private int height;
		private uint thumbnailTimer;
		private Pixbuf lastScreen;

		public RDPControl() : base(Orientation.Vertical, 0)
		{
			this.Hexpand = true;
			this.Vexpand = true;
		}

		public event ErrorCodeReceived ErrorCodeReceived;

		/// <summary>
		/// xfreerdp scales the remote desktop to the tab (/smart-sizing).
		/// </summary>
		public DisplayStyle DisplayStyle => DisplayStyle.Scale;

		public SessionView SessionView { get; private set; }

		/// <summary>
		/// True while xfreerdp runs.
		/// </summary>
		public bool IsConnected => this.running;

		/// <summary>
		/// The entries hold no setting to reconnect on a resize: xfreerdp keeps its size.
		/// </summary>
		public bool SmartReconnectActivated => false;

		public bool SmartReconnecting { get; set; }

		public bool AttemptingToReconnect { get; set; }

		/// <summary>
		/// The entries and options hold no auto-reconnect setting.
		/// </summary>
		public bool AutoReconnectEnabled => false;

		public int AutoReconnectionAttemps => 0;

		/// <summary>
		/// Reads the host, port, credentials and gateway of the entry; false without a host.
		/// </summary>
		public bool Setup(Connection connection, OpenConnectionMode mode)
		{
			this.SessionView = new SessionView(RendererType.Cairo, this.DisplayStyle);
			this.SessionView.PackStart(this.socket, true, true, 0);
			this.PackStart(this.SessionView, true, true, 0);

			if (string.IsNullOrWhiteSpace(connection.Host))
			{
				return false;
			}
			SessionCredentials credentials = SessionCredentials.Resolve(connection, connection.HostUserName, connection.HostDomain, connection.HostPassword);
			this.password = credentials.Password ?? string.Empty;
			this.arguments.Clear();
			this.arguments.Add("/v:" + connection.Host);
			if (connection.HostPort > 0)
			{
				this.arguments.Add("/port:" + connection.HostPort);
			}
			if (!string.IsNullOrEmpty(credentials.UserName))
			{
				this.arguments.Add("/u:" + credentials.UserName);
			}
			if (!string.IsNullOrEmpty(credentials.Domain))
			{
				this.arguments.Add("/d:" + credentials.Domain);
			}
			// Reads the password from the standard input; a certificate is trusted the first time
			// and must stay the same afterwards (~/.config/freerdp).
			this.arguments.Add("/from-stdin");
			this.arguments.Add("/cert:tofu");
			this.arguments.Add("/smart-sizing");
			if (!connection.AllowClipboard)
			{
				this.arguments.Add("-clipboard");
			}
			this.AddGateway(connection.RDP);
			return true;
		}

		/// <summary>
		/// Starts xfreerdp at the widget's size and waits until its window shows up (0) or it
		/// ends (its error code). A running session is ended first.
		/// </summary>
		public int Connect()
		{
			this.StopProcess();
			var target = ThreadManager.InvokeAndReturn(() =>
			{
				// Hidden until xfreerdp's window shows up in it, as its X window keeps the pixels
				// last drawn there.
				this.socket.Hide();
				this.socket.Realize();
				return (id: this.socket.Id, width: this.AllocatedWidth, height: this.AllocatedHeight, display: Gdk.Display.Default.Name);
			});
			this.width = target.width > 64 ? target.width : 1024;
			this.height = target.height > 64 ? target.height : 768;

			List<string> args = new List<string>(this.arguments) { "/parent-window:" + target.id, "/size:" + this.width + "x" + this.height };
			ProcessStartInfo startInfo = new ProcessStartInfo("xfreerdp", string.Join(" ", args.ConvertAll(Quote)))
			{
				UseShellExecute = false,
				RedirectStandardInput = true,
				RedirectStandardOutput = true,
				RedirectStandardError = true
			};
			Process started;
			try
			{
				started = Process.Start(startInfo);
			}
			catch (Exception ex)
			{
				LogManager.LogError(ex);
				return this.RaiseEnded(ConnectionLost);
			}
			this.process = started;
			this.stopping = false;
			this.running = true;
			started.OutputDataReceived += (sender, e) => Log(e.Data);
			started.ErrorDataReceived += (sender, e) => Log(e.Data);
			started.BeginOutputReadLine();
			started.BeginErrorReadLine();
			started.StandardInput.WriteLine(this.password);
			started.StandardInput.Close();

			while (!started.WaitForExit(100))
			{
				if (HasChildWindow(target.display, target.id))
				{
					ThreadManager.Invoke(this.socket.Show, true);
					new Thread(() => this.WatchExit(started)) { IsBackground = true, Name = "xfreerdp " + started.Id }.Start();
					return 0;
				}
			}
			return this.stopping ? ConnectionLost : this.RaiseEnded(ToErrorCode(started.ExitCode));
		}

		public void Disconnect()
		{
			this.StopProcess();
		}

		public void PerformAfterConnect()
		{
			this.ResetSessionViewSize();
			// The screen can be read only while the tab shows it: keep the last one for the
			// thumbnails.
			if (this.thumbnailTimer == 0)
			{
				this.thumbnailTimer = GLib.Timeout.Add(3000, () =>
				{
					this.CaptureScreen();
					return true;
				});
			}
		}

		public void ResetSessionViewSize()
		{
			this.SessionView?.SetSize(this.width, this.height);
		}

		public bool CheckForSmartReconnect(Gdk.Rectangle allocation)
		{
			return allocation.Width != this.width || allocation.Height != this.height;
		}

		public Pixbuf GetThumbnail(int thumbnailWidth, int thumbnailHeight)
		{
			this.CaptureScreen();
			Pixbuf screen = this.lastScreen;
			if (screen == null)
			{
				return null;
			}
			double scale = Math.Min((double)thumbnailWidth / screen.Width, (double)thumbnailHeight / screen.Height);
			return screen.ScaleSimple(Math.Max(1, (int)(screen.Width * scale)), Math.Max(1, (int)(screen.Height * scale)), InterpType.Bilinear);
		}

		/// <summary>
		/// xfreerdp takes no command while it runs, so no log-off can be sent to the remote
		/// session; it is only logged.
		/// </summary>
		public void LogOffMacro()
		{
			LogManager.LogDebug("xfreerdp cannot log off the remote session; the session is disconnected instead.");
		}

		public void ResetReconnectAttemps()
		{
		}

		protected override void OnDestroyed()
		{
			if (this.thumbnailTimer != 0)
			{
				GLib.Source.Remove(this.thumbnailTimer);
				this.thumbnailTimer = 0;
			}
			this.StopProcess();
			base.OnDestroyed();
		}

		/// <summary>
		/// The FreeRDP error code that an exit code of xfreerdp stands for.
		/// </summary>
		private static int ToErrorCode(int exitCode)
		{
			if (exitCode >= 1 && exitCode <= 12)
			{
				return exitCode;
			}
			return ConnectExitCodes.TryGetValue(exitCode, out int connectError) ? FreeRdpConnectErrorClass | connectError : ConnectionLost;
		}

		private void AddGateway(RDPConfiguration rdp)
		{
			if (string.IsNullOrEmpty(rdp.GatewayHostname))
			{
				return;
			}
			this.arguments.Add("/g:" + rdp.GatewayHostname);
			Connection credential = Guid.TryParse(rdp.GatewayCredentialConnectionID, out Guid id) ? Kernel.ConnectionService.FindConnection(id) : null;
			string userName = credential?.Credentials.UserName ?? rdp.GatewayUserName;
			string domain = credential?.Credentials.Domain ?? rdp.GatewayDomain;
			string gatewayPassword = credential?.Credentials.Password ?? rdp.GatewayPassword;
			if (!string.IsNullOrEmpty(userName))
			{
				this.arguments.Add("/gu:" + userName);
			}
			if (!string.IsNullOrEmpty(domain))
			{
				this.arguments.Add("/gd:" + domain);
			}
			if (!string.IsNullOrEmpty(gatewayPassword))
			{
				this.arguments.Add("/gp:" + gatewayPassword);
			}
		}

		private void CaptureScreen()
		{
			if (!this.running || !this.socket.IsMapped || this.socket.Window == null)
			{
				return;
			}
			try
			{
				Pixbuf screen = new Pixbuf(this.socket.Window, 0, 0, this.socket.AllocatedWidth, this.socket.AllocatedHeight);
				this.lastScreen?.Dispose();
				this.lastScreen = screen;
			}
			catch (Exception ex)
			{
				LogManager.LogDebug("No RDP screen capture: " + ex.Message);
			}
		}

		/// <summary>
		/// Raises ErrorCodeReceived on the main thread while the session still counts as running,
		/// then marks it ended and hides the socket, whose X window keeps the last pixels drawn
		/// in it; answers the code.
		/// </summary>
		private int RaiseEnded(int code)
		{
			ThreadManager.Invoke(() =>
			{
				try
				{
					this.ErrorCodeReceived?.Invoke(code);
				}
				finally
				{
					this.running = false;
					this.socket.Hide();
				}
			}, true);
			return code;
		}

		private void WatchExit(Process watched)
		{
			watched.WaitForExit();
			if (watched != this.process || this.stopping)
			{
				return;
			}
			int code = watched.ExitCode;
			LogManager.LogDebug("xfreerdp ended with exit code " + code);
			this.RaiseEnded(code == 0 ? ConnectionLost : ToErrorCode(code));
		}

		private void StopProcess()
		{
			Process running = this.process;
			this.stopping = true;
			this.running = false;
			if (running == null)
			{
				return;
			}
			try
			{
				if (!running.HasExited)
				{
					kill(running.Id, SIGTERM);
					if (!running.WaitForExit(2000))
					{
						running.Kill();
					}
				}
			}
			catch (Exception ex)
			{
				LogManager.LogDebug("xfreerdp stop: " + ex.Message);
			}
		}

		private static void Log(string line)
		{
			if (!string.IsNullOrEmpty(line) && line.Contains("[ERROR]"))
			{
				LogManager.LogDebug("xfreerdp: " + line, DebugLevel.P);
			}
		}

		private static string Quote(string argument)
		{
			return "\"" + argument.Replace("\\", "\\\\").Replace("\"", "\\\"") + "\"";
		}

		/// <summary>
		/// Whether xfreerdp has made its window inside the socket's window; asked on a display
		/// connection of its own, as this runs off the main thread.
		/// </summary>
		private static bool HasChildWindow(string display, ulong window)
		{
			IntPtr connection = XOpenDisplay(display);
			if (connection == IntPtr.Zero)
			{
				return false;
			}
			try
			{
				if (XQueryTree(connection, (UIntPtr)window, out _, out _, out IntPtr children, out uint count) == 0)
				{
					return false;
				}
				if (children != IntPtr.Zero)
				{
					XFree(children);
				}
				return count > 0;
			}
			finally
			{
				XCloseDisplay(connection);
			}
		}

		[DllImport("libc", SetLastError = true)]
		private static extern int kill(int pid, int signal);

		[DllImport("libX11.so.6")]
		private static extern IntPtr XOpenDisplay(string name);

		[DllImport("libX11.so.6")]
		private static extern int XCloseDisplay(IntPtr display);

		[DllImport("libX11.so.6")]
		private static extern int XQueryTree(IntPtr display, UIntPtr window, out UIntPtr root, out UIntPtr parent, out IntPtr children, out uint count);

		[DllImport("libX11.so.6")]
		private static extern int XFree(IntPtr data);
	}
}
