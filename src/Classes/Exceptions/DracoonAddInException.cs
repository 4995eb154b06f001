/*
 * Exception carrying two texts, Message (which may be technical) and LocalizedErrorMessage for
 * display, plus an AddInExceptionCauses category that defaults to Unknown. Its constructors are
 * internal, so only this assembly creates it.
 */
using System;

namespace MELNORIX.Classes.Exceptions
{
    public class DracoonAddInException : Exception
    {
        public string LocalizedErrorMessage { get; private set; }
        public AddInExceptionCauses Cause { get; set; }

        /// <summary>
        /// Uses the localized text as the base Message too, so both texts are the same.
        /// </summary>
        internal DracoonAddInException(string localizedErrorMessage, AddInExceptionCauses cause = AddInExceptionCauses.Unknown) : base(localizedErrorMessage)
        {
            LocalizedErrorMessage = localizedErrorMessage;
            Cause = cause;
        }

        internal DracoonAddInException(string message, string localizedErrorMessage, AddInExceptionCauses cause = AddInExceptionCauses.Unknown) : base(message)
        {
            LocalizedErrorMessage = localizedErrorMessage;
            Cause = cause;
        }

        internal DracoonAddInException(string message, string localizedErrorMessage, Exception causeException, AddInExceptionCauses cause = AddInExceptionCauses.Unknown) : base(message, causeException)
        {
            LocalizedErrorMessage = localizedErrorMessage;
            Cause = cause;
        }
    }
}
