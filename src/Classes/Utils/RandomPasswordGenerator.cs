/*
 * Creates random passwords for the share or encryption policy held by the given PasswordValidator.
 * Characters come from a fixed set, picked with a cryptographic RNG. The result is checked by the
 * matching PreCheck method, and any validation failure starts generation again, recursively, until
 * a password passes.
 */
using MELNORIX.Classes.Exceptions;
using System;

namespace MELNORIX.Classes.Utils
{
    internal class RandomPasswordGenerator
    {
        /// <summary>
        /// The "\\-" at the end adds both a backslash and a hyphen to the set.
        /// </summary>
        private const string RandomPasswordSet = "abcdefghijkmnopqrstuvwxyzACDEFHJKLMNPQRSTUVWXYZ234579!$%/=?+*#\\-@";

        private readonly char[] _randomPasswordSetChars;
        private readonly int _randomPasswordSetLength;

        private readonly PasswordValidator _validator;

        internal RandomPasswordGenerator(PasswordValidator validator)
        {
            _validator = validator;
            _randomPasswordSetChars = RandomPasswordSet.ToCharArray();
            _randomPasswordSetLength = _randomPasswordSetChars.Length;
        }

        internal string GenerateRandomEncryptionPassword()
        {
            var password = GenerateRandomPassword(_validator.GetMinimumEncryptionLength(), _validator.GetMinimumEncryptionLength());

            try
            {
                _validator.PreCheckEncryptionPasswordValidity(password);
            }
            catch (PasswordValidationException)
            {
                // Throws away the failed password and generates a new one. The validation causes
                // are not used.
                return GenerateRandomEncryptionPassword();
            }

            return password;
        }

        internal string GenerateRandomSharePassword()
        {
            var password = GenerateRandomPassword(_validator.GetMinimumShareLength(), _validator.GetMinimumShareLength());

            try
            {
                _validator.PreCheckSharePasswordValidity(password);
            }
            catch (PasswordValidationException)
            {
                return GenerateRandomSharePassword();
            }

            return password;
        }

        private string GenerateRandomPassword(int minLength, int maxLength)
        {
            var rand = new Random();
            // Both bounds are the same minimum, and Random.Next returns minLength when the bounds
            // are equal, so the password is exactly the policy's minimum length.
            var length = rand.Next(minLength, maxLength);

            var buffer = new byte[4];

            var password = "";

            using (var rngCryptoServiceProvider = new System.Security.Cryptography.RNGCryptoServiceProvider())
            {
                while (password.Length < length)
                {
                    rngCryptoServiceProvider.GetBytes(buffer);
                    // Four random bytes form an unsigned integer, and the remainder by the set
                    // size gives the index. For example, if the set held 64 characters, the value
                    // 130 would give index 2.
                    var rInt = (int)(BitConverter.ToUInt32(buffer, 0) % (uint)_randomPasswordSetLength);
                    password += _randomPasswordSetChars[rInt].ToString();
                }
            }

            return password;
        }
    }
}
