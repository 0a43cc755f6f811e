// Stand-in for outside code: Daldevel.NativeSessions VNC session (IVNCSession, VNCSession, VNCConfiguration,
// Encoding). It drives Debian's libvncclient (libvncclient.so.1, package libvncclient1, 0.9.14) through P/Invoke:
// rfbGetClient + rfbInitClient connect, a thread runs WaitForMessage/HandleRFBServerMessage, and the library's
// callbacks (GetPassword, GetCredential, MallocFrameBuffer, GotFrameBufferUpdate, GotXCutText) feed the session's
// delegates. The frame buffer is 32 bits per pixel, B,G,R,X bytes in memory (Cairo FORMAT_RGB24), stride Width*4.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Security;
using System.Threading;

namespace Daldevel.NativeSessions
{
    /// <summary>Preferred framebuffer encoding; the others stay allowed after it.</summary>
    public enum Encoding
    {
        Raw,
        ZRLE,
        Tight,
        Hextile,
        ARD
    }

    public class VNCConfiguration
    {
        public string Host { get; set; }
        public int Port { get; set; } = 5900;
        /// <summary>For security types that ask for a user name (ARD 30, MS-Logon 113, VeNCrypt plain).</summary>
        public string Username { get; set; }
        public SecureString Password { get; set; }
        public Encoding Encoding { get; set; } = Encoding.Tight;
        /// <summary>RFB security type: 2 VNC password (any type the server offers is then allowed), 17 Ultra,
        /// 30 ARD (31/32 are taken as 30), 113 MS-Logon II; anything but 2 restricts the session to that type.</summary>
        public uint AuthenticationType { get; set; } = 2;
        public bool DisableClipboard { get; set; }
        /// <summary>Apple server: ARD authentication is tried first, then a VNC password.</summary>
        public bool IsAppleRemoteDesktop { get; set; }
        public bool ViewOnly { get; set; }
        public bool EmulateMiddleMouseButton { get; set; }
        public bool InvertedMouseButtons { get; set; }
        /// <summary>Keysym sent instead of Control_L/R; 0 keeps the key.</summary>
        public uint CtrlKeyReplacement { get; set; }
        /// <summary>Keysym sent instead of Alt_L/R; 0 keeps the key.</summary>
        public uint AltKeyReplacement { get; set; }
        /// <summary>Keysym sent instead of Shift_L/R; 0 keeps the key.</summary>
        public uint ShiftKeyReplacement { get; set; }
        /// <summary>Keysym sent instead of Super_L/R; 0 keeps the key.</summary>
        public uint WindowsKeyReplacement { get; set; }
        /// <summary>UltraVNC repeater "host[:port]" (port 5900 when omitted); Host/Port are then the destination
        /// the repeater connects to.</summary>
        public string ProxyHostName { get; set; }
        public bool TrackMouseMovement { get; set; }
    }

    public interface IVNCSession
    {
        /// <summary>Raised on the session thread when the server changes the desktop size; MemoryBuffer is new.</summary>
        Action<int, int> DesktopSizeChanged { get; set; }
        /// <summary>Raised on the session thread after a rectangle of MemoryBuffer was updated.</summary>
        Action<int, int, int, int> RegionUpdated { get; set; }
        /// <summary>Raised on the session thread with the server's clipboard text.</summary>
        Action<string> ServerClipboardChanged { get; set; }
        VNCConfiguration Configuration { get; set; }
        bool IsRunning { get; }
        int Width { get; }
        int Height { get; }
        IntPtr MemoryBuffer { get; }
        void Cancel();
        int Connect();
        void Disconnect();
        void StartUpdateProcess();
        void SendKeyboardInput(uint keysym, bool down);
        void SendMouseInput(int mask, int x, int y);
        void SendClipboard(string text);
    }

    public class VNCSession : IVNCSession
    {
        /// <summary>Connect results.</summary>
        public const int Ok = 0, InvalidConfiguration = 1, ConnectionFailed = 2, AuthenticationFailed = 3,
            Cancelled = 4, InternalError = 5;

