/*
 * Checks passwords against two policies, one for shares and one for encryption, and reports every
 * failed rule at once. Each PreCheck method runs the length, character, own-user-info and
 * keyboard-pattern checks in turn, catches each PasswordValidationException, merges their causes
 * and throws one combined exception if any were found. The constructor copies the character set
 * types of both policies into lists, and the minimum lengths and these lists are exposed for
 * callers such as RandomPasswordGenerator.
 */
using MELNORIX.Classes.Exceptions;
using Dracoon.Sdk.Model;
using System;
using System.Collections.Generic;
using System.Linq;

namespace MELNORIX.Classes.Utils
{
    internal partial class PasswordValidator
    {
        private readonly PasswordSharePolicies _sharePolicy;
        private readonly List<PasswordCharacterSetType> _sharePolicyCharSetTypes;
        private readonly PasswordEncryptionPolicies _encryptionPolicy;
        private readonly List<PasswordCharacterSetType> _encryptionPolicyCharSetTypes;
        private readonly UserAccount _user;

        /// <summary>
        /// A run of this many keys, next to each other in one direction on one row, is rejected.
        /// </summary>
        private readonly int KEYBOARDPATTERN_SEQUENCE_LENGTH = 4;
        /// <summary>
        /// One entry per keyboard row, holding the unshifted and shifted forms. The strings in an
        /// entry have equal lengths, since Matches indexes every string with the same position.
        /// </summary>
        private readonly CharacterSequence[] KEYBOARDPATTERN_SEQUENCES = {
            new CharacterSequence(new[] {"`1234567890-=", "~!@#$%^&*()_+"}),
            new CharacterSequence(new[] {"qwertyuiop[]\\", "QWERTYUIOP{}|"}),
            new CharacterSequence(new[] {"asdfghjkl;'", "ASDFGHJKL:\""}),
            new CharacterSequence(new[] {"zxcvbnm,./", "ZXCVBNM<>?"})
        };

        /// <summary>
        /// Treats several strings as one row, where a position matches if any of the strings has
        /// the character there. So 'a' and 'A' both map to index 0 of the home row, and mixed case
        /// still forms a pattern.
        /// </summary>
        private class CharacterSequence
        {
            private readonly string[] _sequences;
            public int Length { get; set; }

            public CharacterSequence(string[] sequences)
            {
                _sequences = sequences;
                // Length comes from the first string only, so the other strings must be at least
                // as long.
                Length = _sequences[0].Count();
            }

            public int IndexOf(char c)
            {
                for (var i = 0; i < Length; i++)
                {
                    if (Matches(i, c)) return i;
                }

                return -1;
            }

            public bool Matches(int index, char c)
            {
                return _sequences.Any(sequence => sequence[index] == c);
            }
        }

        internal PasswordValidator(PasswordSharePolicies sharePolicy, PasswordEncryptionPolicies encryptionPolicy, UserAccount user)
        {
            _sharePolicy = sharePolicy;
            _encryptionPolicy = encryptionPolicy;
            _user = user;

            // The lists are presized and filled in the order of PredefinedCharacterSets. The
            // getters return these lists themselves and not copies, so changes made by a caller
            // show up in later reads.
            _sharePolicyCharSetTypes = new List<PasswordCharacterSetType>(_sharePolicy.CharacterPolicies.PredefinedCharacterSets.Count);
            InitSharePolicyCharSetTypes();
            _encryptionPolicyCharSetTypes = new List<PasswordCharacterSetType>(_encryptionPolicy.CharacterPolicies.PredefinedCharacterSets.Count);
            InitEncryptionPolicyCharSetTypes();
        }

        private void InitSharePolicyCharSetTypes()
        {
            foreach (var characterSet in _sharePolicy.CharacterPolicies.PredefinedCharacterSets)
            {
                _sharePolicyCharSetTypes.Add(characterSet.Type);
            }
        }

        private void InitEncryptionPolicyCharSetTypes()
        {
            foreach (var characterSet in _encryptionPolicy.CharacterPolicies.PredefinedCharacterSets)
            {
                _encryptionPolicyCharSetTypes.Add(characterSet.Type);
            }
        }

        public int GetMinimumShareLength()
        {
            return _sharePolicy.MinimumPasswordLength;
        }

        public int GetMinimumEncryptionLength()
        {
            return _encryptionPolicy.MinimumPasswordLength;
        }

        public List<PasswordCharacterSetType> GetSharePolicyCharSetTypes()
        {
            return _sharePolicyCharSetTypes;
        }

        public List<PasswordCharacterSetType> GetEncryptionPolicyCharSetTypes()
        {
            return _encryptionPolicyCharSetTypes;
        }

        internal void PreCheckEncryptionPasswordValidity(string password)
        {
            var causes = new List<PasswordValidationException.PasswordValidationCause>();

            // Each check has its own try, so one failure does not stop the later checks. For
            // example, a short password that contains the user's email yields both Length and
            // UserInfoRejectionMail in a single exception.
            try { CheckMinimumLength(password, _encryptionPolicy.MinimumPasswordLength); }
            catch (PasswordValidationException e) { causes.AddRange(e.Cause); }

            try { CheckCharacterPolicies(password, _encryptionPolicy.CharacterPolicies); }
            catch (PasswordValidationException e) { causes.AddRange(e.Cause); }

            try { CheckUserInfoRejection(password, _encryptionPolicy.RejectOwnUserInfo); }
            catch (PasswordValidationException e) { causes.AddRange(e.Cause); }

            try { CheckKeyboardPattern(password, _encryptionPolicy.RejectKeyboardPatterns); }
            catch (PasswordValidationException e) { causes.AddRange(e.Cause); }

            if (causes.Count > 0)
            {
                throw new PasswordValidationException(causes);
            }
        }

