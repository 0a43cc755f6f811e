/*
 * Opens real SSH, ARD/VNC and RDP sessions in tabs against server processes that each test starts
 * on a free loopback port. It checks the prompts, the remote screen and the close path. StartTabs
 * sets up the services and data source, plus a bare window whose notebook becomes
 * EmbeddedViewManager.TabContainer, so session tabs open without the main window. Entries are
 * added through the connection service, then opened and closed through ActionManager. Dialogs are
 * answered with ClientSession.Answer, and slow results are awaited with ClientSession.Pump, which
 * returns false when its limit passes first. Each test kills its server and destroys its window in
 * a finally block.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using Client;
using Client.Views.Controls.Sessions;
using Client.Views.Embedded;
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.RemoteDesktopManager.Services.Local;
using Gtk;
using Tests.Core;
using Xunit;

namespace Tests.Client
{
    /// <summary>
    /// Sessions opened in tabs against servers that each test starts on 127.0.0.1 (openssh-server,
    /// x11vnc, freerdp2-shadow-x11 on the test's display).
    /// </summary>
    public class SessionTests
    {
        /// <summary>NT hash of "secret1" for the RDP server's SAM file (winpr-hash -u rdpuser -p secret1).</summary>
        private const string RdpUserHash = "b39a61f16a4e11fa80580241f1d4aae8";

        [Fact]
        public void SshSessionLogsInTypesItsCommandLineIsListedAndCloses()
        {
            // Generates a host key and a client key in the test folder. The client key is
            // authorised by copying its public half to authorized_keys.
            string folder = CoreServices.Register();
            Run(folder, "ssh-keygen", "-q -t ed25519 -N \"\" -f host").WaitForExit();
            Run(folder, "ssh-keygen", "-q -t ed25519 -N \"\" -f key").WaitForExit();
            File.Copy(Path.Combine(folder, "key.pub"), Path.Combine(folder, "authorized_keys"));
            int port = FreePort();
            // The server's key is new, so a key that an earlier run recorded for this port goes.
            Run(folder, "ssh-keygen", $"-R [127.0.0.1]:{port}").WaitForExit();
            // Minimal sshd configuration: it listens on loopback only, allows key login only and
            // skips PAM. StrictModes is off, so sshd does not check the ownership and permissions
            // of the key files in the test folder.
            File.WriteAllText(Path.Combine(folder, "sshd_config"), $"Port {port}\nListenAddress 127.0.0.1\nHostKey {folder}/host\nAuthorizedKeysFile {folder}/authorized_keys\nStrictModes no\nPasswordAuthentication no\nUsePAM no\nPidFile {folder}/sshd.pid\n");
            // sshd started as root wants its privilege separation folder.
            if (Environment.UserName == "root")
            {
                Directory.CreateDirectory("/run/sshd");
            }
            string marker = Path.Combine(folder, "typed");
            // -D keeps sshd in the foreground, so this Process is the server and Kill stops it; -e
            // sends its log to stderr.
            using (Process sshd = Run(folder, "/usr/sbin/sshd", $"-D -e -f {folder}/sshd_config"))
            {
                Window window = StartTabs();
                try
                {
                    string log = Path.Combine(folder, "session.log");
                    Connection entry = AddEntry(new Connection
                    {
                        Name = "ssh", ConnectionType = ConnectionType.SSHShell, Host = "127.0.0.1", HostPort = port,
                        HostUserName = Environment.UserName, CommandLine = "touch " + marker,
                        Terminal = { PrivateKeyFileName = Path.Combine(folder, "key"), EnableLogging = true, LogMode = TerminalLogMode.Text, LogOverwriteMode = TerminalLogOverwriteMode.Prompt, LogPath = log }
                    });
                    // Waits until sshd accepts TCP connections before the session tries to
                    // connect.
                    Assert.True(ClientSession.Pump(() => IsListening(port), 10));

                    // Cancel at the log question keeps no log; a host key the user does not trust
                    // ends the session before it logs in.
                    string hostKeyQuestion = null;
                    bool disconnected = false;
                    // Three answers in turn: Cancel to the log question, No to the host key
                    // question (its text is kept), and Close to the disconnection message.
                    ClientSession.Answer(dialog => dialog.Respond(ResponseType.Cancel), dialog =>
                    {
                        hostKeyQuestion = ((MessageDialog)dialog).Text;
                        dialog.Respond(ResponseType.No);
                    }, dialog =>
                    {
                        disconnected = true;
                        dialog.Respond(ResponseType.Close);
                    });
                    ActionManager.OpenConnection(entry);
                    // disconnected turns true only when the third dialog appears, which proves the
                    // first two were passed.
                    Assert.True(ClientSession.Pump(() => disconnected, 30), "no host key question");
                    Assert.Contains("127.0.0.1", hostKeyQuestion);
                    Assert.False(File.Exists(marker));
                    Assert.False(File.Exists(log));
                    // Closes the failed session so the same entry can be opened again.
                    ActionManager.CloseConnection(entry);

                    // Second attempt answers No and then Yes. The session is now expected to log
                    // in, type its command line and write its log.
                    ClientSession.Answer(dialog => dialog.Respond(ResponseType.No), dialog => dialog.Respond(ResponseType.Yes));
                    ActionManager.OpenConnection(entry);
                    Assert.NotNull(EmbeddedViewManager.FindSessionTab(entry));
                    Assert.True(OpenedConnectionManager.IsOpened(entry));
                    // The marker appears only after the remote shell has run "touch", so it proves
                    // the command line was typed after login.
                    Assert.True(ClientSession.Pump(() => File.Exists(marker), 30), "the command line was not typed into the logged-in terminal");
                    Assert.True(File.Exists(log));

                    // Closing must remove both the tab and the opened-connection record.
                    ActionManager.CloseConnection(entry);
                    Assert.Null(EmbeddedViewManager.FindSessionTab(entry));
                    Assert.Empty(OpenedConnectionManager.OpenedConnections);
                }
                finally
                {
                    window.Destroy();
                    sshd.Kill();
                }
            }
        }

        [Fact]
        public void ArdSessionConnectsToALocalVncServerAndClosesFromTheOpenedList()
        {
            string folder = CoreServices.Register();
            // Writes the VNC password into the passwd file that -rfbauth reads.
            Run(folder, "x11vnc", "-storepasswd vncpass passwd").WaitForExit();
            int port = FreePort();
            // -localhost and -noipv6 keep the server on 127.0.0.1. -forever keeps it serving after
            // a client leaves, and -viewonly ignores input from viewers.
            using (Process vnc = Run(folder, "x11vnc", $"-rfbport {port} -localhost -noipv6 -rfbauth {folder}/passwd -forever -q -viewonly"))
            {
                Window window = StartTabs();
                try
                {
                    // A Mac entry is shown through the VNC control. EmulateThreeButton is set for
                    // the button sequence below.
                    Connection entry = AddEntry(new Connection { Name = "mac", ConnectionType = ConnectionType.Mac, VNC = { Host = "127.0.0.1", Port = port, Password = "vncpass", EmulateThreeButton = true } });
                    Assert.True(ClientSession.Pump(() => IsListening(port), 10));

                    ActionManager.OpenConnection(entry);
                    var view = (BaseEmbeddedView)EmbeddedViewManager.FindSessionTab(entry);
                    // Connected alone is not enough: a thumbnail image shows that a frame has
                    // arrived.
                    Assert.True(ClientSession.Pump(() => view.IsConnected && view.GetThumbnail(300, 200).Image != null, 20), "no remote screen");

                    // Right held, then left (the emulated middle button), right let go first: no
                    // button stays held.
                    VNCControl control = ClientSession.Find<VNCControl>(view).Single();
                    // The button handlers are not public, so they are called by reflection with
                    // hand-made events. Button 3 is the right button and 1 the left.
                    foreach (var (handler, button) in new[] { ("OnButtonPressEvent", 3u), ("OnButtonPressEvent", 1u), ("OnButtonReleaseEvent", 3u), ("OnButtonReleaseEvent", 1u) })
                    {
                        // Creates a raw Gdk event of the press or release type and wraps it as an
                        // EventButton carrying the button number.
                        var click = new Gdk.EventButton(Gdk.EventHelper.New(handler == "OnButtonPressEvent" ? Gdk.EventType.ButtonPress : Gdk.EventType.ButtonRelease).Handle) { Button = button };
                        typeof(VNCControl).GetMethod(handler, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(control, new object[] { click });
                    }
                    // mouseMask is the control's private record of held buttons; 0 means none is
                    // left held.
                    Assert.Equal(0, typeof(VNCControl).GetField("mouseMask", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(control));

                    // Closes through the opened-connection list instead of ActionManager, and the
                    // tab must go with it.
                    OpenedConnectionManager.OpenedConnections.Single().Close();
                    Assert.Null(EmbeddedViewManager.FindSessionTab(entry));
                    Assert.False(OpenedConnectionManager.IsOpened(entry));
                }
                finally
                {
                    window.Destroy();
                    vnc.Kill();
                }
            }
        }

        [Fact]
        public void RdpSessionTakesTheLinkedCredentialAndShowsTheRemoteScreen()
        {
            string folder = CoreServices.Register();
            RunRdp(folder, "secret1", view =>
            {
                // A wrong password shows its error within a second or two.
                Assert.False(ClientSession.Pump(() => ShownError(view) != null, 5), ShownError(view));
                // No error within 5 seconds, a live connection and a light pixel together show the
                // login used the credential's password, not the entry's HostPassword.
                Assert.True(view.IsConnected);
                Assert.True(HasLightPixel(view.GetThumbnail(300, 200).Image), "no remote screen");
            });
        }

        [Fact]
        public void RdpSessionWithAWrongPasswordShowsFreeRdpsError()
        {
            string folder = CoreServices.Register();
            RunRdp(folder, "wrong", view =>
            {
                // The wrong password must bring up an error within 30 seconds. It must not be the
                // client's generic "unable to connect" message formatted with "rdp", so it is
                // FreeRDP's own text.
                Assert.True(ClientSession.Pump(() => ShownError(view) != null, 30), "no error shown");
                Assert.DoesNotContain(string.Format(MsgResources.UnableToConnectToX, "rdp"), ShownError(view));
            });
        }

        /// <summary>
        /// An RDP entry whose password comes from a linked credential entry, against
        /// freerdp-shadow-cli sharing the test's display with NLA and a SAM file.
        /// </summary>
        private static void RunRdp(string folder, string password, Action<BaseEmbeddedView> check)
        {
            // Writes a SAM file with the single user rdpuser. Whether NLA login succeeds depends
            // only on the password in the credential entry.
            File.WriteAllText(Path.Combine(folder, "sam"), $"rdpuser:::{RdpUserHash}:::\n");
            int port = FreePort();
            // /sec:nla makes the shadow server check the user's password against the SAM file
            // before sharing the display.
            using (Process shadow = Run(folder, "freerdp-shadow-cli", $"/port:{port} /bind-address:127.0.0.1 /sec:nla /sam-file:{folder}/sam"))
            {
                Window window = StartTabs();
                try
                {
                    Connection credential = AddEntry(new Connection { Name = "credential", ConnectionType = ConnectionType.Credential, Credentials = { UserName = "rdpuser", Password = password } });
                    // HostPassword differs from the credential's password, so a successful login
                    // proves the password came through CredentialConnectionID.
                    Connection entry = AddEntry(new Connection { Name = "rdp", ConnectionType = ConnectionType.RDPConfigured, Host = "127.0.0.1", HostPort = port, HostPassword = "not this one", CredentialConnectionID = credential.ID.ToString() });
                    Assert.True(ClientSession.Pump(() => IsListening(port), 10));

                    ActionManager.OpenConnection(entry);
                    // check gets the session's view; the finally block below still cleans up if
                    // check throws.
                    check((BaseEmbeddedView)EmbeddedViewManager.FindSessionTab(entry));
                    ActionManager.CloseConnection(entry);
                }
                finally
                {
                    window.Destroy();
                    shadow.Kill();
                }
            }
        }

        /// <summary>
        /// The start's services and data source, and a plain window whose notebook holds the
        /// session tabs.
        /// </summary>
        private static Window StartTabs()
        {
            // Initialises GTK, the client's thread helper and its services, then loads the saved
            // data sources so entries can be added to the current one.
            Application.Init();
            ThreadManager.Initialize();
            Program.RegisterServices();
            ConnectionManager.DataSource = ((DataSourceService)Kernel.DataSourceService).LoadDataSources();
            Notebook tabs = new Notebook();
            // The collection initializer adds the notebook as the window's only child.
            Window window = new Window("Sessions") { tabs };
            window.SetDefaultSize(800, 600);
            window.ShowAll();
            EmbeddedViewManager.TabContainer = tabs;
            return window;
        }

        private static Connection AddEntry(Connection entry)
        {
            // Adds the entry through the connection service, then returns the entry as
            // ConnectionManager finds it by ID.
            Kernel.ConnectionService.AddConnection(ConnectionManager.DataSource, entry);
            return ConnectionManager.FindConnection(entry.ID);
        }

        /// <summary>
        /// Searches the widget tree depth-first. A visible InfoBar gives the text of the first
        /// label in its content area, and a hidden one gives null. A non-container widget gives
        /// null, and a container gives the first non-null result among its children.
        /// </summary>
        private static string ShownError(Widget widget)
        {
            if (widget is InfoBar bar)
            {
                return bar.Visible ? ((Label)((Container)bar.ContentArea).Children[0]).Text : null;
            }
            return (widget as Container)?.Children.Select(ShownError).FirstOrDefault(text => text != null);
        }

        private static bool HasLightPixel(Gdk.Pixbuf image)
        {
            if (image == null)
            {
                return false;
            }
            // Encodes the thumbnail as BMP and skips the 54-byte header of a BMP with a 40-byte
            // info header. Any remaining byte above 128 counts as light, so an all-black frame
            // gives false.
            byte[] pixels = image.SaveToBuffer("bmp");
            return pixels.Skip(54).Any(b => b > 128);
        }

        private static Process Run(string folder, string program, string arguments)
        {
            // Starts the program directly, without a shell. The working directory makes relative
            // names such as "host", "key" and "passwd" land in the test folder.
            return Process.Start(new ProcessStartInfo(program, arguments) { WorkingDirectory = folder, UseShellExecute = false });
        }

        private static int FreePort()
        {
            // Port 0 asks the OS for a free loopback port. The listener is stopped so the server
            // started next can bind it.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        private static bool IsListening(int port)
        {
            // True once a TCP connection succeeds. A refused connection throws SocketException and
            // gives false, so Pump can poll this.
            try
            {
                using (TcpClient client = new TcpClient())
                {
                    client.Connect(IPAddress.Loopback, port);
                    return true;
                }
            }
            catch (SocketException)
            {
                return false;
            }
        }
    }
}