        private static readonly Dictionary<IntPtr, VNCSession> Sessions = new Dictionary<IntPtr, VNCSession>();
        private static readonly Native.GetPasswordProc GetPasswordCallback = OnGetPassword;
        private static readonly Native.GetCredentialProc GetCredentialCallback = OnGetCredential;
        private static readonly Native.MallocFrameBufferProc MallocFrameBufferCallback = OnMallocFrameBuffer;
        private static readonly Native.GotFrameBufferUpdateProc GotFrameBufferUpdateCallback = OnGotFrameBufferUpdate;
        private static readonly Native.GotXCutTextProc GotXCutTextCallback = OnGotXCutText;
        private static readonly System.Text.Encoding Latin1 = System.Text.Encoding.GetEncoding("iso-8859-1");

        private readonly object connectLock = new object();
        // Serialises every use of the rfbClient: libvncclient is not thread-safe.
        private readonly object sync = new object();
        private readonly List<Action> pending = new List<Action>();
        // Frame buffers are freed only when the session is finalized: a renderer may still hold the last one.
        private readonly List<IntPtr> frameBuffers = new List<IntPtr>();

        private IntPtr client;
        private IntPtr encodings;
        private Thread updateThread;
        private volatile bool running;
        private volatile bool cancelled;
        private volatile bool cleanupByUpdateThread;
        private volatile bool connecting;
        private bool credentialsAsked;

        ~VNCSession()
        {
            foreach (var buffer in frameBuffers)
                Native.free(buffer);
        }

        public Action<int, int> DesktopSizeChanged { get; set; }
        public Action<int, int, int, int> RegionUpdated { get; set; }
        public Action<string> ServerClipboardChanged { get; set; }
        public VNCConfiguration Configuration { get; set; }
        public bool IsRunning => running;
        public int Width { get; private set; }
        public int Height { get; private set; }
        public IntPtr MemoryBuffer { get; private set; }

        /// <summary>Stops a Connect in progress (it returns Cancelled once the library gives control back) or ends
        /// a running session.</summary>
        public void Cancel()
        {
            cancelled = true;
            if (running)
                Disconnect();
        }

        /// <summary>Connects and authenticates; blocks. 0 when connected, otherwise one of the result constants.
        /// </summary>
        public int Connect()
        {
            lock (connectLock)
            {
                if (running)
                    return Ok;
                var config = Configuration;
                if (config == null || string.IsNullOrWhiteSpace(config.Host))
                    return InvalidConfiguration;

                Disconnect();
                cancelled = false;
                credentialsAsked = false;
                lock (pending)
                    pending.Clear();

                IntPtr c;
                lock (sync)
                {
                    c = Native.rfbGetClient(8, 3, 4);
                    if (c == IntPtr.Zero)
                        return InternalError;
                    if (!Native.LayoutMatches(c))
                    {
                        Native.rfbClientCleanup(c);
                        return InternalError;
                    }

                    Configure(c, config);
                    lock (Sessions)
                        Sessions[c] = this;
                    client = c;
                }

                // Blocking network I/O outside the lock; nothing else uses the client before Connect returns
                // (Disconnect meanwhile only cancels).
                connecting = true;
                bool ok;
                try
                {
                    ok = Native.rfbInitClient(c, IntPtr.Zero, IntPtr.Zero);
                }
                finally
                {
                    connecting = false;
                }

                if (!ok)
                {
                    // rfbInitClient has already called rfbClientCleanup.
                    lock (sync)
                    {
                        lock (Sessions)
                            Sessions.Remove(c);
                        client = IntPtr.Zero;
                        FreeEncodings();
                    }

                    return cancelled ? Cancelled : credentialsAsked ? AuthenticationFailed : ConnectionFailed;
                }

                if (cancelled)
                {
                    Cleanup();
                    return Cancelled;
                }

                running = true;
                return Ok;
            }
        }

        public void Disconnect()
        {
            if (connecting)
            {
                cancelled = true;
                return;
            }

            running = false;
            var thread = updateThread;
            if (thread != null && thread == Thread.CurrentThread)
            {
                // Called from a delegate on the session thread: that thread cleans up when its loop ends.
                cleanupByUpdateThread = true;
                return;
            }

            thread?.Join();
            updateThread = null;
            Cleanup();
        }

