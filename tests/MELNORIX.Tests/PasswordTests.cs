/*
 * Drives PasswordValidator and RandomPasswordGenerator with one fixed policy. Share passwords need
 * at least 10 characters and encryption passwords at least 12. Both need lowercase, uppercase,
 * numeric and special characters, and both reject the user's own data and keyboard patterns.
 * Causes checks a share password for the user Jane: a rejection becomes its list of
 * PasswordValidationCause values, and an accepted password becomes an empty list.
 */
using System.Collections.Generic;
using System.Linq;
using Dracoon.Sdk.Model;
using MELNORIX.Classes.Exceptions;
using MELNORIX.Classes.Utils;
using Xunit;
using Cause = MELNORIX.Classes.Exceptions.PasswordValidationException.PasswordValidationCause;

namespace MELNORIX.Tests
{
    public class PasswordTests
    {
        /// <summary>
        /// Both policies share the same four character sets and differ only in their minimum
        /// length, 10 for shares and 12 for encryption.
        /// </summary>
        private static PasswordValidator Validator(UserAccount user)
        {
            var characterSets = new CharacterPolicies
            {
                PredefinedCharacterSets = new[] { PasswordCharacterSetType.Lowercase, PasswordCharacterSetType.Uppercase, PasswordCharacterSetType.Numeric, PasswordCharacterSetType.Special }
                    .Select(t => new PasswordCharacterSet { Type = t }).ToList()
            };
            var sharePolicy = new PasswordSharePolicies { MinimumPasswordLength = 10, CharacterPolicies = characterSets, RejectOwnUserInfo = true, RejectKeyboardPatterns = true };
            var encryptionPolicy = new PasswordEncryptionPolicies { MinimumPasswordLength = 12, CharacterPolicies = characterSets, RejectOwnUserInfo = true, RejectKeyboardPatterns = true };
            return new PasswordValidator(sharePolicy, encryptionPolicy, user);
        }

        /// <summary>
        /// The user data that the RejectOwnUserInfo rule compares against: the email, the first and
        /// last name and the user name.
        /// </summary>
        private static readonly UserAccount Jane = new UserAccount { Email = "contact@example.com", FirstName = "Jane", LastName = "Miller", UserName = "jdoe42" };

        private static List<Cause> Causes(string password)
        {
            // Record.Exception returns null when nothing is thrown. Anything that is thrown is
            // cast to PasswordValidationException.
            var error = Record.Exception(() => Validator(Jane).PreCheckSharePasswordValidity(password));
            return error == null ? new List<Cause>() : ((PasswordValidationException)error).Cause;
        }

        [Theory]
        [InlineData("Ab1!", nameof(Cause.Length))]
        [InlineData("ABCXYZ75+#", nameof(Cause.CharSetLower))]
        [InlineData("abcxyz75+#", nameof(Cause.CharSetUpper))]
        [InlineData("Abcxyzgh+#", nameof(Cause.CharSetNumeric))]
        [InlineData("Abcxyz7583", nameof(Cause.CharSetSpecial))]
        [InlineData("Xy7+contact@example.com", nameof(Cause.UserInfoRejectionMail))]
        [InlineData("Xy7+#MILLERb", nameof(Cause.UserInfoRejectionName))]
        [InlineData("Xy7+#jdoe42b", nameof(Cause.UserInfoRejectionUserName))]
        [InlineData("Xy7+#qwerty9", nameof(Cause.KeyboardPatternRejection))]
        public void EachBrokenRuleIsReported(string password, string expected)
        {
            // Distinct collapses repeats of a cause, so each password must break exactly one kind
            // of rule. For example, "Ab1!" has all four sets but only 4 of the 10 characters, so
            // it gives only Length.
            Assert.Equal(expected, Assert.Single(Causes(password).Distinct()).ToString());
        }

        [Fact]
        public void PasswordMeetingAllRulesIsAccepted()
        {
            // "Xy7+#Lake93b" has 12 characters, all four sets and none of Jane's data.
            Assert.Empty(Causes("Xy7+#Lake93b"));
        }

        [Fact]
        public void BlankUserInfoTakesNoPartSoPasswordsCanBeSetAndGenerated()
        {
            // An empty email and first name and a null user name must not make every password
            // match the user's data. Only the last name is set.
            var validator = Validator(new UserAccount { Email = "", FirstName = "", LastName = "Miller", UserName = null });
            // Throws, and so fails the test, if the blank fields cause a rejection.
            validator.PreCheckSharePasswordValidity("Xy7+#Lake93b");

            var generator = new RandomPasswordGenerator(validator);
            string sharePassword = generator.GenerateRandomSharePassword();
            string encryptionPassword = generator.GenerateRandomEncryptionPassword();

            // Generated passwords have exactly the minimum lengths, 10 and 12, and each must pass
            // its own policy check.
            Assert.Equal(10, sharePassword.Length);
            validator.PreCheckSharePasswordValidity(sharePassword);
            Assert.Equal(12, encryptionPassword.Length);
            validator.PreCheckEncryptionPasswordValidity(encryptionPassword);
        }
    }
}
