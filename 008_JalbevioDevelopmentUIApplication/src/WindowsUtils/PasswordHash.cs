using System;
using System.Security.Cryptography;

namespace Jalbevio.WindowsUtils
{
    /// <summary>
    /// Salted password hashes (PBKDF2 with SHA-1), kept as "iterations:salt:hash" in Base64.
    /// </summary>
    public static class PasswordHash
    {
        private const int SALT_BYTES = 24;
        private const int HASH_BYTES = 24;
        private const int ITERATIONS = 10000;

        public static string CreateHash(string password)
        {
            byte[] salt = new byte[SALT_BYTES];
            using (RandomNumberGenerator rng = RandomNumberGenerator.Create())
            {
                rng.GetBytes(salt);
            }
            byte[] hash = Pbkdf2(password, salt, ITERATIONS, HASH_BYTES);
            return ITERATIONS + ":" + Convert.ToBase64String(salt) + ":" + Convert.ToBase64String(hash);
        }

        /// <summary>
        /// False for a wrong password and for a stored hash that is not in the form CreateHash gives.
        /// </summary>
        public static bool ValidatePassword(string password, string correctHash)
        {
            string[] parts = correctHash.Split(':');
            if (parts.Length != 3)
            {
                return false;
            }
            try
            {
                int iterations = Int32.Parse(parts[0]);
                byte[] salt = Convert.FromBase64String(parts[1]);
                byte[] hash = Convert.FromBase64String(parts[2]);
                byte[] testHash = Pbkdf2(password, salt, iterations, hash.Length);
                return SlowEquals(hash, testHash);
            }
            catch (FormatException)
            {
                return false;
            }
        }

        /// <summary>
        /// Compares every byte whatever the first difference, so the time taken tells nothing.
        /// </summary>
        private static bool SlowEquals(byte[] a, byte[] b)
        {
            int diff = a.Length ^ b.Length;
            for (int i = 0; (i < a.Length) && (i < b.Length); i++)
            {
                diff |= a[i] ^ b[i];
            }
            return diff == 0;
        }

        private static byte[] Pbkdf2(string password, byte[] salt, int iterations, int outputBytes)
        {
            using (Rfc2898DeriveBytes pbkdf2 = new Rfc2898DeriveBytes(password, salt, iterations))
            {
                return pbkdf2.GetBytes(outputBytes);
            }
        }
    }
}
