/*
 * Small static helpers: null-or-empty checks for arrays, sequences and strings, label trimming,
 * conversions between strings and SecureString, and lenient GUID parsing. StringUtils forwards its
 * SecureString calls to Extensions, so both entry points behave the same.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security;

namespace Daldevel.Utils
{
    public static class ArrayUtils
    {
        public static bool IsNullOrEmpty<T>(T[] array) => array == null || array.Length == 0;
    }

    public static class StringUtils
    {
        /// <summary>
        /// Removes the dots at the end, as in a menu label that opens a dialog.
        /// </summary>
        public static string TrimDots(this string value) => value?.TrimEnd('.', '\u2026').TrimEnd();

        public static SecureString ToSecureString(string value) => Extensions.ToSecureString(value);

        public static string FromSecureString(SecureString value) => Extensions.FromSecureString(value);
    }

    public static class Extensions
    {
        /// <summary>
        /// Any() stops at the first item, so a lazy sequence is only started, not enumerated in
        /// full.
        /// </summary>
        public static bool IsNullOrEmpty<T>(this IEnumerable<T> items) => items == null || !items.Any();

        public static bool IsNullOrEmpty(this string value) => string.IsNullOrEmpty(value);

        public static void ForEach<T>(this IEnumerable<T> items, Action<T> action)
        {
            foreach (T item in items)
            {
                action(item);
            }
        }

        public static SecureString ToSecureString(this string value)
        {
            SecureString secure = new SecureString();
            // Null becomes an empty secure string. Either way the result is made read-only.
            foreach (char c in value ?? string.Empty)
            {
                secure.AppendChar(c);
            }
            secure.MakeReadOnly();
            return secure;
        }

        public static string FromSecureString(this SecureString value)
        {
            if (value == null)
            {
                return null;
            }
            // The unmanaged copy is zeroed and freed in finally, even if building the managed
            // string throws. The returned string itself stays in managed memory.
            IntPtr pointer = Marshal.SecureStringToGlobalAllocUnicode(value);
            try
            {
                return Marshal.PtrToStringUni(pointer);
            }
            finally
            {
                Marshal.ZeroFreeGlobalAllocUnicode(pointer);
            }
        }

        public static Daldevel.Protocols.SecretString ToSecretString(this string value) => value == null ? null : new Daldevel.Protocols.SecretString(value);

        /// <summary>
        /// Anything unparseable, including null, gives Guid.Empty instead of an exception.
        /// </summary>
        public static Guid ToGuid(this string value) => Guid.TryParse(value, out Guid guid) ? guid : Guid.Empty;
    }
}