        internal void PreCheckSharePasswordValidity(string password)
        {
            var causes = new List<PasswordValidationException.PasswordValidationCause>();

            try { CheckMinimumLength(password, _sharePolicy.MinimumPasswordLength); }
            catch (PasswordValidationException e) { causes.AddRange(e.Cause); }

            try { CheckCharacterPolicies(password, _sharePolicy.CharacterPolicies); }
            catch (PasswordValidationException e) { causes.AddRange(e.Cause); }

            try { CheckUserInfoRejection(password, _sharePolicy.RejectOwnUserInfo); }
            catch (PasswordValidationException e) { causes.AddRange(e.Cause); }

            try { CheckKeyboardPattern(password, _sharePolicy.RejectKeyboardPatterns); }
            catch (PasswordValidationException e) { causes.AddRange(e.Cause); }

            if (causes.Count > 0)
            {
                throw new PasswordValidationException(causes);
            }
        }

        /// <summary>
        /// Walks the password once per row, tracking the key index, the current direction (+1, -1
        /// or 0) and the current run. For "asdf" on the home row, the run grows a, as, asd, asdf
        /// with direction +1; the next character breaks the direction while the run is 4 long, so
        /// the check throws. "fdsa" is rejected the same way with direction -1.
        /// </summary>
        internal void CheckKeyboardPattern(string password, bool rejectKeyboardPattern)
        {
            if (string.IsNullOrEmpty(password) || !rejectKeyboardPattern) return;

            // The appended character is on no row, so it forces delta 0 after the last real key.
            // This lets a run that reaches the end of the password still be checked.
            var xPassword = password + "\uffff";
            var pattern = "";
            foreach (var keyboardLayout in KEYBOARDPATTERN_SEQUENCES)
            {
                var layoutLength = keyboardLayout.Length;
                var direction = 0;
                var lastIndex = -1;
                foreach (var c in xPassword)
                {
                    var index = keyboardLayout.IndexOf(c);
                    // Delta is 0 for the first character and for any character not on this row,
                    // which ends the current run.
                    var delta = (lastIndex < 0 || index < 0) ? 0 : index - lastIndex;
                    // Treats wrapping between the row's ends as a single step. On the 11-key home
                    // row, going from index 10 to index 0 gives delta -10, which becomes -10 + 11
                    // = +1.
                    if (delta == layoutLength - 1 || delta == 1 - layoutLength)
                    {
                        delta -= Math.Sign(delta) * layoutLength;
                    }
                    // Checked before the run is extended, so a run is judged at the character that
                    // breaks it.
                    if (delta != direction && pattern.Length >= KEYBOARDPATTERN_SEQUENCE_LENGTH)
                    {
                        throw new PasswordValidationException(new List<PasswordValidationException.PasswordValidationCause>{ PasswordValidationException.PasswordValidationCause .KeyboardPatternRejection });
                    }
                    if (delta == 1 || delta == -1)
                    {
                        if (delta != direction)
                        {
                            // On a reversal the run keeps only its last character, which becomes
                            // the start of the new run. For example, "asd" followed by 's' leaves
                            // "ds".
                            pattern = pattern.Remove(0, pattern.Length - 1);
                            direction = delta;
                        }
                    }
                    else
                    {
                        // Any move that is not one step resets the run, so the current character
                        // starts a new one.
                        pattern = "";
                        direction = 0;
                    }
                    pattern += c.ToString();
                    lastIndex = index;
                }
            }
        }

        internal void CheckMinimumLength(string password, int minimumLength)
        {
            // Null, empty or whitespace-only passwords fail with Length even when the minimum is
            // 0.
            if (string.IsNullOrWhiteSpace(password))
            {
                throw new PasswordValidationException(new List<PasswordValidationException.PasswordValidationCause>{ PasswordValidationException.PasswordValidationCause.Length });
            }
            if (password.Length < minimumLength)
            {
                throw new PasswordValidationException(new List<PasswordValidationException.PasswordValidationCause>{ PasswordValidationException.PasswordValidationCause.Length });
            }
        }

        internal void CheckUserInfoRejection(string password, bool rejectUserInfo)
        {
            // Only runs when the policy asks for it, and an empty password passes.
            if (string.IsNullOrEmpty(password) || !rejectUserInfo) return;

            var causes = new List<PasswordValidationException.PasswordValidationCause>(3);
            var lowerPassword = password.ToLower();
            // Comparisons are lowercase containment checks; a blank name or mail in the account
            // takes no part, as it would be contained in every password.
            bool ContainsUserInfo(string userInfo) => !string.IsNullOrWhiteSpace(userInfo) && lowerPassword.Contains(userInfo.ToLower());
            if (ContainsUserInfo(_user.Email))
            {
                causes.Add(PasswordValidationException.PasswordValidationCause.UserInfoRejectionMail);
            }
            // A match on the first or last name adds the Name cause only once, so there are at
            // most three causes.
            if (ContainsUserInfo(_user.FirstName) || ContainsUserInfo(_user.LastName))
            {
                causes.Add(PasswordValidationException.PasswordValidationCause.UserInfoRejectionName);
            }
            if (ContainsUserInfo(_user.UserName))
            {
                causes.Add(PasswordValidationException.PasswordValidationCause.UserInfoRejectionUserName);
            }

            if (causes.Count > 0)
            {
                throw new PasswordValidationException(causes);
            }
        }

    }
}
