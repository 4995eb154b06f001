using System;
using System.Security.Cryptography;
using System.Text;

namespace MELNORIX.Classes.Utils
{
    /// <summary>
    /// Protects secrets (tokens, passwords) for the current Windows user with DPAPI; the result is
    /// Base64 text, so it can be stored as a registry string or in the item's JSON.
    /// </summary>
    internal static class DPAPIUtils
    {
        internal static string Encrypt(string plainText)
        {
            if (plainText.Length == 0)
            {
                return "";
            }
            return Convert.ToBase64String(ProtectedData.Protect(Encoding.UTF8.GetBytes(plainText), null, DataProtectionScope.CurrentUser));
        }

        /// <summary>Throws ArgumentNullException for null, which callers catch as "no password".</summary>
        internal static string Decrypt(string encryptedText)
        {
            if (encryptedText == null)
            {
                throw new ArgumentNullException(nameof(encryptedText));
            }
            if (encryptedText.Length == 0)
            {
                return "";
            }
            return Encoding.UTF8.GetString(ProtectedData.Unprotect(Convert.FromBase64String(encryptedText), null, DataProtectionScope.CurrentUser));
        }
    }
}