        /// <summary>Starts the thread that receives framebuffer updates and raises the delegates.</summary>
        public void StartUpdateProcess()
        {
            if (!running || updateThread != null)
                return;
            cleanupByUpdateThread = false;
            updateThread = new Thread(UpdateLoop) { IsBackground = true, Name = "VNCSession updates" };
            updateThread.Start();
        }

        public void SendKeyboardInput(uint keysym, bool down)
        {
            if (!running || Configuration?.ViewOnly == true)
                return;
            var key = ReplaceKey(keysym);
            lock (sync)
                if (client != IntPtr.Zero)
                    Native.SendKeyEvent(client, key, down);
        }

        /// <summary>mask: RFB button bits (1 left, 2 middle, 4 right, 8 wheel up, 16 wheel down).</summary>
        public void SendMouseInput(int mask, int x, int y)
        {
            if (!running || Configuration?.ViewOnly == true)
                return;
            lock (sync)
                if (client != IntPtr.Zero)
                    Native.SendPointerEvent(client, Math.Max(0, x), Math.Max(0, y), mask);
        }

        /// <summary>Sends text as the client's cut text (Latin-1, as RFB defines it).</summary>
        public void SendClipboard(string text)
        {
            if (!running || text == null || Configuration?.DisableClipboard == true)
                return;
            var bytes = Latin1.GetBytes(text);
            lock (sync)
                if (client != IntPtr.Zero)
                    Native.SendClientCutText(client, bytes, bytes.Length);
        }

        private void Configure(IntPtr c, VNCConfiguration config)
        {
            // B,G,R,X bytes on a little-endian machine.
            Marshal.WriteByte(c, Native.OffsetRedShift, 16);
            Marshal.WriteByte(c, Native.OffsetGreenShift, 8);
            Marshal.WriteByte(c, Native.OffsetBlueShift, 0);

            Marshal.WriteIntPtr(c, Native.OffsetGetPassword, Marshal.GetFunctionPointerForDelegate(GetPasswordCallback));
            Marshal.WriteIntPtr(c, Native.OffsetGetCredential,
                Marshal.GetFunctionPointerForDelegate(GetCredentialCallback));
            Marshal.WriteIntPtr(c, Native.OffsetMallocFrameBuffer,
                Marshal.GetFunctionPointerForDelegate(MallocFrameBufferCallback));
            Marshal.WriteIntPtr(c, Native.OffsetGotFrameBufferUpdate,
                Marshal.GetFunctionPointerForDelegate(GotFrameBufferUpdateCallback));
            Marshal.WriteIntPtr(c, Native.OffsetGotXCutText, Marshal.GetFunctionPointerForDelegate(GotXCutTextCallback));

            var port = config.Port > 0 ? config.Port : 5900;
            if (string.IsNullOrWhiteSpace(config.ProxyHostName))
            {
                SetString(c, Native.OffsetServerHost, config.Host.Trim());
                Marshal.WriteInt32(c, Native.OffsetServerPort, port);
            }
            else
            {
                var proxy = config.ProxyHostName.Trim();
                var proxyPort = 5900;
                var colon = proxy.LastIndexOf(':');
                if (colon > 0 && proxy.IndexOf(':') == colon && int.TryParse(proxy.Substring(colon + 1), out var p))
                {
                    proxyPort = p;
                    proxy = proxy.Substring(0, colon);
                }

                SetString(c, Native.OffsetServerHost, proxy);
                Marshal.WriteInt32(c, Native.OffsetServerPort, proxyPort);
                SetString(c, Native.OffsetDestHost, config.Host.Trim());
                Marshal.WriteInt32(c, Native.OffsetDestPort, port);
            }

            encodings = Native.AllocString(EncodingsString(config.Encoding));
            Marshal.WriteIntPtr(c, Native.OffsetEncodingsString, encodings);
            Marshal.WriteByte(c, Native.OffsetViewOnly, (byte)(config.ViewOnly ? 1 : 0));

            var schemes = AuthSchemes(config);
            if (schemes != null)
                Native.SetClientAuthSchemes(c, schemes, schemes.Length);
        }

