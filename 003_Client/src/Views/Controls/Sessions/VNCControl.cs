/*
 * Hosts a VNC session inside a GTK event box. It builds the session configuration from a
 * connection, forwards keyboard, mouse, scroll and clipboard input to the session, and hands the
 * session's screen updates to a SessionView renderer. Calls follow the order Setup, Connect,
 * PerformAfterConnect, because Setup creates the session and SessionView that most members use.
 * mouseMask holds the protocol bits of the buttons currently down, while mouseDowns and
 * mouseDownMasks remember each held button and the bits its press added.
 */
using System.Security;
using Daldevel.NativeSessions;
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.Utils;
using Gdk;
using Gtk;
using Client.Enums;
using VNCConfiguration = Daldevel.NativeSessions.VNCConfiguration;

namespace Client.Views.Controls.Sessions
{
	public class VNCControl : EventBox
	{
		private const uint AUTHENTIFICATION_ARD = 30;
		private const uint AUTHENTIFICATION_ARD_OBSERVE = 31;
		private const uint AUTHENTIFICATION_ARD_ASK = 32;
		private const uint AUTHENTIFICATION_MSLOGON = 113;
		private const uint AUTHENTIFICATION_ULTRA = 17;
		private const uint AUTHENTIFICATION_VNC = 2;
		private const int DEFAULT_PORT = 5900;
		/// <summary>
		/// Indexed by GDK button numbers 1 to 5; slot 0 is never used.
		/// </summary>
		private readonly bool[] mouseDowns = new bool[6];
		/// <summary>
		/// The mask that each held button's press sent, so that its release clears the same bits.
		/// </summary>
		private readonly int[] mouseDownMasks = new int[6];
		private int mouseMask;
		private IVNCSession session;
		/// <summary>
		/// Holds the last result of Connect, and int.MaxValue until Connect has run.
		/// </summary>
		private int status = int.MaxValue;

		public VNCControl()
		{
			AddEvents((int)(EventMask.PointerMotionMask | EventMask.ScrollMask));
			CanFocus = true;
		}

		public DisplayStyle DisplayStyle { get; private set; }

		public SessionView SessionView { get; private set; }

		/// <summary>
		/// Returns false before Setup, because session is still null then.
		/// </summary>
		public bool IsConnected => session?.IsRunning ?? false;

		public void Cancel()
		{
			session.Cancel();
		}

		public int Connect() => status = session.Connect();

		public void Disconnect()
		{
			// Removes the clipboard listener that PerformAfterConnect added.
			ClipboardManager.Listeners -= ClipboardUpdated;
			session.Disconnect();
		}

		public Pixbuf GetThumbnail(int width, int height) => SessionView.Renderer.GetThumbnail(width, height);

		public void PerformAfterConnect()
		{
			// Reads the session's width, height and memory buffer, so it runs after Connect. The
			// renderer is initialised before StartUpdateProcess so that updates have a target.
			SessionView.SetSize(session.Width, session.Height);
			SessionView.Renderer.Initialize(session.MemoryBuffer, session.Width, session.Height);
			session.StartUpdateProcess();
			ClipboardManager.Listeners += ClipboardUpdated;
		}

		public void ResetSessionViewSize()
		{
			SessionView.SetSize(session.Width, session.Height);
		}

		public void SendCtrlAltDel()
		{
			// These are the X keysyms for left Control, left Alt and Delete. All three are pressed
			// in order and then released in reverse.
			const uint controlKey = 0xFFE3;
			const uint altKey = 0xFFE9;
			const uint deleteKey = 0xFFFF;
			session.SendKeyboardInput(controlKey, true);
			session.SendKeyboardInput(altKey, true);
			session.SendKeyboardInput(deleteKey, true);
			session.SendKeyboardInput(deleteKey, false);
			session.SendKeyboardInput(altKey, false);
			session.SendKeyboardInput(controlKey, false);
		}

