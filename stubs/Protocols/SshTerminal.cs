// Stand-in for outside code: Daldevel.Protocols.SshTerminal, an SSH/Telnet terminal widget. It wraps Debian's VTE
// terminal (libvte-2.91.so.0, package libvte-2.91-0) through P/Invoke and runs the system's `ssh` (openssh-client)
// or `telnet` (telnet) in it. A password is typed into the client's "password:" prompt seen in the terminal
// (vte_terminal_feed_child); the host-key question is answered after asking SshServerAuthentication; Connected is
// raised once ssh has logged in (a LocalCommand sets a marker window title) or telnet reports "Connected to";
// Disconnected is raised from VTE's child-exited signal. Calls may come from any thread: work on VTE is moved to
// the GTK main thread.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;

namespace Daldevel.Protocols
{
    public enum TerminalProtocol
    {
        Ssh,
        Telnet
    }

    /// <summary>Why the last session ended (DisconnectionReason).</summary>
    public enum CompletionCode
    {
        /// <summary>Ended normally: the remote side logged out, or Disconnect was called.</summary>
        Success = 0,
        /// <summary>The client program could not be started or died on a signal.</summary>
        KLIB_ERR_INTERNAL_ERROR = 1,
        /// <summary>The server could not be reached (refused, unknown host, timeout).</summary>
        KLIB_ERR_CONNECTION_FAILED = 2,
        KLIB_ERR_AUTHENTICATION_FAILED = 3,
        KLIB_ERR_HOST_KEY_VERIFICATION_FAILED = 4,
        /// <summary>An established connection was dropped.</summary>
        KLIB_ERR_CONNECTION_LOST = 5
    }

    public enum SshServerAuthenticationCode
    {
        /// <summary>The server's host key is not in known_hosts.</summary>
        HostKeyUnknown,
        /// <summary>The server's host key differs from the one in known_hosts.</summary>
        HostKeyChanged
    }

    public enum SshServerAuthenticationResponse
    {
        /// <summary>Go on with this server (for an unknown key ssh records it in known_hosts).</summary>
        IgnoreAndContinue,
        /// <summary>Refuse the server and end the session.</summary>
        Abort
    }

    public enum LogType
    {
        Info,
        Warning,
        Error,
        /// <summary>A line of terminal output (only when TerminalControl.PrintOutput is set).</summary>
        Output
    }

    public delegate SshServerAuthenticationResponse SshServerAuthenticationHandler(object sender,
        SshServerAuthenticationCode code, string fingerprint);

    public delegate void SshTerminalLogHandler(object sender, LogType type, string message);

    public delegate SecretString NeedPasswordHandler(object sender);

    /// <summary>The terminal surface of an SshTerminal.</summary>
    public class TerminalControl
    {
        private readonly IntPtr vte;

        internal TerminalControl(IntPtr vte)
        {
            this.vte = vte;
        }

        /// <summary>When set, each finished line of terminal output is passed to SshTerminal.Log as LogType.Output.</summary>
        public bool PrintOutput { get; set; }

        /// <summary>Types text into the terminal as if the user had typed it (goes to the running client).</summary>
        public void SendText(string text)
        {
            if (string.IsNullOrEmpty(text))
                return;
            var bytes = Encoding.UTF8.GetBytes(text);
            Gtk3.OnMainThread(() =>
            {
                Vte.vte_terminal_feed_child(vte, bytes, (IntPtr)bytes.Length);
                return 0;
            });
        }
    }

    public class SshTerminal : Gtk.Box
    {
        private const int SIGHUP = 1;
        private const int SIGKILL = 9;
        private const int G_SPAWN_SEARCH_PATH = 1 << 2;
        private const int ScanRows = 30;

        private static readonly Dictionary<IntPtr, SshTerminal> Instances = new Dictionary<IntPtr, SshTerminal>();
        private static readonly Vte.ChildExitedFunc ChildExitedCallback = OnChildExited;
        private static readonly Vte.SimpleSignalFunc ContentsChangedCallback = OnContentsChanged;
        private static readonly Vte.SimpleSignalFunc TitleChangedCallback = OnTitleChanged;
        private static readonly Vte.SimpleSignalFunc DestroyCallback = OnVteDestroyed;