        private static string EncodingsString(Encoding encoding)
        {
            switch (encoding)
            {
                case Encoding.Raw:
                    return "raw copyrect tight zrle hextile zlib corre rre";
                case Encoding.ZRLE:
                    return "zrle copyrect tight hextile zlib corre rre raw";
                case Encoding.Hextile:
                    return "hextile copyrect tight zrle zlib corre rre raw";
                case Encoding.ARD:
                    // Apple's own encodings are not in libvncclient; ZRLE is what Apple servers do best.
                    return "zrle copyrect hextile raw";
                default:
                    return "tight zrle ultra copyrect hextile zlib corre rre raw";
            }
        }

        private static uint[] AuthSchemes(VNCConfiguration config)
        {
            const uint vncAuth = 2, ard = 30;
            var type = config.AuthenticationType == 31 || config.AuthenticationType == 32 ? ard : config.AuthenticationType;
            if (config.IsAppleRemoteDesktop)
                return new[] { type == vncAuth ? ard : type, vncAuth };
            return type == vncAuth || type == 0 ? null : new[] { type };
        }

        private uint ReplaceKey(uint keysym)
        {
            var config = Configuration;
            uint replacement = 0;
            switch (keysym)
            {
                case 0xffe3: // Control_L
                case 0xffe4: // Control_R
                    replacement = config.CtrlKeyReplacement;
                    break;
                case 0xffe9: // Alt_L
                case 0xffea: // Alt_R
                    replacement = config.AltKeyReplacement;
                    break;
                case 0xffe1: // Shift_L
                case 0xffe2: // Shift_R
                    replacement = config.ShiftKeyReplacement;
                    break;
                case 0xffeb: // Super_L
                case 0xffec: // Super_R
                    replacement = config.WindowsKeyReplacement;
                    break;
            }

            return replacement != 0 ? replacement : keysym;
        }

        private void UpdateLoop()
        {
            try
            {
                while (running)
                {
                    var c = client;
                    var ready = Native.WaitForMessage(c, 100000);
                    if (ready < 0 && Marshal.GetLastWin32Error() == 4) // EINTR: the wait was only interrupted
                        continue;
                    if (ready < 0)
                        break;
                    if (ready == 0)
                        continue;
                    bool ok;
                    lock (sync)
                    {
                        if (!running)
                            break;
                        ok = Native.HandleRFBServerMessage(c);
                    }

                    RaisePending();
                    if (!ok)
                        break;
                }
            }
            catch (Exception exception)
            {
                Console.Error.WriteLine("VNCSession: " + exception);
            }
            finally
            {
                running = false;
                if (cleanupByUpdateThread)
                {
                    updateThread = null;
                    Cleanup();
                }
            }
        }

        private void RaisePending()
        {
            Action[] actions;
            lock (pending)
            {
                actions = pending.ToArray();
                pending.Clear();
            }

            foreach (var action in actions)
                action();
        }

        private void Queue(Action action)
        {
            lock (pending)
                pending.Add(action);
        }

        private void Cleanup()
        {
            lock (sync)
            {
                if (client == IntPtr.Zero)
                    return;
                lock (Sessions)
                    Sessions.Remove(client);
                Native.rfbClientCleanup(client);
                client = IntPtr.Zero;
                FreeEncodings();
            }
        }

        private void FreeEncodings()
        {
            if (encodings != IntPtr.Zero)
                Native.free(encodings);
            encodings = IntPtr.Zero;
        }

        private static void SetString(IntPtr c, int offset, string value)
        {
            Native.free(Marshal.ReadIntPtr(c, offset));
            Marshal.WriteIntPtr(c, offset, Native.AllocString(value));
        }

        private string PlainPassword()
        {
            var secure = Configuration?.Password;
            if (secure == null || secure.Length == 0)
                return string.Empty;
            var p = Marshal.SecureStringToGlobalAllocUnicode(secure);
            try
            {
                return Marshal.PtrToStringUni(p);
            }
            finally
            {
                Marshal.ZeroFreeGlobalAllocUnicode(p);
            }
        }

