/*
 * Causes an add-in exception can carry; Unknown comes first, so it is value 0 and any unset field
 * reads as Unknown.
 */
namespace MELNORIX.Classes.Exceptions
{
    public enum AddInExceptionCauses
    {
        Unknown,
        PasswordValidation,
        InvalidUploadShareName,
        UndefinedUploadTarget,
        DracoonSDKException,
        ShareCreationError,
        UploadTargetPermissionError,
        UserCanceledProcess,
        EncryptedTargetNotAllowedDuePolicy,
    }
}
