/*
 * Checks a password against the character sets a policy requires, as one part of
 * PasswordValidator. Each required set that the password lacks adds one cause, and a single
 * PasswordValidationException carries all of them, so the user sees every shortfall at once.
 */
using MELNORIX.Classes.Exceptions;
using Dracoon.Sdk.Model;
using System.Collections.Generic;
using System.Linq;

namespace MELNORIX.Classes.Utils
{
    internal partial class PasswordValidator
    {
        /// <summary>
        /// Every character set that the policy requires must occur at least once; all missing sets
        /// are reported together.
        /// </summary>
        internal void CheckCharacterPolicies(string password, CharacterPolicies characterPolicies)
        {
            // A null or empty password returns here without any error.
            if (string.IsNullOrEmpty(password)) return;

            var causes = new List<PasswordValidationException.PasswordValidationCause>();
            foreach (var characterSet in characterPolicies.PredefinedCharacterSets)
            {
                // A set type not handled below, or a set the password already contains, adds no
                // cause.
                switch (characterSet.Type)
                {
                    case PasswordCharacterSetType.Lowercase when !password.Any(char.IsLower):
                        causes.Add(PasswordValidationException.PasswordValidationCause.CharSetLower);
                        break;
                    case PasswordCharacterSetType.Uppercase when !password.Any(char.IsUpper):
                        causes.Add(PasswordValidationException.PasswordValidationCause.CharSetUpper);
                        break;
                    case PasswordCharacterSetType.Numeric when !password.Any(char.IsDigit):
                        causes.Add(PasswordValidationException.PasswordValidationCause.CharSetNumeric);
                        break;
                    // Special means neither letter, digit nor whitespace. "Abc1 " fails this check
                    // because the space does not count; "Abc1!" passes.
                    case PasswordCharacterSetType.Special when !password.Any(c => !char.IsLetterOrDigit(c) && !char.IsWhiteSpace(c)):
                        causes.Add(PasswordValidationException.PasswordValidationCause.CharSetSpecial);
                        break;
                }
            }

            if (causes.Count > 0)
            {
                throw new PasswordValidationException(causes);
            }
        }
    }
}