        private static readonly Regex PasswordPrompt =
            new Regex(@"(password|passphrase for key '[^']*')\s*:\s*$", RegexOptions.IgnoreCase);
        private static readonly Regex LoginPrompt = new Regex(@"login\s*:\s*$", RegexOptions.IgnoreCase);
        private static readonly Regex HostKeyQuestion = new Regex(@"continue connecting \(yes/no", RegexOptions.IgnoreCase);
        private static readonly Regex Fingerprint = new Regex(@"(SHA256:[A-Za-z0-9+/=]+|MD5(:[0-9a-f]{2})+)");

        private readonly IntPtr vte;
        private readonly string connectedMarker = "dvconnected-" + Guid.NewGuid().ToString("N");

        private int pid;
        private bool connected;
        private bool userDisconnect;
        private long startRow;
        private long loggedRow;
        private long answeredRow = -1;
        private int passwordAttempts;
        private bool loginSent;
        private bool changedKeyReported;
        private Timer killTimer;
        private bool ignoreHostKey;
        private bool restartIgnoringHostKey;

        public SshTerminal() : base(Gtk.Orientation.Horizontal, 0)
        {
            vte = Vte.vte_terminal_new();
            GObjectNative.g_object_ref_sink(vte);
            var vteWidget = (Gtk.Widget)GLib.Object.GetObject(vte, true);
            vteWidget.Hexpand = true;
            vteWidget.Vexpand = true;
            PackStart(vteWidget, true, true, 0);
            var adjustment = (Gtk.Adjustment)GLib.Object.GetObject(Gtk3.gtk_scrollable_get_vadjustment(vte));
            PackStart(new Gtk.Scrollbar(Gtk.Orientation.Vertical, adjustment), false, false, 0);

            lock (Instances)
                Instances[vte] = this;
            GObjectNative.Connect(vte, "child-exited", ChildExitedCallback);
            GObjectNative.Connect(vte, "contents-changed", ContentsChangedCallback);
            GObjectNative.Connect(vte, "window-title-changed", TitleChangedCallback);
            GObjectNative.Connect(vte, "destroy", DestroyCallback);

            TerminalControl = new TerminalControl(vte);
            Port = 22;
        }

        public event EventHandler Connected;
        public event EventHandler Disconnected;
        public event SshServerAuthenticationHandler SshServerAuthentication;
        public event SshTerminalLogHandler Log;
        public event NeedPasswordHandler NeedPassword;

        public TerminalControl TerminalControl { get; }

        public TerminalProtocol Protocol { get; set; }
        public string Host { get; set; }
        /// <summary>TCP port; 0 or less means the protocol's default (22 or 23).</summary>
        public int Port { get; set; }
        public string UserName { get; set; }
        /// <summary>Typed at the first password prompt; later prompts ask NeedPassword.</summary>
        public SecretString Password { get; set; }
        /// <summary>ssh -i; empty for none.</summary>
        public string PrivateKeyFileName { get; set; }

        public CompletionCode DisconnectionReason { get; private set; }

        /// <summary>True while the ssh/telnet process runs.</summary>
        public bool IsRunning => pid > 0;

        /// <summary>Starts ssh/telnet in the terminal. True when the client program started; Connected and
        /// Disconnected report how the session goes.</summary>
        public bool Connect() => Gtk3.OnMainThread(() =>
        {
            ignoreHostKey = false;
            return StartClient();
        });

        /// <summary>Ends the session; Disconnected follows with DisconnectionReason Success.</summary>
        public void Disconnect()
        {
            Gtk3.OnMainThread(() =>
            {
                var child = pid;
                if (child <= 0)
                    return 0;
                userDisconnect = true;
                LibC.kill(child, SIGHUP);
                // If the client ignores the hang-up, stop it for good.
                killTimer?.Dispose();
                killTimer = new Timer(_ =>
                {
                    if (pid == child)
                        LibC.kill(child, SIGKILL);
                }, null, 3000, Timeout.Infinite);
                return 0;
            });
        }

