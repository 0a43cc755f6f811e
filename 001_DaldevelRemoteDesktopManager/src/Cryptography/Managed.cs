/*
 * Checks a password against a stored 48-byte value by deriving again with the stored salt and
 * comparing the result with the last 32 bytes.
 */
using System;
using System.Linq;
using System.Security.Cryptography;

namespace Daldevel.Cryptography
{
    /// <summary>
    /// Password hashes: 16 bytes of salt followed by 32 bytes of PBKDF2-SHA1 over the password.
    /// </summary>
    public static class Managed
    {
        private const int SaltLength = 16;
        private const int HashLength = 32;
        private const int Iterations = 10000;

        public static bool VerifyPassword(byte[] password, byte[] hash)
        {
            // Any other length, including an empty or null array, fails before any derivation
            // runs.
            if (hash == null || hash.Length != SaltLength + HashLength)
            {
                return false;
            }
            byte[] salt = hash.Take(SaltLength).ToArray();
            return Derive(password, salt).SequenceEqual(hash.Skip(SaltLength));
        }

        private static byte[] Derive(byte[] password, byte[] salt)
        {
            // The same salt, iteration count and output length reproduce the stored bytes only for
            // the same password.
            using (Rfc2898DeriveBytes derive = new Rfc2898DeriveBytes(password, salt, Iterations))
            {
                return derive.GetBytes(HashLength);
            }
        }
    }
}
