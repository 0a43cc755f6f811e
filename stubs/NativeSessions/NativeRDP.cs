// Stand-in for outside code: Daldevel.NativeSessions.NativeRDP, FreeRDP's error texts from Debian's libfreerdp2
// (libfreerdp2.so.2, package libfreerdp2-2).
using System;
using System.Runtime.InteropServices;

namespace Daldevel.NativeSessions
{
    public static class NativeRDP
    {
        private const string Lib = "libfreerdp2.so.2";

        /// <summary>A static C string (do not free) describing a FreeRDP error: an ERRINFO code (server's reason
        /// for a disconnect, freerdp_get_error_info_string) or, when a class is set in the high 16 bits such as
        /// FREERDP_ERROR_CONNECT_FAILED 0x00020006, a last-error code (freerdp_get_last_error_string).</summary>
        public static IntPtr GetErrorInfoString(int code)
        {
            var value = unchecked((uint)code);
            return (value >> 16) != 0 ? freerdp_get_last_error_string(value) : freerdp_get_error_info_string(value);
        }

        [DllImport(Lib)]
        private static extern IntPtr freerdp_get_error_info_string(uint code);

        [DllImport(Lib)]
        private static extern IntPtr freerdp_get_last_error_string(uint code);
    }
}