        private bool StartClient()
        {
            if (pid > 0)
            {
                WriteLog(LogType.Warning, "Already connected.");
                return false;
            }

            if (string.IsNullOrWhiteSpace(Host))
            {
                DisconnectionReason = CompletionCode.KLIB_ERR_CONNECTION_FAILED;
                WriteLog(LogType.Error, "No host given.");
                return false;
            }

            connected = false;
            userDisconnect = false;
            answeredRow = -1;
            passwordAttempts = 0;
            loginSent = false;
            changedKeyReported = false;
            restartIgnoringHostKey = false;
            DisconnectionReason = CompletionCode.Success;

            var argv = BuildArguments();
            WriteLog(LogType.Info, "Starting: " + string.Join(" ", argv));
            if (!Vte.Spawn(vte, argv, out var childPid, out var error))
            {
                DisconnectionReason = CompletionCode.KLIB_ERR_INTERNAL_ERROR;
                WriteLog(LogType.Error, "Could not start " + argv[0] + ": " + error);
                return false;
            }

            pid = childPid;
            Vte.vte_terminal_get_cursor_position(vte, out _, out var row);
            startRow = loggedRow = row;
            return true;
        }

        private List<string> BuildArguments()
        {
            var args = new List<string>();
            if (Protocol == TerminalProtocol.Telnet)
            {
                args.Add("telnet");
                args.Add(Host);
                args.Add((Port > 0 ? Port : 23).ToString());
                return args;
            }

            args.Add("ssh");
            args.Add("-p");
            args.Add((Port > 0 ? Port : 22).ToString());
            // Runs on this machine once ssh has logged in: sets a window title that tells us so.
            args.Add("-o");
            args.Add("PermitLocalCommand=yes");
            args.Add("-o");
            args.Add("LocalCommand=printf '\\033]2;" + connectedMarker + "\\007'");
            if (ignoreHostKey)
            {
                // The user chose to go on despite a changed host key: check no key and record none.
                args.Add("-o");
                args.Add("StrictHostKeyChecking=no");
                args.Add("-o");
                args.Add("UserKnownHostsFile=/dev/null");
            }

            if (!string.IsNullOrEmpty(UserName))
            {
                args.Add("-l");
                args.Add(UserName);
            }

            if (!string.IsNullOrEmpty(PrivateKeyFileName))
            {
                args.Add("-i");
                args.Add(PrivateKeyFileName);
            }

            args.Add("--");
            args.Add(Host);
            return args;
        }

        private void WriteLog(LogType type, string message)
        {
            try
            {
                Log?.Invoke(this, type, message);
            }
            catch (Exception exception)
            {
                Console.Error.WriteLine("SshTerminal Log handler failed: " + exception);
            }
        }

        private void MarkConnected()
        {
            if (connected || pid <= 0)
                return;
            connected = true;
            WriteLog(LogType.Info, "Connected to " + Host + ".");
            Connected?.Invoke(this, EventArgs.Empty);
        }

        private string TextRows(long firstRow, long lastRow)
        {
            if (lastRow < firstRow)
                return string.Empty;
            var cols = Vte.vte_terminal_get_column_count(vte);
            var text = Vte.vte_terminal_get_text_range(vte, firstRow, 0, lastRow, cols, IntPtr.Zero, IntPtr.Zero,
                IntPtr.Zero);
            return Gtk3.TakeUtf8(text);
        }

