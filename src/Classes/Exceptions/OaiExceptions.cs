/*
 * Defines the add-in's exception hierarchy, in which every class derives from OaiException, a
 * System.Exception that also carries a public displayableErrorMessage for showing to the user.
 * Each subclass calls the one-argument base constructor, so the text it passes becomes both
 * Exception.Message and displayableErrorMessage. The two missing-file types build that text from a
 * localized format string with the path inserted, while the others pass a message or an empty
 * string.
 */
using MELNORIX.Properties;
using System;

namespace MELNORIX.Classes.Exceptions
{
    public class MissingAuthTokenException : OaiException
    {
        /// <summary>
        /// Passes an empty string, so Message and displayableErrorMessage are both empty for this
        /// type.
        /// </summary>
        public MissingAuthTokenException() : base("")
        {
        }
    }

    public class WrongHashException : OaiException
    {
        public WrongHashException(String tempFilePath) : base("")
        {
        }
    }

    public class UploadTargetException : OaiException
    {
        public UploadTargetException(String message) : base(message)
        {
        }
    }

    public class MissingLocalTempFileException : OaiException
    {
        /// <summary>
        /// The temp path is the only format argument, so it shows up in both Message and
        /// displayableErrorMessage.
        /// </summary>
        public MissingLocalTempFileException(String tempFilePath) : base(string.Format(Strings.oaiexception_missingtempfile, tempFilePath))
        {
        }
    }

    public class MissingLocalFileException : OaiException
    {
        public MissingLocalFileException(String filePath) : base(string.Format(Strings.oaiexception_missinglocalfile, filePath))
        {
        }
    }

    public class UploadAccountException : OaiException
    {
        public UploadAccountException(String message) : base(message)
        {
        }
    }

    public class MissingSmsRecipient : OaiException
    {
        public MissingSmsRecipient(String message) : base(message)
        {
        }
    }

    public class AttachmentHandlingCanceled : OaiException
    {
        public AttachmentHandlingCanceled(String message) : base(message)
        {
        }
    }

    public class PasswordException : OaiException
    {
        public PasswordException(String message) : base(message)
        {
        }
    }

    public class OaiException : Exception
    {
        /// <summary>
        /// User-facing text. The parameterless constructor leaves it null, and the two-string
        /// constructors let it differ from Message.
        /// </summary>
        public String displayableErrorMessage;
        public OaiException() : base() {}
        public OaiException(String displayableErrorMessage) : base(displayableErrorMessage)
        {
            this.displayableErrorMessage = displayableErrorMessage;
        }
        /// <summary>
        /// Keeps the technical Message separate from the text shown to the user.
        /// </summary>
        public OaiException(String exceptionMessage, String displayableErrorMessage) : base(exceptionMessage)
        {
            this.displayableErrorMessage = displayableErrorMessage;
        }
        /// <summary>
        /// Same as the two-string form, but also keeps the causing exception as InnerException.
        /// </summary>
        public OaiException(String exceptionMessage, Exception innerException, String displayableErrorMessage) : base(exceptionMessage, innerException)
        {
            this.displayableErrorMessage = displayableErrorMessage;
        }
    }
}