        private static VNCSession Find(IntPtr c)
        {
            lock (Sessions)
                return Sessions.TryGetValue(c, out var session) ? session : null;
        }

        // The library frees the returned string.
        private static IntPtr OnGetPassword(IntPtr c)
        {
            try
            {
                var session = Find(c);
                if (session == null || session.cancelled)
                    return IntPtr.Zero;
                session.credentialsAsked = true;
                return Native.AllocString(session.PlainPassword());
            }
            catch (Exception exception)
            {
                Console.Error.WriteLine("VNCSession: " + exception);
                return IntPtr.Zero;
            }
        }

        // The library frees the credential and its strings (FreeUserCredential).
        private static IntPtr OnGetCredential(IntPtr c, int credentialType)
        {
            try
            {
                var session = Find(c);
                if (session == null || session.cancelled || credentialType != Native.RfbCredentialTypeUser)
                    return IntPtr.Zero;
                session.credentialsAsked = true;
                var credential = Native.calloc((UIntPtr)Native.SizeOfCredential, (UIntPtr)1);
                Marshal.WriteIntPtr(credential, 0, Native.AllocString(session.Configuration.Username ?? string.Empty));
                Marshal.WriteIntPtr(credential, IntPtr.Size, Native.AllocString(session.PlainPassword()));
                return credential;
            }
            catch (Exception exception)
            {
                Console.Error.WriteLine("VNCSession: " + exception);
                return IntPtr.Zero;
            }
        }

        private static byte OnMallocFrameBuffer(IntPtr c)
        {
            try
            {
                var session = Find(c);
                if (session == null)
                    return 0;
                var width = Marshal.ReadInt32(c, Native.OffsetWidth);
                var height = Marshal.ReadInt32(c, Native.OffsetHeight);
                var buffer = Native.calloc((UIntPtr)((ulong)Math.Max(width, 1) * (ulong)Math.Max(height, 1) * 4),
                    (UIntPtr)1);
                if (buffer == IntPtr.Zero)
                    return 0;
                Marshal.WriteIntPtr(c, Native.OffsetFrameBuffer, buffer);
                session.frameBuffers.Add(buffer);
                session.MemoryBuffer = buffer;
                session.Width = width;
                session.Height = height;
                // The first buffer comes with Connect; later ones are resizes.
                if (session.running)
                    session.Queue(() => session.DesktopSizeChanged?.Invoke(width, height));
                return 1;
            }
            catch (Exception exception)
            {
                Console.Error.WriteLine("VNCSession: " + exception);
                return 0;
            }
        }

        private static void OnGotFrameBufferUpdate(IntPtr c, int x, int y, int w, int h)
        {
            var session = Find(c);
            session?.Queue(() => session.RegionUpdated?.Invoke(x, y, w, h));
        }

        private static void OnGotXCutText(IntPtr c, IntPtr text, int length)
        {
            var session = Find(c);
            if (session == null || session.Configuration?.DisableClipboard == true || text == IntPtr.Zero || length < 0)
                return;
            var bytes = new byte[length];
            Marshal.Copy(text, bytes, 0, length);
            var value = Latin1.GetString(bytes);
            session.Queue(() => session.ServerClipboardChanged?.Invoke(value));
        }
    }

    /// <summary>libvncclient 0.9.14 (Debian bookworm) bindings. Offsets into rfbClient were measured with gcc against
    /// that version's rfb/rfbclient.h (LibJPEG, LibZ, SASL, GnuTLS enabled) and are checked at run time.</summary>
    internal static class Native
    {
        private const string Lib = "libvncclient.so.1";