        private void ContentsChanged()
        {
            if (pid <= 0)
                return;
            Vte.vte_terminal_get_cursor_position(vte, out _, out var row);

            if (TerminalControl.PrintOutput && row > loggedRow)
            {
                var lines = TextRows(loggedRow, row - 1).TrimEnd('\n');
                loggedRow = row;
                if (lines.Length > 0)
                    WriteLog(LogType.Output, lines + "\n");
            }

            var recent = TextRows(Math.Max(startRow, row - ScanRows), row);
            var current = TextRows(row, row).TrimEnd('\n');

            if (Protocol == TerminalProtocol.Telnet)
            {
                if (!connected && recent.Contains("Connected to "))
                    MarkConnected();
                if (!loginSent && row != answeredRow && LoginPrompt.IsMatch(current) && !string.IsNullOrEmpty(UserName))
                {
                    loginSent = true;
                    answeredRow = row;
                    TerminalControl.SendText(UserName + "\r");
                    return;
                }
            }

            if (!changedKeyReported && recent.Contains("REMOTE HOST IDENTIFICATION HAS CHANGED"))
            {
                changedKeyReported = true;
                var index = recent.IndexOf("REMOTE HOST IDENTIFICATION HAS CHANGED", StringComparison.Ordinal);
                var match = Fingerprint.Match(recent, index);
                WriteLog(LogType.Warning, "The server's host key has changed.");
                if (AskServerAuthentication(SshServerAuthenticationCode.HostKeyChanged, match.Success ? match.Value : null)
                    == SshServerAuthenticationResponse.Abort)
                {
                    Disconnect();
                    return;
                }

                // ssh refuses a changed key by itself; start it again without host-key checking when it exits.
                if (!ignoreHostKey)
                    restartIgnoringHostKey = true;
            }

            // ssh: answer only until logged in. telnet is "connected" before its login, so it answers one
            // password prompt there.
            if (row == answeredRow || (Protocol == TerminalProtocol.Ssh ? connected : passwordAttempts > 0))
                return;

            if (HostKeyQuestion.IsMatch(current))
            {
                answeredRow = row;
                var match = Fingerprint.Match(recent);
                var answer = AskServerAuthentication(SshServerAuthenticationCode.HostKeyUnknown,
                    match.Success ? match.Value : null);
                TerminalControl.SendText(answer == SshServerAuthenticationResponse.Abort ? "no\r" : "yes\r");
            }
            else if (PasswordPrompt.IsMatch(current))
            {
                answeredRow = row;
                passwordAttempts++;
                var secret = passwordAttempts == 1 && Password != null && Password.Length > 0
                    ? Password
                    : NeedPassword?.Invoke(this);
                // No password at hand: the user types it into the terminal.
                if (secret != null)
                    TerminalControl.SendText(secret.Reveal() + "\r");
            }
        }

        private SshServerAuthenticationResponse AskServerAuthentication(SshServerAuthenticationCode code, string fingerprint)
        {
            var handler = SshServerAuthentication;
            // With nobody to ask, an unknown key is refused and a changed one is let through (ssh then refuses
            // password logins itself).
            if (handler == null)
                return code == SshServerAuthenticationCode.HostKeyUnknown
                    ? SshServerAuthenticationResponse.Abort
                    : SshServerAuthenticationResponse.IgnoreAndContinue;
            return handler(this, code, fingerprint);
        }

        private void ChildExited(int status)
        {
            Vte.vte_terminal_get_cursor_position(vte, out _, out var row);
            if (TerminalControl.PrintOutput && row >= loggedRow)
            {
                var lines = TextRows(loggedRow, row).TrimEnd('\n');
                if (lines.Length > 0)
                    WriteLog(LogType.Output, lines + "\n");
            }

            var tail = TextRows(Math.Max(startRow, row - ScanRows), row);
            pid = 0;
            if (restartIgnoringHostKey && !userDisconnect && !connected)
            {
                ignoreHostKey = true;
                if (StartClient())
                    return;
            }

            var signalled = (status & 0x7f) != 0;
            var exitCode = (status >> 8) & 0xff;
            DisconnectionReason = userDisconnect ? CompletionCode.Success : Classify(signalled, exitCode, tail);
            WriteLog(DisconnectionReason == CompletionCode.Success ? LogType.Info : LogType.Error,
                "Disconnected (" + (signalled ? "signal " + (status & 0x7f) : "exit code " + exitCode) + "): " +
                DisconnectionReason + ".");
            connected = false;
            Disconnected?.Invoke(this, EventArgs.Empty);
        }