		public bool Setup(Connection connection)
		{
			// Scaled maps to DisplayStyle.Fit, and anything else maps to DisplayStyle.Real.
			DisplayStyle = connection.VNC.Scaled ? DisplayStyle.Fit : DisplayStyle.Real;
			SessionView = new SessionView(RendererType.Cairo, DisplayStyle);
			session = new VNCSession
				{
					DesktopSizeChanged = DesktopSizeChanged,
					RegionUpdated = RegionUpdated,
					ServerClipboardChanged = ServerClipboardChanged
				};

			// A port of 0 or below falls back to 5900. The password is MsPassword when MsUser is
			// set and the VNC Password otherwise; for example, an empty MsUser selects Password.
			var config = new VNCConfiguration
				{
					Host = connection.VNC.Host,
					Port = connection.VNC.Port <= 0 ? DEFAULT_PORT : connection.VNC.Port,
					Username = DomainManager.GetUserFullName(connection.VNC.MsDomain, connection.VNC.MsUser),
					Password = (string.IsNullOrEmpty(connection.VNC.MsUser)
						              ? connection.VNC.Password
						              : connection.VNC.MsPassword).ToSecureString(),
					Encoding = GetEncoding(connection.VNC.PreferredEncoding),
					AuthenticationType = GetAuthenticationType(connection.VNC.AuthentificationType),
					DisableClipboard = connection.VNC.DisableClipboard,
					IsAppleRemoteDesktop = connection.ConnectionType == ConnectionType.Mac,
					ViewOnly = connection.VNC.ViewOnly,
					EmulateMiddleMouseButton = connection.VNC.EmulateThreeButton,
					InvertedMouseButtons = connection.VNC.SwapMouseButtons,
					CtrlKeyReplacement = (uint)connection.VNC.CtrlKeySymbol,
					AltKeyReplacement = (uint)connection.VNC.AltKeySymbol,
					ShiftKeyReplacement = (uint)connection.VNC.ShiftKeySymbol,
					WindowsKeyReplacement = (uint)connection.VNC.WindowskeySymbol,
					ProxyHostName = connection.VNC.ProxyHost,
					TrackMouseMovement = connection.VNC.TrackMouseMovement
				};

			session.Configuration = config;
			return true;
		}

		protected override bool OnScrollEvent(EventScroll evnt)
		{
			// A wheel step is sent as a press of the wheel button (mask 8 for up, 16 for down),
			// followed at once by a mask of 0. Any other direction sends two zero masks.
			var mask = 0;
			if (evnt.Direction == ScrollDirection.Down)
				mask = GetMouseButtonMask(5);
			else if (evnt.Direction == ScrollDirection.Up)
				mask = GetMouseButtonMask(4);

			SendMouseInput(mask, evnt.X, evnt.Y);
			SendMouseInput(0, evnt.X, evnt.Y);

			return true;
		}

		protected override bool OnButtonPressEvent(EventButton evnt)
		{
			// A click gives the control keyboard focus so that later key presses reach
			// OnKeyPressEvent.
			if (!HasFocus)
			{
				GrabFocus();
				HasFocus = true;
			}

			var mask = GetMouseButtonMask(evnt.Button);
			// Bounds check guards the six-slot arrays against button numbers GDK may report beyond
			// 5.
			if (evnt.Button > 0 && evnt.Button < 6)
			{
				mouseDowns[(int)evnt.Button] = true;
				mouseDownMasks[(int)evnt.Button] = mask;
			}
			// Example with EmulateMiddleMouseButton on: a right press adds 4, so mouseMask is 4. A
			// left press while right is held maps to 2, giving 6. Releasing left clears only its
			// stored 2, bringing the mask back to 4.
			mouseMask |= mask;
			SendMouseInput(mouseMask, evnt.X, evnt.Y);

			return true;
		}

		// *******************************
		// Events
		// *******************************
		protected override bool OnButtonReleaseEvent(EventButton evnt)
		{
			// A button beyond the six slots sent no mask on press, so its release clears none.
			var mask = 0;
			if (evnt.Button > 0 && evnt.Button < 6)
			{
				mouseDowns[(int)evnt.Button] = false;
				mask = mouseDownMasks[(int)evnt.Button];
			}

			mouseMask &= ~mask;
			SendMouseInput(mouseMask, evnt.X, evnt.Y);

			return true;
		}

		protected override void OnDestroyed()
		{
			base.OnDestroyed();

			// Ends the session and removes the clipboard listener when the widget is destroyed.
			Disconnect();
		}

		protected override bool OnKeyPressEvent(EventKey evnt)
		{
			// Returning false while no session is running leaves the key for GTK to handle.
			if (session == null || !session.IsRunning)
				return false;

			var key = evnt.KeyValue;

			session.SendKeyboardInput(key, true);

			return true;
		}

		protected override bool OnKeyReleaseEvent(EventKey evnt)
		{
			if (session == null || !session.IsRunning)
				return false;

			var key = evnt.KeyValue;

			session.SendKeyboardInput(key, false);

			return true;
		}

