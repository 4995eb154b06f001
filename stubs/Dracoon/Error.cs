// Replacement for the client SDK's errors (Dracoon.Sdk.Error): the exception types the add-in
// catches and the DracoonApiCode values it compares. The numbers follow the add-in's ApiError_<code>
// texts: 31xx sign-in, 3800 validation, 41xx permissions, 5090 quota, 5100-5102 nodes not found.
using System;

namespace Dracoon.Sdk.Error
{
    public class DracoonApiCode
    {
        public static readonly DracoonApiCode AUTH_UNAUTHORIZED = new DracoonApiCode(3101, "The access token is not valid.");
        public static readonly DracoonApiCode AUTH_USER_TEMPORARY_LOCKED = new DracoonApiCode(3102, "The user is temporarily locked.");
        public static readonly DracoonApiCode AUTH_USER_LOCKED = new DracoonApiCode(3103, "The user is locked.");
        public static readonly DracoonApiCode AUTH_USER_EXPIRED = new DracoonApiCode(3104, "The user has expired.");
        public static readonly DracoonApiCode PRECONDITION_MUST_ACCEPT_EULA = new DracoonApiCode(3105, "The user must accept the EULA.");
        public static readonly DracoonApiCode PRECONDITION_MUST_CHANGE_USER_NAME = new DracoonApiCode(3106, "The user must change the user name.");
        public static readonly DracoonApiCode PRECONDITION_MUST_CHANGE_PASSWORD = new DracoonApiCode(3107, "The user must change the password.");
        public static readonly DracoonApiCode VALIDATION_PASSWORT_NOT_SECURE = new DracoonApiCode(3800, "The password is not secure.");
        public static readonly DracoonApiCode PERMISSION_READ_ERROR = new DracoonApiCode(4101, "No read permission.");
        public static readonly DracoonApiCode SERVER_INSUFFICIENT_ROOM_QUOTA = new DracoonApiCode(5090, "The room quota is exceeded.");
        public static readonly DracoonApiCode SERVER_NODE_NOT_FOUND = new DracoonApiCode(5100, "The node was not found.");
        public static readonly DracoonApiCode SERVER_ROOM_NOT_FOUND = new DracoonApiCode(5101, "The room was not found.");
        public static readonly DracoonApiCode SERVER_FOLDER_NOT_FOUND = new DracoonApiCode(5102, "The folder was not found.");
        public static readonly DracoonApiCode SERVER_ATTRIBUTE_NOT_FOUND = new DracoonApiCode(5107, "The attribute was not found.");
        internal static readonly DracoonApiCode SERVER_SHARE_NOT_FOUND = new DracoonApiCode(5108, "The share was not found.");
        internal static readonly DracoonApiCode SERVER_NODE_NAME_CONFLICT = new DracoonApiCode(5109, "A node with this name already exists.");

        private DracoonApiCode(int code, string text)
        {
            Code = code;
            Text = text;
        }

        public int Code { get; }
        public string Text { get; }

        public bool IsAuthError() => Code >= 3101 && Code <= 3104;
    }

    public class DracoonException : Exception
    {
        public DracoonException(string message, Exception innerException = null) : base(message, innerException) { }
    }

    public class DracoonApiException : DracoonException
    {
        public DracoonApiException(DracoonApiCode errorCode) : base(errorCode.Text)
        {
            ErrorCode = errorCode;
        }

        public DracoonApiCode ErrorCode { get; }
    }

    public class DracoonNetIOException : DracoonException
    {
        public DracoonNetIOException(string message, Exception innerException) : base(message, innerException) { }
    }

    public class DracoonFileIOException : DracoonException
    {
        public DracoonFileIOException(string message, Exception innerException) : base(message, innerException) { }
    }

    public class DracoonCryptoCode
    {
        public int Code { get; }
        public string Text { get; }
    }

    public class DracoonCryptoException : DracoonException
    {
        /// <summary>
        /// This stub takes only a message and never sets ErrorCode, so it stays null; the SDK
        /// builds the exception from a DracoonCryptoCode and exposes it there.
        /// </summary>
        public DracoonCryptoException(string message) : base(message) { }

        public DracoonCryptoCode ErrorCode { get; }
    }
}