        private CompletionCode Classify(bool signalled, int exitCode, string tail)
        {
            if (signalled)
                return connected ? CompletionCode.KLIB_ERR_CONNECTION_LOST : CompletionCode.KLIB_ERR_INTERNAL_ERROR;

            if (tail.Contains("Host key verification failed"))
                return CompletionCode.KLIB_ERR_HOST_KEY_VERIFICATION_FAILED;
            if (!connected && (tail.Contains("Permission denied") || tail.Contains("Too many authentication failures")))
                return CompletionCode.KLIB_ERR_AUTHENTICATION_FAILED;

            if (Protocol == TerminalProtocol.Telnet)
                return exitCode != 0 && !connected ? CompletionCode.KLIB_ERR_CONNECTION_FAILED : CompletionCode.Success;

            // ssh gives 255 for its own errors, otherwise the remote command's status (a normal logout).
            if (exitCode != 255)
                return CompletionCode.Success;
            return connected ? CompletionCode.KLIB_ERR_CONNECTION_LOST : CompletionCode.KLIB_ERR_CONNECTION_FAILED;
        }

        private static SshTerminal Find(IntPtr terminal)
        {
            lock (Instances)
                return Instances.TryGetValue(terminal, out var instance) ? instance : null;
        }

        private static void OnChildExited(IntPtr terminal, int status, IntPtr data) =>
            Guard(() => Find(terminal)?.ChildExited(status));

        private static void OnContentsChanged(IntPtr terminal, IntPtr data) =>
            Guard(() => Find(terminal)?.ContentsChanged());

        private static void OnTitleChanged(IntPtr terminal, IntPtr data) =>
            Guard(() =>
            {
                var instance = Find(terminal);
                if (instance != null && Gtk3.Utf8(Vte.vte_terminal_get_window_title(terminal)) == instance.connectedMarker)
                    instance.MarkConnected();
            });

        private static void OnVteDestroyed(IntPtr terminal, IntPtr data)
        {
            lock (Instances)
                Instances.Remove(terminal);
        }

        // An exception must not unwind into native code.
        private static void Guard(Action action)
        {
            try
            {
                action();
            }
            catch (Exception exception)
            {
                Console.Error.WriteLine("SshTerminal: " + exception);
            }
        }
    }

    internal static class Vte
    {
        private const string Lib = "libvte-2.91.so.0";

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        internal delegate void ChildExitedFunc(IntPtr terminal, int status, IntPtr data);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        internal delegate void SimpleSignalFunc(IntPtr terminal, IntPtr data);

        [DllImport(Lib)]
        internal static extern IntPtr vte_terminal_new();

        [DllImport(Lib)]
        private static extern bool vte_terminal_spawn_sync(IntPtr terminal, int ptyFlags, IntPtr workingDirectory,
            IntPtr[] argv, IntPtr envv, int spawnFlags, IntPtr childSetup, IntPtr childSetupData, out int childPid,
            IntPtr cancellable, out IntPtr error);

        [DllImport(Lib)]
        internal static extern void vte_terminal_feed_child(IntPtr terminal, byte[] text, IntPtr length);

        [DllImport(Lib)]
        internal static extern void vte_terminal_get_cursor_position(IntPtr terminal, out long column, out long row);

        [DllImport(Lib)]
        internal static extern long vte_terminal_get_column_count(IntPtr terminal);

        [DllImport(Lib)]
        internal static extern IntPtr vte_terminal_get_text_range(IntPtr terminal, long startRow, long startCol,
            long endRow, long endCol, IntPtr isSelected, IntPtr userData, IntPtr attributes);

        [DllImport(Lib)]
        internal static extern IntPtr vte_terminal_get_window_title(IntPtr terminal);