		protected override bool OnMotionNotifyEvent(EventMotion evnt)
		{
			// Movement is sent only when TrackMouseMovement is set. It carries the current button
			// mask, so drags keep their buttons held.
			if (!session.Configuration.TrackMouseMovement)
				return false;

			SendMouseInput(mouseMask, evnt.X, evnt.Y);
			return true;
		}

		protected override void OnShown()
		{
			base.OnShown();
			// SessionView is created in Setup and added here, so Setup must run before the control
			// is shown.
			Add(SessionView);
			ShowAll();
		}

		// *******************************
		// Event handlers
		// *******************************
		private void ClipboardUpdated(object sender, string text)
		{
			// Local clipboard text goes to the server only while the session runs and clipboard
			// sharing is on.
			if (session == null || !session.IsRunning || session.Configuration.DisableClipboard)
				return;

			session.SendClipboard(text);
		}

		private void DesktopSizeChanged(int newWidth, int newHeight)
		{
			// Reinitialises the renderer with the new size, reading the session's buffer again
			// inside the invoked action.
			ThreadManager.Invoke(() => SessionView.Renderer?.Initialize(session.MemoryBuffer, newWidth, newHeight));
		}

		private uint GetAuthenticationType(VNCAuthentificationType type)
		{
			switch (type)
			{
				case VNCAuthentificationType.AppleRemoteDesktop:
					return AUTHENTIFICATION_ARD;

				case VNCAuthentificationType.AppleRemoteDesktopObserve:
					return AUTHENTIFICATION_ARD_OBSERVE;

				case VNCAuthentificationType.AppleRemoteDesktopAsk:
					return AUTHENTIFICATION_ARD_ASK;

				case VNCAuthentificationType.MSLogon:
					return AUTHENTIFICATION_MSLOGON;

				case VNCAuthentificationType.Ultra:
					return AUTHENTIFICATION_ULTRA;

				default:
					return AUTHENTIFICATION_VNC;
			}
		}

		private Encoding GetEncoding(VNCEncoding encoding)
		{
			switch (encoding)
			{
				case VNCEncoding.Zrle:
					return Encoding.ZRLE;

				case VNCEncoding.Tight:
					return Encoding.Tight;

				case VNCEncoding.Hextile:
					return Encoding.Hextile;

				case VNCEncoding.ARD:
					return Encoding.ARD;

				default:
					return Encoding.Raw;
			}
		}

		/// <summary>
		/// Maps a GDK button number to RFB pointer mask bits: 1 left, 2 middle, 4 right, 8 wheel up
		/// and 16 wheel down. InvertedMouseButtons swaps the middle and right bits. With
		/// middle-button emulation, left or right pressed while the other is held yields the middle
		/// bit. Any other button number gives 0.
		/// </summary>
		private byte GetMouseButtonMask(uint button)
		{
			var mask = 0;
			switch (button)
			{
				case 1:
					mask = 1;
					if (session.Configuration.EmulateMiddleMouseButton && mouseDowns[3])
						mask = 2;
					break;
				case 2:
					mask = session.Configuration.InvertedMouseButtons ? 4 : 2;
					break;
				case 3:
					mask = session.Configuration.InvertedMouseButtons ? 2 : 4;
					if (session.Configuration.EmulateMiddleMouseButton && mouseDowns[1])
						mask = 2;
					break;
				case 4:
					mask = 8;
					break;
				case 5:
					mask = 16;
					break;
			}

			return (byte)mask;
		}

		private void RegionUpdated(int x, int y, int width, int height)
		{
			// Called from the session's thread, like DesktopSizeChanged.
			ThreadManager.Invoke(() => SessionView.Renderer.RegionUpdated(new Rectangle(x, y, width, height)));
		}

		private void SendMouseInput(int mask, double x, double y)
		{
			if (session == null || !session.IsRunning)
				return;

			// Positions are truncated to int and passed through SessionView.ScaleInput before they
			// are sent.
			var (x1, y1) = SessionView.ScaleInput((int)x, (int)y);

			session.SendMouseInput(mask, x1, y1);
		}

		private void ServerClipboardChanged(string text)
		{
			// Unlike ClipboardUpdated, this does not require the session to be running; the
			// server's text is handed to ThreadManager.Invoke before the local clipboard is set.
			if (session == null || session.Configuration.DisableClipboard)
				return;

			ThreadManager.Invoke(() => ClipboardManager.SetText(text));
		}
	}
}
