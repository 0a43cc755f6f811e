// Stand-in for outside code: Daldevel.Protocols.SecretString, a small holder for a secret (a password) that keeps
// it out of plain string fields and can be wiped. The `ToSecretString(this string)` extension the client calls
// belongs in Daldevel.Utils: `s == null ? null : new SecretString(s)`.
using System;

namespace Daldevel.Protocols
{
    public sealed class SecretString : IDisposable
    {
        private char[] chars;

        public SecretString(string value)
        {
            chars = (value ?? string.Empty).ToCharArray();
        }

        public int Length => chars?.Length ?? 0;

        /// <summary>The secret as a plain string (for handing it to the peer).</summary>
        public string Reveal()
        {
            if (chars == null)
                throw new ObjectDisposedException(nameof(SecretString));
            return new string(chars);
        }

        public void Dispose()
        {
            if (chars != null)
                Array.Clear(chars, 0, chars.Length);
            chars = null;
        }

        public override string ToString() => "********";
    }
}