        /// <summary>vte_terminal_spawn_sync with argv[0] looked up in PATH and the environment inherited.</summary>
        internal static bool Spawn(IntPtr terminal, IList<string> argv, out int pid, out string error)
        {
            var native = new IntPtr[argv.Count + 1];
            try
            {
                for (var i = 0; i < argv.Count; i++)
                    native[i] = Gtk3.AllocUtf8(argv[i]);
                var ok = vte_terminal_spawn_sync(terminal, 0, IntPtr.Zero, native, IntPtr.Zero, 1 << 2, IntPtr.Zero,
                    IntPtr.Zero, out pid, IntPtr.Zero, out var gerror);
                error = null;
                if (!ok)
                {
                    // GError { GQuark domain; gint code; gchar *message; }
                    error = gerror == IntPtr.Zero ? "unknown error" : Gtk3.Utf8(Marshal.ReadIntPtr(gerror, 8));
                    if (gerror != IntPtr.Zero)
                        Gtk3.g_error_free(gerror);
                }

                return ok;
            }
            finally
            {
                foreach (var p in native)
                    if (p != IntPtr.Zero)
                        Marshal.FreeHGlobal(p);
            }
        }
    }

    internal static class GObjectNative
    {
        [DllImport("libgobject-2.0.so.0")]
        internal static extern IntPtr g_object_ref_sink(IntPtr obj);

        [DllImport("libgobject-2.0.so.0")]
        private static extern ulong g_signal_connect_data(IntPtr instance, string signal, Delegate handler,
            IntPtr data, IntPtr destroyData, int flags);

        internal static void Connect(IntPtr instance, string signal, Delegate handler) =>
            g_signal_connect_data(instance, signal, handler, IntPtr.Zero, IntPtr.Zero, 0);
    }

    internal static class LibC
    {
        [DllImport("libc", SetLastError = true)]
        internal static extern int kill(int pid, int signal);
    }

    internal static class Gtk3
    {
        [DllImport("libgtk-3.so.0")]
        internal static extern IntPtr gtk_scrollable_get_vadjustment(IntPtr scrollable);

        [DllImport("libglib-2.0.so.0")]
        internal static extern void g_free(IntPtr mem);

        [DllImport("libglib-2.0.so.0")]
        internal static extern void g_error_free(IntPtr error);

        [DllImport("libglib-2.0.so.0")]
        private static extern IntPtr g_main_context_default();

        [DllImport("libglib-2.0.so.0")]
        private static extern bool g_main_context_acquire(IntPtr context);

        [DllImport("libglib-2.0.so.0")]
        private static extern void g_main_context_release(IntPtr context);

        /// <summary>Runs work on the thread that owns GTK's main context: here if this thread may own it (the
        /// main loop runs here, or runs nowhere), else on the main loop while this thread waits.</summary>
        internal static T OnMainThread<T>(Func<T> work)
        {
            var context = g_main_context_default();
            if (g_main_context_acquire(context))
            {
                try
                {
                    return work();
                }
                finally
                {
                    g_main_context_release(context);
                }
            }

            var result = default(T);
            Exception failure = null;
            using (var done = new ManualResetEventSlim())
            {
                Gtk.Application.Invoke((sender, args) =>
                {
                    try
                    {
                        result = work();
                    }
                    catch (Exception exception)
                    {
                        failure = exception;
                    }
                    finally
                    {
                        done.Set();
                    }
                });
                done.Wait();
            }

            if (failure != null)
                throw new InvalidOperationException(failure.Message, failure);
            return result;
        }

        internal static IntPtr AllocUtf8(string value)
        {
            var bytes = Encoding.UTF8.GetBytes(value);
            var p = Marshal.AllocHGlobal(bytes.Length + 1);
            Marshal.Copy(bytes, 0, p, bytes.Length);
            Marshal.WriteByte(p, bytes.Length, 0);
            return p;
        }

        internal static string Utf8(IntPtr p)
        {
            if (p == IntPtr.Zero)
                return null;
            var length = 0;
            while (Marshal.ReadByte(p, length) != 0)
                length++;
            var bytes = new byte[length];
            Marshal.Copy(p, bytes, 0, length);
            return Encoding.UTF8.GetString(bytes);
        }

        /// <summary>Reads a UTF-8 string that the caller owns and frees it with g_free.</summary>
        internal static string TakeUtf8(IntPtr p)
        {
            var text = Utf8(p) ?? string.Empty;
            if (p != IntPtr.Zero)
                g_free(p);
            return text;
        }
    }
}