        internal const int OffsetFrameBuffer = 0;
        internal const int OffsetWidth = 8;
        internal const int OffsetHeight = 12;
        internal const int OffsetViewOnly = 25;             // appData.viewOnly (rfbBool = int8_t)
        internal const int OffsetEncodingsString = 32;      // appData.encodingsString
        internal const int OffsetServerHost = 80;
        internal const int OffsetServerPort = 88;
        internal const int OffsetSock = 307320;
        internal const int OffsetBitsPerPixel = 307336;     // format.bitsPerPixel
        internal const int OffsetRedShift = 307346;
        internal const int OffsetGreenShift = 307347;
        internal const int OffsetBlueShift = 307348;
        internal const int OffsetGotFrameBufferUpdate = 359624;
        internal const int OffsetGetPassword = 359632;
        internal const int OffsetMallocFrameBuffer = 359640;
        internal const int OffsetGotXCutText = 359648;
        internal const int OffsetGetCredential = 359768;
        internal const int OffsetDestHost = 359784;
        internal const int OffsetDestPort = 359792;
        internal const int OffsetConnectTimeout = 359960;
        internal const int SizeOfCredential = 40;
        internal const int RfbCredentialTypeUser = 2;

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        internal delegate IntPtr GetPasswordProc(IntPtr client);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        internal delegate IntPtr GetCredentialProc(IntPtr client, int credentialType);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        internal delegate byte MallocFrameBufferProc(IntPtr client);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        internal delegate void GotFrameBufferUpdateProc(IntPtr client, int x, int y, int w, int h);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        internal delegate void GotXCutTextProc(IntPtr client, IntPtr text, int length);

        [DllImport(Lib)]
        internal static extern IntPtr rfbGetClient(int bitsPerSample, int samplesPerPixel, int bytesPerPixel);

        [DllImport(Lib)]
        [return: MarshalAs(UnmanagedType.U1)]
        internal static extern bool rfbInitClient(IntPtr client, IntPtr argc, IntPtr argv);

        [DllImport(Lib)]
        internal static extern void rfbClientCleanup(IntPtr client);

        [DllImport(Lib, SetLastError = true)]
        internal static extern int WaitForMessage(IntPtr client, uint usecs);

        [DllImport(Lib)]
        [return: MarshalAs(UnmanagedType.U1)]
        internal static extern bool HandleRFBServerMessage(IntPtr client);

        [DllImport(Lib)]
        [return: MarshalAs(UnmanagedType.U1)]
        internal static extern bool SendPointerEvent(IntPtr client, int x, int y, int buttonMask);

        [DllImport(Lib)]
        [return: MarshalAs(UnmanagedType.U1)]
        internal static extern bool SendKeyEvent(IntPtr client, uint key, [MarshalAs(UnmanagedType.U1)] bool down);

        [DllImport(Lib)]
        [return: MarshalAs(UnmanagedType.U1)]
        internal static extern bool SendClientCutText(IntPtr client, byte[] text, int length);

        [DllImport(Lib)]
        internal static extern void SetClientAuthSchemes(IntPtr client, uint[] authSchemes, int size);

        [DllImport("libc")]
        internal static extern IntPtr calloc(UIntPtr count, UIntPtr size);

        [DllImport("libc")]
        internal static extern void free(IntPtr pointer);

        /// <summary>A NUL-terminated UTF-8 copy in C heap memory (the library may free it).</summary>
        internal static IntPtr AllocString(string value)
        {
            var bytes = System.Text.Encoding.UTF8.GetBytes(value ?? string.Empty);
            var p = calloc((UIntPtr)(bytes.Length + 1), (UIntPtr)1);
            if (p != IntPtr.Zero)
                Marshal.Copy(bytes, 0, p, bytes.Length);
            return p;
        }

        /// <summary>Checks the defaults rfbGetClient(8,3,4) writes, so a different libvncclient build is refused
        /// instead of corrupted.</summary>
        internal static bool LayoutMatches(IntPtr client) =>
            Marshal.ReadByte(client, OffsetBitsPerPixel) == 32 &&
            Marshal.ReadInt32(client, OffsetServerPort) == 5900 &&
            Marshal.ReadInt32(client, OffsetDestPort) == 5900 &&
            Marshal.ReadInt32(client, OffsetSock) == -1 &&
            Marshal.ReadIntPtr(client, OffsetGetPassword) != IntPtr.Zero &&
            Marshal.ReadIntPtr(client, OffsetMallocFrameBuffer) != IntPtr.Zero &&
            Marshal.ReadIntPtr(client, OffsetGetCredential) == IntPtr.Zero &&
            Marshal.ReadInt32(client, OffsetConnectTimeout) > 0;
    }
}
