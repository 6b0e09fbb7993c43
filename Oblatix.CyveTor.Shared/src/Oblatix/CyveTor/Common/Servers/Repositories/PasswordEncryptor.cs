/*
 * Encrypts and decrypts stored passwords with Windows data protection, tied to the current user's
 * account.
 */
using System;
using System.Security.Cryptography;
using System.Text;

namespace Oblatix.CyveTor.Common.Servers.Repositories
{
    /// <summary>
    /// Stores passwords encrypted for the current user (Base64 of the protected UTF-8 bytes).
    /// </summary>
    public class PasswordEncryptor : IPasswordEncryptor
    {
        public string Encrypt(string password)
        {
            // A null password is encrypted as an empty one, so decrypting it gives an empty
            // string.
            return Convert.ToBase64String(ProtectedData.Protect(Encoding.UTF8.GetBytes(password ?? ""), null, DataProtectionScope.CurrentUser));
        }

        public string Decrypt(string encryptedPassword)
        {
            // Null or empty input gives an empty string without unprotecting; input that is not
            // Base64 throws.
            if (string.IsNullOrEmpty(encryptedPassword))
                return "";
            return Encoding.UTF8.GetString(ProtectedData.Unprotect(Convert.FromBase64String(encryptedPassword), null, DataProtectionScope.CurrentUser));
        }
    }
}
