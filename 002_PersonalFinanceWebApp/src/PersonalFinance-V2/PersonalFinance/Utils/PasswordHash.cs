/*
 * Makes and checks salted PBKDF2 password hashes. CreateHash draws a fresh random salt for each
 * call and stores the iteration count alongside it. ValidatePassword reads the count and salt back
 * from the stored string, derives the key again and compares the two byte arrays.
 */
using System;
using System.Linq;
using System.Security.Cryptography;

namespace PersonalFinance.Utils {
    /// <summary>
    /// Solený hash hesla (PBKDF2) ve tvaru "iterace:sůl:hash", sůl a hash v Base64
    /// </summary>
    public static class PasswordHash {
        private const int SaltSize = 16;
        private const int HashSize = 32;
        /// <summary>
        /// Each stored hash carries its own count, so changing this affects only new hashes; old
        /// ones still validate with the count they were made with.
        /// </summary>
        private const int Iterations = 10000;

        public static string CreateHash(string password) {
            byte[] salt = new byte[SaltSize];
            using (RandomNumberGenerator rng = RandomNumberGenerator.Create()) {
                rng.GetBytes(salt);
            }
            return Iterations + ":" + Convert.ToBase64String(salt) + ":" + Convert.ToBase64String(Derive(password, salt, Iterations));
        }

        public static bool ValidatePassword(string password, string correctHash) {
            string[] parts = correctHash.Split(':');
            // The stored string needs at least three colon-separated parts, or indexing throws
            // IndexOutOfRangeException; a non-numeric count or bad Base64 throws FormatException.
            byte[] hash = Derive(password, Convert.FromBase64String(parts[1]), int.Parse(parts[0]));
            return hash.SequenceEqual(Convert.FromBase64String(parts[2]));
        }

        private static byte[] Derive(string password, byte[] salt, int iterations) {
            using (Rfc2898DeriveBytes pbkdf2 = new Rfc2898DeriveBytes(password, salt, iterations)) {
                return pbkdf2.GetBytes(HashSize);
            }
        }
    }
}
