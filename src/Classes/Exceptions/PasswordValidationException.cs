/*
 * Exception that reports which password rules failed as a list of PasswordValidationCause values,
 * so one throw can name several failures at once; no message is passed to the base class.
 */
using System;
using System.Collections.Generic;

namespace MELNORIX.Classes.Exceptions
{
    public class PasswordValidationException : Exception
    {
        public List<PasswordValidationCause> Cause { get; }

        public PasswordValidationException(List<PasswordValidationCause> cause)
        {
            Cause = cause;
        }
        public enum PasswordValidationCause
        {
            Length,
            UserInfoRejectionMail,
            UserInfoRejectionName,
            UserInfoRejectionUserName,
            CharSetNumeric,
            CharSetSpecial,
            CharSetUpper,
            CharSetLower,
            KeyboardPatternRejection,
            Unknown
        }
    }
}
