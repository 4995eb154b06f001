namespace MELNORIX.Properties {
    /// <summary>
    ///   A strongly-typed resource class, for looking up localized strings, etc.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "16.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public class Strings {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Strings() {
        }
        
        /// <summary>
        ///   Returns the cached ResourceManager instance used by this class.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("MELNORIX.Properties.Strings", typeof(Strings).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        ///   Overrides the current thread's CurrentUICulture property for all
        ///   resource lookups using this strongly typed resource class.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        public static string AddInError_CantSelectEncryptedTarget {
            get {
                return ResourceManager.GetString("AddInError_CantSelectEncryptedTarget", resourceCulture);
            }
        }
        
        public static string AddInError_Caption {
            get {
                return ResourceManager.GetString("AddInError_Caption", resourceCulture);
            }
        }
        
        public static string AddInError_DecryptionPasswordNoLongerValid {
            get {
                return ResourceManager.GetString("AddInError_DecryptionPasswordNoLongerValid", resourceCulture);
            }
        }
        
        public static string AddInError_EncryptedTargetRequired {
            get {
                return ResourceManager.GetString("AddInError_EncryptedTargetRequired", resourceCulture);
            }
        }
        
        public static string AddInError_EncryptedTargetsNotAllowedButCanceled {
            get {
                return ResourceManager.GetString("AddInError_EncryptedTargetsNotAllowedButCanceled", resourceCulture);
            }
        }
        
        public static string AddInError_NeverChosenAnUploadTarget {
            get {
                return ResourceManager.GetString("AddInError_NeverChosenAnUploadTarget", resourceCulture);
            }
        }
        
        public static string AddInError_NoProvidedDecryptionPassword {
            get {
                return ResourceManager.GetString("AddInError_NoProvidedDecryptionPassword", resourceCulture);
            }
        }
        
        public static string AddInError_PasswordRequired {
            get {
                return ResourceManager.GetString("AddInError_PasswordRequired", resourceCulture);
            }
        }
        
        public static string AddInError_PasswordRequiredForEncryptedTargets {
            get {
                return ResourceManager.GetString("AddInError_PasswordRequiredForEncryptedTargets", resourceCulture);
            }
        }
        
        public static string AddInError_PasswordRequiredForEncryptedTargets_BlockedByPolicy {
            get {
                return ResourceManager.GetString("AddInError_PasswordRequiredForEncryptedTargets_BlockedByPolicy", resourceCulture);
            }
        }
        
        public static string AddInError_PasswordRequiredForEncryptedTargets_BlockedByPolicy_Dialog {
            get {
                return ResourceManager.GetString("AddInError_PasswordRequiredForEncryptedTargets_BlockedByPolicy_Dialog", resourceCulture);
            }
        }
        
        public static string AddInError_PasswordRequirements_DictionaryWord {
            get {
                return ResourceManager.GetString("AddInError_PasswordRequirements_DictionaryWord", resourceCulture);
            }
        }
        
        public static string AddInError_PasswordRequirements_Hyperlink {
            get {
                return ResourceManager.GetString("AddInError_PasswordRequirements_Hyperlink", resourceCulture);
            }
        }
        
        public static string AddInError_PasswordRequirements_KeyboardPattern {
            get {
                return ResourceManager.GetString("AddInError_PasswordRequirements_KeyboardPattern", resourceCulture);
            }
        }
        
        public static string AddInError_PasswordRequirements_UserInformation {
            get {
                return ResourceManager.GetString("AddInError_PasswordRequirements_UserInformation", resourceCulture);
            }
        }
        
        public static string AddInError_PasswordRequirementsNotFulfilled {
            get {
                return ResourceManager.GetString("AddInError_PasswordRequirementsNotFulfilled", resourceCulture);
            }
        }
        
        public static string AddInError_PasswordRequirementsNotFulfilled_ProcessError {
            get {
                return ResourceManager.GetString("AddInError_PasswordRequirementsNotFulfilled_ProcessError", resourceCulture);
            }
        }
        
        public static string AddInError_PasswordUsageButNoPasswordSet {
            get {
                return ResourceManager.GetString("AddInError_PasswordUsageButNoPasswordSet", resourceCulture);
            }
        }
        
        public static string AddInError_SmsNumberInvalid {
            get {
                return ResourceManager.GetString("AddInError_SmsNumberInvalid", resourceCulture);
            }
        }
        
        public static string AddInError_SmsNumberMissingPleaseTypeIn {
            get {
                return ResourceManager.GetString("AddInError_SmsNumberMissingPleaseTypeIn", resourceCulture);
            }
        }
        
        public static string AddInError_SmsNumbersMissing {
            get {
                return ResourceManager.GetString("AddInError_SmsNumbersMissing", resourceCulture);
            }
        }
        
        public static string AddInError_SmsNumbersMissingTitle {
            get {
                return ResourceManager.GetString("AddInError_SmsNumbersMissingTitle", resourceCulture);
            }
        }
        
        public static string AddInError_TemporaryFileMissing {
            get {
                return ResourceManager.GetString("AddInError_TemporaryFileMissing", resourceCulture);
            }
        }
        
        public static string AddInError_ULAccountNoNodeSelected {
            get {
                return ResourceManager.GetString("AddInError_ULAccountNoNodeSelected", resourceCulture);
            }
        }
        
        public static string AddInError_UndefinedUploadTarget_MailBodyCrypto {
            get {
                return ResourceManager.GetString("AddInError_UndefinedUploadTarget_MailBodyCrypto", resourceCulture);
            }
        }
        
        public static string AddInError_Unknown {
            get {
                return ResourceManager.GetString("AddInError_Unknown", resourceCulture);
            }
        }
        
        public static string AddInError_UnknownErrorByAttachmentHandling {
            get {
                return ResourceManager.GetString("AddInError_UnknownErrorByAttachmentHandling", resourceCulture);
            }
        }
        
        public static string AddInError_UploadTargetUndefined {
            get {
                return ResourceManager.GetString("AddInError_UploadTargetUndefined", resourceCulture);
            }
        }
        
        public static string AddInError_UploadTargetUndefined_MailBodyCrypto {
            get {
                return ResourceManager.GetString("AddInError_UploadTargetUndefined_MailBodyCrypto", resourceCulture);
            }
        }
        
        public static string AddInError_UserAbortedSharingProcess {
            get {
                return ResourceManager.GetString("AddInError_UserAbortedSharingProcess", resourceCulture);
            }
        }
        
        public static string AddInError_WebView2RuntimeMissing {
            get {
                return ResourceManager.GetString("AddInError_WebView2RuntimeMissing", resourceCulture);
            }
        }
        
        public static string AddInError_WebView2RuntimeMissing_hyperlink_text {
            get {
                return ResourceManager.GetString("AddInError_WebView2RuntimeMissing_hyperlink_text", resourceCulture);
            }
        }
        
        public static string ApiError_0 {
            get {
                return ResourceManager.GetString("ApiError_0", resourceCulture);
            }
        }
        
        public static string ApiError_3101 {
            get {
                return ResourceManager.GetString("ApiError_3101", resourceCulture);
            }
        }
        
        public static string ApiError_3106 {
            get {
                return ResourceManager.GetString("ApiError_3106", resourceCulture);
            }
        }
        
        public static string ApiError_3800 {
            get {
                return ResourceManager.GetString("ApiError_3800", resourceCulture);
            }
        }
        
        public static string ApiError_4101 {
            get {
                return ResourceManager.GetString("ApiError_4101", resourceCulture);
            }
        }
        
        public static string ApiError_4101_short {
            get {
                return ResourceManager.GetString("ApiError_4101_short", resourceCulture);
            }
        }
        
        public static string ApiError_4102 {
            get {
                return ResourceManager.GetString("ApiError_4102", resourceCulture);
            }
        }
        
        public static string ApiError_4105 {
            get {
                return ResourceManager.GetString("ApiError_4105", resourceCulture);
            }
        }
        
        public static string ApiError_4106 {
            get {
                return ResourceManager.GetString("ApiError_4106", resourceCulture);
            }
        }
        
        public static string ApiError_5090 {
            get {
                return ResourceManager.GetString("ApiError_5090", resourceCulture);
            }
        }
        
        public static string ApiError_5100 {
            get {
                return ResourceManager.GetString("ApiError_5100", resourceCulture);
            }
        }
        
        public static string ApiError_5101 {
            get {
                return ResourceManager.GetString("ApiError_5101", resourceCulture);
            }
        }
        
        public static string ApiError_5102 {
            get {
                return ResourceManager.GetString("ApiError_5102", resourceCulture);
            }
        }
        
        public static string ApiError_5103 {
            get {
                return ResourceManager.GetString("ApiError_5103", resourceCulture);
            }
        }
        
        public static string ApiError_5107 {
            get {
                return ResourceManager.GetString("ApiError_5107", resourceCulture);
            }
        }
        
        public static string ApiError_5108 {
            get {
                return ResourceManager.GetString("ApiError_5108", resourceCulture);
            }
        }
        
        public static string ApiError_5109 {
            get {
                return ResourceManager.GetString("ApiError_5109", resourceCulture);
            }
        }
        
        public static string ApiError_5550 {
            get {
                return ResourceManager.GetString("ApiError_5550", resourceCulture);
            }
        }
        
        public static string ApiError_InvalidServerAddress {
            get {
                return ResourceManager.GetString("ApiError_InvalidServerAddress", resourceCulture);
            }
        }
        
        public static string ApiError_ServerNotReachable {
            get {
                return ResourceManager.GetString("ApiError_ServerNotReachable", resourceCulture);
            }
        }
        
        public static string ApiError_Unknown {
            get {
                return ResourceManager.GetString("ApiError_Unknown", resourceCulture);
            }
        }
        
        public static string Classification_0 {
            get {
                return ResourceManager.GetString("Classification_0", resourceCulture);
            }
        }
        
        public static string Classification_1 {
            get {
                return ResourceManager.GetString("Classification_1", resourceCulture);
            }
        }
        
        public static string Classification_2 {
            get {
                return ResourceManager.GetString("Classification_2", resourceCulture);
            }
        }
        
        public static string Classification_3 {
            get {
                return ResourceManager.GetString("Classification_3", resourceCulture);
            }
        }
        
        public static string Classification_4 {
            get {
                return ResourceManager.GetString("Classification_4", resourceCulture);
            }
        }
        
        public static string CryptoError_1 {
            get {
                return ResourceManager.GetString("CryptoError_1", resourceCulture);
            }
        }
        
        public static string CryptoError_Unknown {
            get {
                return ResourceManager.GetString("CryptoError_Unknown", resourceCulture);
            }
        }
        
        public static string Dracoon_ActionFooterSeparator_Label {
            get {
                return ResourceManager.GetString("Dracoon_ActionFooterSeparator_Label", resourceCulture);
            }
        }
        
        public static string Dracoon_AddInActive_Label {
            get {
                return ResourceManager.GetString("Dracoon_AddInActive_Label", resourceCulture);
            }
        }
        
        public static string Dracoon_AddInActive_ScreenTip {
            get {
                return ResourceManager.GetString("Dracoon_AddInActive_ScreenTip", resourceCulture);
            }
        }
        
        public static string Dracoon_AddInActive_SuperTip_Disabled {
            get {
                return ResourceManager.GetString("Dracoon_AddInActive_SuperTip_Disabled", resourceCulture);
            }
        }
        
        public static string Dracoon_AddInActive_SuperTip_Enabled {
            get {
                return ResourceManager.GetString("Dracoon_AddInActive_SuperTip_Enabled", resourceCulture);
            }
        }
        
        public static string Dracoon_CreateUploadAccount_Label {
            get {
                return ResourceManager.GetString("Dracoon_CreateUploadAccount_Label", resourceCulture);
            }
        }
        
        public static string Dracoon_DynamicMenuEmptyList_Favorites_Label {
            get {
                return ResourceManager.GetString("Dracoon_DynamicMenuEmptyList_Favorites_Label", resourceCulture);
            }
        }
        
        public static string Dracoon_DynamicMenuEmptyList_LastUpdated_Label {
            get {
                return ResourceManager.GetString("Dracoon_DynamicMenuEmptyList_LastUpdated_Label", resourceCulture);
            }
        }
        
        public static string Dracoon_DynamicMenuItem_ChangeDate {
            get {
                return ResourceManager.GetString("Dracoon_DynamicMenuItem_ChangeDate", resourceCulture);
            }
        }
        
        public static string Dracoon_DynamicMenuItem_ChangedBy {
            get {
                return ResourceManager.GetString("Dracoon_DynamicMenuItem_ChangedBy", resourceCulture);
            }
        }
        
        public static string Dracoon_DynamicMenuItem_SaveLocation {
            get {
                return ResourceManager.GetString("Dracoon_DynamicMenuItem_SaveLocation", resourceCulture);
            }
        }
        
        public static string Dracoon_DynamicMenuLoadingError_Favorites_Label {
            get {
                return ResourceManager.GetString("Dracoon_DynamicMenuLoadingError_Favorites_Label", resourceCulture);
            }
        }
        
        public static string Dracoon_DynamicMenuLoadingError_LastUpdated_Label {
            get {
                return ResourceManager.GetString("Dracoon_DynamicMenuLoadingError_LastUpdated_Label", resourceCulture);
            }
        }
        
        public static string Dracoon_FavoritesListSeparator_Label {
            get {
                return ResourceManager.GetString("Dracoon_FavoritesListSeparator_Label", resourceCulture);
            }
        }
        
        public static string Dracoon_Feedback_Label {
            get {
                return ResourceManager.GetString("Dracoon_Feedback_Label", resourceCulture);
            }
        }
        
        public static string Dracoon_Help_Label {
            get {
                return ResourceManager.GetString("Dracoon_Help_Label", resourceCulture);
            }
        }
        
        public static string Dracoon_LastUpdatedListSeparator_Label {
            get {
                return ResourceManager.GetString("Dracoon_LastUpdatedListSeparator_Label", resourceCulture);
            }
        }
        
        public static string Dracoon_Login_Label {
            get {
                return ResourceManager.GetString("Dracoon_Login_Label", resourceCulture);
            }
        }
        
        public static string Dracoon_MailBodyCrypto_Label {
            get {
                return ResourceManager.GetString("Dracoon_MailBodyCrypto_Label", resourceCulture);
            }
        }
        
        public static string Dracoon_ManualUploadShare_Label {
            get {
                return ResourceManager.GetString("Dracoon_ManualUploadShare_Label", resourceCulture);
            }
        }
        
        public static string Dracoon_Menu_Label {
            get {
                return ResourceManager.GetString("Dracoon_Menu_Label", resourceCulture);
            }
        }
        
        public static string Dracoon_SendSms_Label {
            get {
                return ResourceManager.GetString("Dracoon_SendSms_Label", resourceCulture);
            }
        }
        
        public static string Dracoon_SendSms_ScreenTip {
            get {
                return ResourceManager.GetString("Dracoon_SendSms_ScreenTip", resourceCulture);
            }
        }
        
        public static string Dracoon_SendSms_SuperTip_Disabled {
            get {
                return ResourceManager.GetString("Dracoon_SendSms_SuperTip_Disabled", resourceCulture);
            }
        }
        
        public static string Dracoon_SendSms_SuperTip_Enabled {
            get {
                return ResourceManager.GetString("Dracoon_SendSms_SuperTip_Enabled", resourceCulture);
            }
        }
        
        public static string Dracoon_SendSms_SuperTip_NotAllowed {
            get {
                return ResourceManager.GetString("Dracoon_SendSms_SuperTip_NotAllowed", resourceCulture);
            }
        }
        
        public static string Dracoon_Settings_Label {
            get {
                return ResourceManager.GetString("Dracoon_Settings_Label", resourceCulture);
            }
        }
        
        public static string Dracoon_ShareDynamicMenu_Label {
            get {
                return ResourceManager.GetString("Dracoon_ShareDynamicMenu_Label", resourceCulture);
            }
        }
        
        public static string Dracoon_ShareFromCloud_Label {
            get {
                return ResourceManager.GetString("Dracoon_ShareFromCloud_Label", resourceCulture);
            }
        }
        
        public static string Dracoon_Shares_Label {
            get {
                return ResourceManager.GetString("Dracoon_Shares_Label", resourceCulture);
            }
        }
        
        public static string Dracoon_UploadAllAttachments_Label {
            get {
                return ResourceManager.GetString("Dracoon_UploadAllAttachments_Label", resourceCulture);
            }
        }
        
        public static string Dracoon_UploadAllAttachments_ScreenTip_NoAttachments {
            get {
                return ResourceManager.GetString("Dracoon_UploadAllAttachments_ScreenTip_NoAttachments", resourceCulture);
            }
        }
        
        public static string Dracoon_UploadAllAttachments_ScreenTip_YesAttachments {
            get {
                return ResourceManager.GetString("Dracoon_UploadAllAttachments_ScreenTip_YesAttachments", resourceCulture);
            }
        }
        
        public static string Dracoon_UploadSelectedAttachments_Label {
            get {
                return ResourceManager.GetString("Dracoon_UploadSelectedAttachments_Label", resourceCulture);
            }
        }
        
        public static string Dracoon_UploadSelectedAttachments_ScreenTip {
            get {
                return ResourceManager.GetString("Dracoon_UploadSelectedAttachments_ScreenTip", resourceCulture);
            }
        }
        
        public static string Dracoon_User_Naming_Deleted {
            get {
                return ResourceManager.GetString("Dracoon_User_Naming_Deleted", resourceCulture);
            }
        }
        
        public static string Dracoon_User_Naming_External {
            get {
                return ResourceManager.GetString("Dracoon_User_Naming_External", resourceCulture);
            }
        }
        
        public static string Dracoon_User_Naming_Internal {
            get {
                return ResourceManager.GetString("Dracoon_User_Naming_Internal", resourceCulture);
            }
        }
        
        public static string Dracoon_User_Naming_System {
            get {
                return ResourceManager.GetString("Dracoon_User_Naming_System", resourceCulture);
            }
        }
        
        public static string FileIOError_Standard {
            get {
                return ResourceManager.GetString("FileIOError_Standard", resourceCulture);
            }
        }
        
        public static string PasswordPolicyInfo_CharSetLowercase {
            get {
                return ResourceManager.GetString("PasswordPolicyInfo_CharSetLowercase", resourceCulture);
            }
        }
        
        public static string PasswordPolicyInfo_CharSetNumeric {
            get {
                return ResourceManager.GetString("PasswordPolicyInfo_CharSetNumeric", resourceCulture);
            }
        }
        
        public static string PasswordPolicyInfo_CharSetSpecial {
            get {
                return ResourceManager.GetString("PasswordPolicyInfo_CharSetSpecial", resourceCulture);
            }
        }
        
        public static string PasswordPolicyInfo_CharSetUppercase {
            get {
                return ResourceManager.GetString("PasswordPolicyInfo_CharSetUppercase", resourceCulture);
            }
        }
        
        public static string PasswordPolicyInfo_Description {
            get {
                return ResourceManager.GetString("PasswordPolicyInfo_Description", resourceCulture);
            }
        }
        
        public static string PasswordPolicyInfo_MinimumLength {
            get {
                return ResourceManager.GetString("PasswordPolicyInfo_MinimumLength", resourceCulture);
            }
        }
        
        public static string Text__MailInsertion_MailBodyCrypto_Info {
            get {
                return ResourceManager.GetString("Text__MailInsertion_MailBodyCrypto_Info", resourceCulture);
            }
        }
        
        public static string Text_Hyperlink_Information {
            get {
                return ResourceManager.GetString("Text_Hyperlink_Information", resourceCulture);
            }
        }
        
        public static string Text_MailBodyCrypto_EncryptionProcessTitle {
            get {
                return ResourceManager.GetString("Text_MailBodyCrypto_EncryptionProcessTitle", resourceCulture);
            }
        }
        
        public static string Text_MailBodyCrypto_NormalAttachmentsCantBeSent_Info {
            get {
                return ResourceManager.GetString("Text_MailBodyCrypto_NormalAttachmentsCantBeSent_Info", resourceCulture);
            }
        }
        
        public static string Text_MailBodyCrypto_UploadNote {
            get {
                return ResourceManager.GetString("Text_MailBodyCrypto_UploadNote", resourceCulture);
            }
        }
        
        public static string Text_MailInsertion_DlShare_Pre {
            get {
                return ResourceManager.GetString("Text_MailInsertion_DlShare_Pre", resourceCulture);
            }
        }
        
        public static string Text_MailInsertion_FromHeader_Pre {
            get {
                return ResourceManager.GetString("Text_MailInsertion_FromHeader_Pre", resourceCulture);
            }
        }
        
        public static string Text_MailInsertion_SentHeader_Pre {
            get {
                return ResourceManager.GetString("Text_MailInsertion_SentHeader_Pre", resourceCulture);
            }
        }
        
        public static string Text_MailInsertion_SubjectHeader_Pre {
            get {
                return ResourceManager.GetString("Text_MailInsertion_SubjectHeader_Pre", resourceCulture);
            }
        }
        
        public static string Text_MailInsertion_ToHeader_Pre {
            get {
                return ResourceManager.GetString("Text_MailInsertion_ToHeader_Pre", resourceCulture);
            }
        }
        
        public static string Text_MailInsertion_UlDlShare_Post {
            get {
                return ResourceManager.GetString("Text_MailInsertion_UlDlShare_Post", resourceCulture);
            }
        }
        
        public static string Text_MailInsertion_UlShare_Pre {
            get {
                return ResourceManager.GetString("Text_MailInsertion_UlShare_Pre", resourceCulture);
            }
        }
        
        public static string UI_Button_Browse {
            get {
                return ResourceManager.GetString("UI_Button_Browse", resourceCulture);
            }
        }
        
        public static string UI_Button_Cancel {
            get {
                return ResourceManager.GetString("UI_Button_Cancel", resourceCulture);
            }
        }
        
        public static string UI_Button_Change {
            get {
                return ResourceManager.GetString("UI_Button_Change", resourceCulture);
            }
        }
        
        public static string UI_Button_Close {
            get {
                return ResourceManager.GetString("UI_Button_Close", resourceCulture);
            }
        }
        
        public static string UI_Button_CopyShares {
            get {
                return ResourceManager.GetString("UI_Button_CopyShares", resourceCulture);
            }
        }
        
        public static string UI_Button_CopyShares_Majority {
            get {
                return ResourceManager.GetString("UI_Button_CopyShares_Majority", resourceCulture);
            }
        }
        
        public static string UI_Button_CopyShares_Singular {
            get {
                return ResourceManager.GetString("UI_Button_CopyShares_Singular", resourceCulture);
            }
        }
        
        public static string UI_Button_Delete {
            get {
                return ResourceManager.GetString("UI_Button_Delete", resourceCulture);
            }
        }
        
        public static string UI_Button_DeleteShares {
            get {
                return ResourceManager.GetString("UI_Button_DeleteShares", resourceCulture);
            }
        }
        
        public static string UI_Button_DeleteShares_Majority {
            get {
                return ResourceManager.GetString("UI_Button_DeleteShares_Majority", resourceCulture);
            }
        }
        
        public static string UI_Button_DeleteShares_Singular {
            get {
                return ResourceManager.GetString("UI_Button_DeleteShares_Singular", resourceCulture);
            }
        }
        
        public static string UI_Button_Insert {
            get {
                return ResourceManager.GetString("UI_Button_Insert", resourceCulture);
            }
        }
        
        public static string UI_Button_Logout {
            get {
                return ResourceManager.GetString("UI_Button_Logout", resourceCulture);
            }
        }
        
        public static string UI_Button_Next {
            get {
                return ResourceManager.GetString("UI_Button_Next", resourceCulture);
            }
        }
        
        public static string UI_Button_No {
            get {
                return ResourceManager.GetString("UI_Button_No", resourceCulture);
            }
        }
        
        public static string UI_Button_OK {
            get {
                return ResourceManager.GetString("UI_Button_OK", resourceCulture);
            }
        }
        
        public static string UI_Button_ToSettings {
            get {
                return ResourceManager.GetString("UI_Button_ToSettings", resourceCulture);
            }
        }
        
        public static string UI_Button_Yes {
            get {
                return ResourceManager.GetString("UI_Button_Yes", resourceCulture);
            }
        }
        
        public static string UI_Confirm_DeleteShare_TextBlock_Description {
            get {
                return ResourceManager.GetString("UI_Confirm_DeleteShare_TextBlock_Description", resourceCulture);
            }
        }
        
        public static string UI_Confirm_DeleteShare_Title {
            get {
                return ResourceManager.GetString("UI_Confirm_DeleteShare_Title", resourceCulture);
            }
        }
        
        public static string UI_ConnectionInfo_Label_Account_Section {
            get {
                return ResourceManager.GetString("UI_ConnectionInfo_Label_Account_Section", resourceCulture);
            }
        }
        
        public static string UI_ConnectionInfo_Label_NotConnected {
            get {
                return ResourceManager.GetString("UI_ConnectionInfo_Label_NotConnected", resourceCulture);
            }
        }
        
        public static string UI_ConnectionInfo_Label_PrivateKeyPasswordIsSaved {
            get {
                return ResourceManager.GetString("UI_ConnectionInfo_Label_PrivateKeyPasswordIsSaved", resourceCulture);
            }
        }
        
        public static string UI_EncryptionSMSInfo_Message {
            get {
                return ResourceManager.GetString("UI_EncryptionSMSInfo_Message", resourceCulture);
            }
        }
        
        public static string UI_Error_CreateShare_TextBlock_Description {
            get {
                return ResourceManager.GetString("UI_Error_CreateShare_TextBlock_Description", resourceCulture);
            }
        }
        
        public static string UI_Error_CreateShare_Title {
            get {
                return ResourceManager.GetString("UI_Error_CreateShare_Title", resourceCulture);
            }
        }
        
        public static string UI_HowTo_CheckBox_ShowNotAgain {
            get {
                return ResourceManager.GetString("UI_HowTo_CheckBox_ShowNotAgain", resourceCulture);
            }
        }
        
        public static string UI_HowTo_DisableAddIn_TextBlock_Description {
            get {
                return ResourceManager.GetString("UI_HowTo_DisableAddIn_TextBlock_Description", resourceCulture);
            }
        }
        
        public static string UI_HowTo_Title {
            get {
                return ResourceManager.GetString("UI_HowTo_Title", resourceCulture);
            }
        }
        
        public static string UI_Label_Expiration_Majority {
            get {
                return ResourceManager.GetString("UI_Label_Expiration_Majority", resourceCulture);
            }
        }
        
        public static string UI_Label_Expiration_Singular {
            get {
                return ResourceManager.GetString("UI_Label_Expiration_Singular", resourceCulture);
            }
        }
        
        public static string UI_MobileInput_DataGridTextColumn_MailAddress {
            get {
                return ResourceManager.GetString("UI_MobileInput_DataGridTextColumn_MailAddress", resourceCulture);
            }
        }
        
        public static string UI_MobileInput_DataGridTextColumn_MobileNumber {
            get {
                return ResourceManager.GetString("UI_MobileInput_DataGridTextColumn_MobileNumber", resourceCulture);
            }
        }
        
        public static string UI_MobileInput_TextBlock_Description {
            get {
                return ResourceManager.GetString("UI_MobileInput_TextBlock_Description", resourceCulture);
            }
        }
        
        public static string UI_MobileInput_Title {
            get {
                return ResourceManager.GetString("UI_MobileInput_Title", resourceCulture);
            }
        }
        
        public static string UI_NodeTree_Item_FavoriteFiles {
            get {
                return ResourceManager.GetString("UI_NodeTree_Item_FavoriteFiles", resourceCulture);
            }
        }
        
        public static string UI_NodeTree_Label_SearchNode {
            get {
                return ResourceManager.GetString("UI_NodeTree_Label_SearchNode", resourceCulture);
            }
        }
        
        public static string UI_NodeTree_Label_UploadTarget {
            get {
                return ResourceManager.GetString("UI_NodeTree_Label_UploadTarget", resourceCulture);
            }
        }
        
        public static string UI_NodeTree_LoadingItem {
            get {
                return ResourceManager.GetString("UI_NodeTree_LoadingItem", resourceCulture);
            }
        }
        
        public static string UI_NodeTree_MenuItem_NewFolder {
            get {
                return ResourceManager.GetString("UI_NodeTree_MenuItem_NewFolder", resourceCulture);
            }
        }
        
        public static string UI_NodeTree_SearchEmptyList {
            get {
                return ResourceManager.GetString("UI_NodeTree_SearchEmptyList", resourceCulture);
            }
        }
        
        public static string UI_NodeTree_TabItem_All {
            get {
                return ResourceManager.GetString("UI_NodeTree_TabItem_All", resourceCulture);
            }
        }
        
        public static string UI_NodeTree_TabItem_Favorite {
            get {
                return ResourceManager.GetString("UI_NodeTree_TabItem_Favorite", resourceCulture);
            }
        }
        
        public static string UI_NodeTree_TabItem_Favorite_NoFavorites {
            get {
                return ResourceManager.GetString("UI_NodeTree_TabItem_Favorite_NoFavorites", resourceCulture);
            }
        }
        
        public static string UI_NodeTree_TabItem_Searchresult {
            get {
                return ResourceManager.GetString("UI_NodeTree_TabItem_Searchresult", resourceCulture);
            }
        }
        
        public static string UI_NodeTree_Title {
            get {
                return ResourceManager.GetString("UI_NodeTree_Title", resourceCulture);
            }
        }
        
        public static string UI_NodeTree_ToolTip_CreateFolder {
            get {
                return ResourceManager.GetString("UI_NodeTree_ToolTip_CreateFolder", resourceCulture);
            }
        }
        
        public static string UI_NodeTree_ToolTip_CreationOfFolderDLShare {
            get {
                return ResourceManager.GetString("UI_NodeTree_ToolTip_CreationOfFolderDLShare", resourceCulture);
            }
        }
        
        public static string UI_NodeTree_ToolTip_CreationOfRoomDLShare {
            get {
                return ResourceManager.GetString("UI_NodeTree_ToolTip_CreationOfRoomDLShare", resourceCulture);
            }
        }
        
        public static string UI_NodeTree_ToolTip_EncryptedFolder {
            get {
                return ResourceManager.GetString("UI_NodeTree_ToolTip_EncryptedFolder", resourceCulture);
            }
        }
        
        public static string UI_NodeTree_ToolTip_EncryptedRoom {
            get {
                return ResourceManager.GetString("UI_NodeTree_ToolTip_EncryptedRoom", resourceCulture);
            }
        }
        
        public static string UI_NodeTree_ToolTip_MailBodyCrypto {
            get {
                return ResourceManager.GetString("UI_NodeTree_ToolTip_MailBodyCrypto", resourceCulture);
            }
        }
        
        public static string UI_NodeTree_ToolTip_NoEncryptedElementsBecauseBlockedByPolicy {
            get {
                return ResourceManager.GetString("UI_NodeTree_ToolTip_NoEncryptedElementsBecauseBlockedByPolicy", resourceCulture);
            }
        }
        
        public static string UI_NodeTree_ToolTip_NoPerm {
            get {
                return ResourceManager.GetString("UI_NodeTree_ToolTip_NoPerm", resourceCulture);
            }
        }
        
        public static string UI_NodeTreeSelection_MailBodyCrypto_Description {
            get {
                return ResourceManager.GetString("UI_NodeTreeSelection_MailBodyCrypto_Description", resourceCulture);
            }
        }
        
        public static string UI_NormalAttachmentConversion_TextBlock_Description {
            get {
                return ResourceManager.GetString("UI_NormalAttachmentConversion_TextBlock_Description", resourceCulture);
            }
        }
        
        public static string UI_NormalAttachmentConversion_Title {
            get {
                return ResourceManager.GetString("UI_NormalAttachmentConversion_Title", resourceCulture);
            }
        }
        
        public static string UI_Nps_Button_Send {
            get {
                return ResourceManager.GetString("UI_Nps_Button_Send", resourceCulture);
            }
        }
        
        public static string UI_Nps_Description {
            get {
                return ResourceManager.GetString("UI_Nps_Description", resourceCulture);
            }
        }
        
        public static string UI_Nps_Header {
            get {
                return ResourceManager.GetString("UI_Nps_Header", resourceCulture);
            }
        }
        
        public static string UI_Nps_Likely_Hint {
            get {
                return ResourceManager.GetString("UI_Nps_Likely_Hint", resourceCulture);
            }
        }
        
        public static string UI_Nps_Rating_Left_End {
            get {
                return ResourceManager.GetString("UI_Nps_Rating_Left_End", resourceCulture);
            }
        }
        
        public static string UI_Nps_Rating_Right_End {
            get {
                return ResourceManager.GetString("UI_Nps_Rating_Right_End", resourceCulture);
            }
        }
        
        public static string UI_Nps_TextInput_Hint {
            get {
                return ResourceManager.GetString("UI_Nps_TextInput_Hint", resourceCulture);
            }
        }
        
        public static string UI_Nps_Unlikely_Hint {
            get {
                return ResourceManager.GetString("UI_Nps_Unlikely_Hint", resourceCulture);
            }
        }
        
        public static string UI_Nps_Unspecified_Hint {
            get {
                return ResourceManager.GetString("UI_Nps_Unspecified_Hint", resourceCulture);
            }
        }
        
        public static string UI_OutlookContextMenuAttachments_Label_Convert {
            get {
                return ResourceManager.GetString("UI_OutlookContextMenuAttachments_Label_Convert", resourceCulture);
            }
        }
        
        public static string UI_OutlookContextMenuAttachments_Label_Upload {
            get {
                return ResourceManager.GetString("UI_OutlookContextMenuAttachments_Label_Upload", resourceCulture);
            }
        }
        
        public static string UI_PasswordInput_Error_EncryptionPasswordEmpty {
            get {
                return ResourceManager.GetString("UI_PasswordInput_Error_EncryptionPasswordEmpty", resourceCulture);
            }
        }
        
        public static string UI_PasswordInput_Error_SharePasswordEmpty {
            get {
                return ResourceManager.GetString("UI_PasswordInput_Error_SharePasswordEmpty", resourceCulture);
            }
        }
        
        public static string UI_PasswordInput_Label_Description_SharePassword {
            get {
                return ResourceManager.GetString("UI_PasswordInput_Label_Description_SharePassword", resourceCulture);
            }
        }
        
        public static string UI_PasswordInput_Label_Description_SharePasswordForEncryptedRequired {
            get {
                return ResourceManager.GetString("UI_PasswordInput_Label_Description_SharePasswordForEncryptedRequired", resourceCulture);
            }
        }
        
        public static string UI_PasswordInput_Title {
            get {
                return ResourceManager.GetString("UI_PasswordInput_Title", resourceCulture);
            }
        }
        
        public static string UI_PasswordInputForShares_ChooseAllowed_Description {
            get {
                return ResourceManager.GetString("UI_PasswordInputForShares_ChooseAllowed_Description", resourceCulture);
            }
        }
        
        public static string UI_PasswordInputForShares_EnforePassword_Description {
            get {
                return ResourceManager.GetString("UI_PasswordInputForShares_EnforePassword_Description", resourceCulture);
            }
        }
        
        public static string UI_PasswordInputForShares_NoEnforePassword_Description {
            get {
                return ResourceManager.GetString("UI_PasswordInputForShares_NoEnforePassword_Description", resourceCulture);
            }
        }
        
        public static string UI_PasswordInputForShares_Prohibited_Title {
            get {
                return ResourceManager.GetString("UI_PasswordInputForShares_Prohibited_Title", resourceCulture);
            }
        }
        
        public static string UI_PasswordInputForShares_Title {
            get {
                return ResourceManager.GetString("UI_PasswordInputForShares_Title", resourceCulture);
            }
        }
        
        public static string UI_ProgressDialog_Expander_Details_Collapsed {
            get {
                return ResourceManager.GetString("UI_ProgressDialog_Expander_Details_Collapsed", resourceCulture);
            }
        }
        
        public static string UI_ProgressDialog_Expander_Details_Expanded {
            get {
                return ResourceManager.GetString("UI_ProgressDialog_Expander_Details_Expanded", resourceCulture);
            }
        }
        
        public static string UI_ProgressDialog_Label_ByteCount {
            get {
                return ResourceManager.GetString("UI_ProgressDialog_Label_ByteCount", resourceCulture);
            }
        }
        
        public static string UI_ProgressDialog_Label_CurrentShare {
            get {
                return ResourceManager.GetString("UI_ProgressDialog_Label_CurrentShare", resourceCulture);
            }
        }
        
        public static string UI_ProgressDialog_Label_CurrentUpload {
            get {
                return ResourceManager.GetString("UI_ProgressDialog_Label_CurrentUpload", resourceCulture);
            }
        }
        
        public static string UI_ProgressDialog_Label_DoneProgress {
            get {
                return ResourceManager.GetString("UI_ProgressDialog_Label_DoneProgress", resourceCulture);
            }
        }
        
        public static string UI_ProgressDialog_Label_Header {
            get {
                return ResourceManager.GetString("UI_ProgressDialog_Label_Header", resourceCulture);
            }
        }
        
        public static string UI_ProgressDialog_Label_StepCheckingCrypto {
            get {
                return ResourceManager.GetString("UI_ProgressDialog_Label_StepCheckingCrypto", resourceCulture);
            }
        }
        
        public static string UI_ProgressDialog_Label_StepInsertingToText {
            get {
                return ResourceManager.GetString("UI_ProgressDialog_Label_StepInsertingToText", resourceCulture);
            }
        }
        
        public static string UI_ProgressDialog_Label_StepRequestingShareLink {
            get {
                return ResourceManager.GetString("UI_ProgressDialog_Label_StepRequestingShareLink", resourceCulture);
            }
        }
        
        public static string UI_Server_Label {
            get {
                return ResourceManager.GetString("UI_Server_Label", resourceCulture);
            }
        }
        
        public static string UI_Server_Version_Label {
            get {
                return ResourceManager.GetString("UI_Server_Version_Label", resourceCulture);
            }
        }
        
        public static string UI_ServerInput_Label_BrandingSubtext {
            get {
                return ResourceManager.GetString("UI_ServerInput_Label_BrandingSubtext", resourceCulture);
            }
        }
        
        public static string UI_ServerInput_Title {
            get {
                return ResourceManager.GetString("UI_ServerInput_Title", resourceCulture);
            }
        }
        
        public static string UI_Settings_Advanced_Box_Legal_Licensing {
            get {
                return ResourceManager.GetString("UI_Settings_Advanced_Box_Legal_Licensing", resourceCulture);
            }
        }
        
        public static string UI_Settings_Advanced_Button_CopySystemInfo {
            get {
                return ResourceManager.GetString("UI_Settings_Advanced_Button_CopySystemInfo", resourceCulture);
            }
        }
        
        public static string UI_Settings_Advanced_Button_Instabrand_UpdateNow {
            get {
                return ResourceManager.GetString("UI_Settings_Advanced_Button_Instabrand_UpdateNow", resourceCulture);
            }
        }
        
        public static string UI_Settings_Advanced_ComboBox_LogLevel_Advanced {
            get {
                return ResourceManager.GetString("UI_Settings_Advanced_ComboBox_LogLevel_Advanced", resourceCulture);
            }
        }
        
        public static string UI_Settings_Advanced_ComboBox_LogLevel_Default {
            get {
                return ResourceManager.GetString("UI_Settings_Advanced_ComboBox_LogLevel_Default", resourceCulture);
            }
        }
        
        public static string UI_Settings_Advanced_Label_Instabrand_LastUpdated {
            get {
                return ResourceManager.GetString("UI_Settings_Advanced_Label_Instabrand_LastUpdated", resourceCulture);
            }
        }
        
        public static string UI_Settings_Advanced_Label_Instabrand_LastUpdated_Never {
            get {
                return ResourceManager.GetString("UI_Settings_Advanced_Label_Instabrand_LastUpdated_Never", resourceCulture);
            }
        }
        
        public static string UI_Settings_Advanced_Label_Instabrand_Section {
            get {
                return ResourceManager.GetString("UI_Settings_Advanced_Label_Instabrand_Section", resourceCulture);
            }
        }
        
        public static string UI_Settings_Advanced_Label_Legal_Section {
            get {
                return ResourceManager.GetString("UI_Settings_Advanced_Label_Legal_Section", resourceCulture);
            }
        }
        
        public static string UI_Settings_Advanced_Label_Logging_Section {
            get {
                return ResourceManager.GetString("UI_Settings_Advanced_Label_Logging_Section", resourceCulture);
            }
        }
        
        public static string UI_Settings_Advanced_Label_LogLevel {
            get {
                return ResourceManager.GetString("UI_Settings_Advanced_Label_LogLevel", resourceCulture);
            }
        }
        
        public static string UI_Settings_Advanced_Label_SystemInfo_Section {
            get {
                return ResourceManager.GetString("UI_Settings_Advanced_Label_SystemInfo_Section", resourceCulture);
            }
        }
        
        public static string UI_Settings_Advanced_Link_Legal_Imprint {
            get {
                return ResourceManager.GetString("UI_Settings_Advanced_Link_Legal_Imprint", resourceCulture);
            }
        }
        
        public static string UI_Settings_Advanced_Link_Legal_PrivacyPolicy {
            get {
                return ResourceManager.GetString("UI_Settings_Advanced_Link_Legal_PrivacyPolicy", resourceCulture);
            }
        }
        
        public static string UI_Settings_Advanced_OpenLogFileLocation {
            get {
                return ResourceManager.GetString("UI_Settings_Advanced_OpenLogFileLocation", resourceCulture);
            }
        }
        
        public static string UI_Settings_Advanced_Systeminfo_AddInVersion {
            get {
                return ResourceManager.GetString("UI_Settings_Advanced_Systeminfo_AddInVersion", resourceCulture);
            }
        }
        
        public static string UI_Settings_Advanced_Systeminfo_DotNetVersion {
            get {
                return ResourceManager.GetString("UI_Settings_Advanced_Systeminfo_DotNetVersion", resourceCulture);
            }
        }
        
        public static string UI_Settings_Advanced_Systeminfo_OutlookVersion {
            get {
                return ResourceManager.GetString("UI_Settings_Advanced_Systeminfo_OutlookVersion", resourceCulture);
            }
        }
        
        public static string UI_Settings_CheckBox_UseExpiration {
            get {
                return ResourceManager.GetString("UI_Settings_CheckBox_UseExpiration", resourceCulture);
            }
        }
        
        public static string UI_Settings_CheckBox_UseExpirationDate {
            get {
                return ResourceManager.GetString("UI_Settings_CheckBox_UseExpirationDate", resourceCulture);
            }
        }
        
        public static string UI_Settings_DLShare_CheckBox_DeleteAfterExpire {
            get {
                return ResourceManager.GetString("UI_Settings_DLShare_CheckBox_DeleteAfterExpire", resourceCulture);
            }
        }
        
        public static string UI_Settings_DLShare_CheckBox_UseLimit {
            get {
                return ResourceManager.GetString("UI_Settings_DLShare_CheckBox_UseLimit", resourceCulture);
            }
        }
        
        public static string UI_Settings_DLShare_CheckBox_UseSendInfoMail {
            get {
                return ResourceManager.GetString("UI_Settings_DLShare_CheckBox_UseSendInfoMail", resourceCulture);
            }
        }
        
        public static string UI_Settings_DLShare_Label_Advanced_Section {
            get {
                return ResourceManager.GetString("UI_Settings_DLShare_Label_Advanced_Section", resourceCulture);
            }
        }
        
        public static string UI_Settings_DLShare_Label_AdvancedSpecific_Section {
            get {
                return ResourceManager.GetString("UI_Settings_DLShare_Label_AdvancedSpecific_Section", resourceCulture);
            }
        }
        
        public static string UI_Settings_DLShare_Label_Limit_Majority {
            get {
                return ResourceManager.GetString("UI_Settings_DLShare_Label_Limit_Majority", resourceCulture);
            }
        }
        
        public static string UI_Settings_DLShare_Label_Limit_Singular {
            get {
                return ResourceManager.GetString("UI_Settings_DLShare_Label_Limit_Singular", resourceCulture);
            }
        }
        
        public static string UI_Settings_DLShare_Label_Password_Section {
            get {
                return ResourceManager.GetString("UI_Settings_DLShare_Label_Password_Section", resourceCulture);
            }
        }
        
        public static string UI_Settings_DLShare_Label_PasswordSpecific_Section {
            get {
                return ResourceManager.GetString("UI_Settings_DLShare_Label_PasswordSpecific_Section", resourceCulture);
            }
        }
        
        public static string UI_Settings_DLShare_Label_SelectedElements {
            get {
                return ResourceManager.GetString("UI_Settings_DLShare_Label_SelectedElements", resourceCulture);
            }
        }
        
        public static string UI_Settings_DLShare_Label_SettingsSetBehavior_Section {
            get {
                return ResourceManager.GetString("UI_Settings_DLShare_Label_SettingsSetBehavior_Section", resourceCulture);
            }
        }
        
        public static string UI_Settings_DLShare_Manual_Title {
            get {
                return ResourceManager.GetString("UI_Settings_DLShare_Manual_Title", resourceCulture);
            }
        }
        
        public static string UI_Settings_DLShare_RadioButton_AskAlwaysForSettings {
            get {
                return ResourceManager.GetString("UI_Settings_DLShare_RadioButton_AskAlwaysForSettings", resourceCulture);
            }
        }
        
        public static string UI_Settings_DLShare_RadioButton_AskOnlyForPassword {
            get {
                return ResourceManager.GetString("UI_Settings_DLShare_RadioButton_AskOnlyForPassword", resourceCulture);
            }
        }
        
        public static string UI_Settings_DLShare_RadioButton_NoPassword {
            get {
                return ResourceManager.GetString("UI_Settings_DLShare_RadioButton_NoPassword", resourceCulture);
            }
        }
        
        public static string UI_Settings_DLShare_RadioButton_UseAlwaysDefault {
            get {
                return ResourceManager.GetString("UI_Settings_DLShare_RadioButton_UseAlwaysDefault", resourceCulture);
            }
        }
        
        public static string UI_Settings_DLShare_RadioButton_UsePassword {
            get {
                return ResourceManager.GetString("UI_Settings_DLShare_RadioButton_UsePassword", resourceCulture);
            }
        }
        
        public static string UI_Settings_DLShareOnly_TextBlock_NothingSelected {
            get {
                return ResourceManager.GetString("UI_Settings_DLShareOnly_TextBlock_NothingSelected", resourceCulture);
            }
        }
        
        public static string UI_Settings_General_ComboBox_ShareLinkStyle_Full {
            get {
                return ResourceManager.GetString("UI_Settings_General_ComboBox_ShareLinkStyle_Full", resourceCulture);
            }
        }
        
        public static string UI_Settings_General_ComboBox_ShareLinkStyle_Short {
            get {
                return ResourceManager.GetString("UI_Settings_General_ComboBox_ShareLinkStyle_Short", resourceCulture);
            }
        }
        
        public static string UI_Settings_General_GroupBox_ShareLinkStyleExample {
            get {
                return ResourceManager.GetString("UI_Settings_General_GroupBox_ShareLinkStyleExample", resourceCulture);
            }
        }
        
        public static string UI_Settings_General_Label_AutoConversionSizes_Section {
            get {
                return ResourceManager.GetString("UI_Settings_General_Label_AutoConversionSizes_Section", resourceCulture);
            }
        }
        
        public static string UI_Settings_General_Label_MobileNumberHandling_Section {
            get {
                return ResourceManager.GetString("UI_Settings_General_Label_MobileNumberHandling_Section", resourceCulture);
            }
        }
        
        public static string UI_Settings_General_Label_ShareLink_Section {
            get {
                return ResourceManager.GetString("UI_Settings_General_Label_ShareLink_Section", resourceCulture);
            }
        }
        
        public static string UI_Settings_General_Label_ShareLinkStyle {
            get {
                return ResourceManager.GetString("UI_Settings_General_Label_ShareLinkStyle", resourceCulture);
            }
        }
        
        public static string UI_Settings_General_RadioButton_FileSizeDependent {
            get {
                return ResourceManager.GetString("UI_Settings_General_RadioButton_FileSizeDependent", resourceCulture);
            }
        }
        
        public static string UI_Settings_General_RadioButton_FileSizeIndependent {
            get {
                return ResourceManager.GetString("UI_Settings_General_RadioButton_FileSizeIndependent", resourceCulture);
            }
        }
        
        public static string UI_Settings_General_RadioButton_MobileNeverSave {
            get {
                return ResourceManager.GetString("UI_Settings_General_RadioButton_MobileNeverSave", resourceCulture);
            }
        }
        
        public static string UI_Settings_General_RadioButton_MobileSaveInOutlook {
            get {
                return ResourceManager.GetString("UI_Settings_General_RadioButton_MobileSaveInOutlook", resourceCulture);
            }
        }
        
        public static string UI_Settings_General_RadioButton_NoDefaultPassword {
            get {
                return ResourceManager.GetString("UI_Settings_General_RadioButton_NoDefaultPassword", resourceCulture);
            }
        }
        
        public static string UI_Settings_General_RadioButton_ShareLinkInsertAtBegin {
            get {
                return ResourceManager.GetString("UI_Settings_General_RadioButton_ShareLinkInsertAtBegin", resourceCulture);
            }
        }
        
        public static string UI_Settings_General_RadioButton_ShareLinkInsertAtCursor {
            get {
                return ResourceManager.GetString("UI_Settings_General_RadioButton_ShareLinkInsertAtCursor", resourceCulture);
            }
        }
        
        public static string UI_Settings_General_RadioButton_UseDefaultPassword {
            get {
                return ResourceManager.GetString("UI_Settings_General_RadioButton_UseDefaultPassword", resourceCulture);
            }
        }
        
        public static string UI_Settings_Label_Advanced_Section {
            get {
                return ResourceManager.GetString("UI_Settings_Label_Advanced_Section", resourceCulture);
            }
        }
        
        public static string UI_Settings_Label_AdvancedSpecific_Section {
            get {
                return ResourceManager.GetString("UI_Settings_Label_AdvancedSpecific_Section", resourceCulture);
            }
        }
        
        public static string UI_Settings_Label_Classification {
            get {
                return ResourceManager.GetString("UI_Settings_Label_Classification", resourceCulture);
            }
        }
        
        public static string UI_Settings_Label_DlSpecificUploadTarget_Section {
            get {
                return ResourceManager.GetString("UI_Settings_Label_DlSpecificUploadTarget_Section", resourceCulture);
            }
        }
        
        public static string UI_Settings_Label_DlUploadTarget_Section {
            get {
                return ResourceManager.GetString("UI_Settings_Label_DlUploadTarget_Section", resourceCulture);
            }
        }
        
        public static string UI_Settings_Label_Protection_Section {
            get {
                return ResourceManager.GetString("UI_Settings_Label_Protection_Section", resourceCulture);
            }
        }
        
        public static string UI_Settings_Label_ProtectionSpecific_Section {
            get {
                return ResourceManager.GetString("UI_Settings_Label_ProtectionSpecific_Section", resourceCulture);
            }
        }
        
        public static string UI_Settings_Label_UploadTarget_Section {
            get {
                return ResourceManager.GetString("UI_Settings_Label_UploadTarget_Section", resourceCulture);
            }
        }
        
        public static string UI_Settings_Label_UploadTargetSpecific_Section {
            get {
                return ResourceManager.GetString("UI_Settings_Label_UploadTargetSpecific_Section", resourceCulture);
            }
        }
        
        public static string UI_Settings_MailBodyCrypto_DeleteAfterExpiration {
            get {
                return ResourceManager.GetString("UI_Settings_MailBodyCrypto_DeleteAfterExpiration", resourceCulture);
            }
        }
        
        public static string UI_Settings_MailBodyCrypto_Expiration {
            get {
                return ResourceManager.GetString("UI_Settings_MailBodyCrypto_Expiration", resourceCulture);
            }
        }
        
        public static string UI_Settings_MailBodyCrypto_ExpirationDate {
            get {
                return ResourceManager.GetString("UI_Settings_MailBodyCrypto_ExpirationDate", resourceCulture);
            }
        }
        
        public static string UI_Settings_MailBodyCrypto_Manual_Title {
            get {
                return ResourceManager.GetString("UI_Settings_MailBodyCrypto_Manual_Title", resourceCulture);
            }
        }
        
        public static string UI_Settings_MailBodyCrypto_Manual_Upload_Section_Head {
            get {
                return ResourceManager.GetString("UI_Settings_MailBodyCrypto_Manual_Upload_Section_Head", resourceCulture);
            }
        }
        
        public static string UI_Settings_MailBodyCrypto_MissingPW_Description {
            get {
                return ResourceManager.GetString("UI_Settings_MailBodyCrypto_MissingPW_Description", resourceCulture);
            }
        }
        
        public static string UI_Settings_MailBodyCrypto_Upload_Section_Head {
            get {
                return ResourceManager.GetString("UI_Settings_MailBodyCrypto_Upload_Section_Head", resourceCulture);
            }
        }
        
        public static string UI_Settings_TextBlock_AccountInformation {
            get {
                return ResourceManager.GetString("UI_Settings_TextBlock_AccountInformation", resourceCulture);
            }
        }
        
        public static string UI_Settings_TextBlock_Advanced {
            get {
                return ResourceManager.GetString("UI_Settings_TextBlock_Advanced", resourceCulture);
            }
        }
        
        public static string UI_Settings_TextBlock_DLShares {
            get {
                return ResourceManager.GetString("UI_Settings_TextBlock_DLShares", resourceCulture);
            }
        }
        
        public static string UI_Settings_TextBlock_GeneralSettings {
            get {
                return ResourceManager.GetString("UI_Settings_TextBlock_GeneralSettings", resourceCulture);
            }
        }
        
        public static string UI_Settings_TextBlock_MailBodyCrypto {
            get {
                return ResourceManager.GetString("UI_Settings_TextBlock_MailBodyCrypto", resourceCulture);
            }
        }
        
        public static string UI_Settings_TextBlock_UL {
            get {
                return ResourceManager.GetString("UI_Settings_TextBlock_UL", resourceCulture);
            }
        }
        
        public static string UI_Settings_Title {
            get {
                return ResourceManager.GetString("UI_Settings_Title", resourceCulture);
            }
        }
        
        public static string UI_Settings_ToolTip_RemoveEntry {
            get {
                return ResourceManager.GetString("UI_Settings_ToolTip_RemoveEntry", resourceCulture);
            }
        }
        
        public static string UI_Settings_UL_Label_SettingsSetBehavior_Section {
            get {
                return ResourceManager.GetString("UI_Settings_UL_Label_SettingsSetBehavior_Section", resourceCulture);
            }
        }
        
        public static string UI_Settings_ULOnly_CheckBox_UseExpiration {
            get {
                return ResourceManager.GetString("UI_Settings_ULOnly_CheckBox_UseExpiration", resourceCulture);
            }
        }
        
        public static string UI_Settings_ULOnly_CheckBox_UseExpirationDate {
            get {
                return ResourceManager.GetString("UI_Settings_ULOnly_CheckBox_UseExpirationDate", resourceCulture);
            }
        }
        
        public static string UI_Settings_ULOnly_Label_PreselectedFiles_Section {
            get {
                return ResourceManager.GetString("UI_Settings_ULOnly_Label_PreselectedFiles_Section", resourceCulture);
            }
        }
        
        public static string UI_Settings_ULOnly_RadioButton_AskAlwaysForSettings {
            get {
                return ResourceManager.GetString("UI_Settings_ULOnly_RadioButton_AskAlwaysForSettings", resourceCulture);
            }
        }
        
        public static string UI_Settings_ULOnly_RadioButton_UseAlwaysDefault {
            get {
                return ResourceManager.GetString("UI_Settings_ULOnly_RadioButton_UseAlwaysDefault", resourceCulture);
            }
        }
        
        public static string UI_Settings_ULOnly_Title {
            get {
                return ResourceManager.GetString("UI_Settings_ULOnly_Title", resourceCulture);
            }
        }
        
        public static string UI_Settings_ULShare_CheckBox_LimitUploadedFilesSize {
            get {
                return ResourceManager.GetString("UI_Settings_ULShare_CheckBox_LimitUploadedFilesSize", resourceCulture);
            }
        }
        
        public static string UI_Settings_ULShare_CheckBox_ShowUploadedFilesInfo {
            get {
                return ResourceManager.GetString("UI_Settings_ULShare_CheckBox_ShowUploadedFilesInfo", resourceCulture);
            }
        }
        
        public static string UI_Settings_ULShare_CheckBox_UseLimit {
            get {
                return ResourceManager.GetString("UI_Settings_ULShare_CheckBox_UseLimit", resourceCulture);
            }
        }
        
        public static string UI_Settings_ULShare_CheckBox_UseSendInfoMail {
            get {
                return ResourceManager.GetString("UI_Settings_ULShare_CheckBox_UseSendInfoMail", resourceCulture);
            }
        }
        
        public static string UI_Settings_ULShare_Label_Limit_Majority {
            get {
                return ResourceManager.GetString("UI_Settings_ULShare_Label_Limit_Majority", resourceCulture);
            }
        }
        
        public static string UI_Settings_ULShare_Label_Limit_Singular {
            get {
                return ResourceManager.GetString("UI_Settings_ULShare_Label_Limit_Singular", resourceCulture);
            }
        }
        
        public static string UI_Settings_ULShare_Title {
            get {
                return ResourceManager.GetString("UI_Settings_ULShare_Title", resourceCulture);
            }
        }
        
        public static string UI_SettingsReset_Feature1Description {
            get {
                return ResourceManager.GetString("UI_SettingsReset_Feature1Description", resourceCulture);
            }
        }
        
        public static string UI_SettingsReset_Feature2Description {
            get {
                return ResourceManager.GetString("UI_SettingsReset_Feature2Description", resourceCulture);
            }
        }
        
        public static string UI_SettingsReset_Footer {
            get {
                return ResourceManager.GetString("UI_SettingsReset_Footer", resourceCulture);
            }
        }
        
        public static string UI_SettingsReset_NoThanks {
            get {
                return ResourceManager.GetString("UI_SettingsReset_NoThanks", resourceCulture);
            }
        }
        
        public static string UI_SettingsReset_Title {
            get {
                return ResourceManager.GetString("UI_SettingsReset_Title", resourceCulture);
            }
        }
        
        public static string UI_SettingsReset_YesToSettings {
            get {
                return ResourceManager.GetString("UI_SettingsReset_YesToSettings", resourceCulture);
            }
        }
        
        public static string UI_ShareCreationProcess_Action_Canceled {
            get {
                return ResourceManager.GetString("UI_ShareCreationProcess_Action_Canceled", resourceCulture);
            }
        }
        
        public static string UI_ShareCreationProcess_Action_Failed {
            get {
                return ResourceManager.GetString("UI_ShareCreationProcess_Action_Failed", resourceCulture);
            }
        }
        
        public static string UI_ShareCreationProcess_Action_Finished {
            get {
                return ResourceManager.GetString("UI_ShareCreationProcess_Action_Finished", resourceCulture);
            }
        }
        
        public static string UI_ShareCreationProcess_Action_Inserting {
            get {
                return ResourceManager.GetString("UI_ShareCreationProcess_Action_Inserting", resourceCulture);
            }
        }
        
        public static string UI_ShareCreationProcess_Action_LinkCreation {
            get {
                return ResourceManager.GetString("UI_ShareCreationProcess_Action_LinkCreation", resourceCulture);
            }
        }
        
        public static string UI_ShareCreationProcess_Action_Uploading {
            get {
                return ResourceManager.GetString("UI_ShareCreationProcess_Action_Uploading", resourceCulture);
            }
        }
        
        public static string UI_ShareCreationProcess_Action_Waiting {
            get {
                return ResourceManager.GetString("UI_ShareCreationProcess_Action_Waiting", resourceCulture);
            }
        }
        
        public static string UI_ShareCreationProcess_Finished_Text {
            get {
                return ResourceManager.GetString("UI_ShareCreationProcess_Finished_Text", resourceCulture);
            }
        }
        
        public static string UI_ShareLinkStyle_ExampleFile {
            get {
                return ResourceManager.GetString("UI_ShareLinkStyle_ExampleFile", resourceCulture);
            }
        }
        
        public static string UI_Shares_Dialog_PasswortProtectionHint_Text {
            get {
                return ResourceManager.GetString("UI_Shares_Dialog_PasswortProtectionHint_Text", resourceCulture);
            }
        }
        
        public static string UI_Shares_Dialog_PasswortProtectionHint_Title {
            get {
                return ResourceManager.GetString("UI_Shares_Dialog_PasswortProtectionHint_Title", resourceCulture);
            }
        }
        
        public static string UI_Shares_Grid_DLCreateDate {
            get {
                return ResourceManager.GetString("UI_Shares_Grid_DLCreateDate", resourceCulture);
            }
        }
        
        public static string UI_Shares_Grid_DLCurrentDownloads {
            get {
                return ResourceManager.GetString("UI_Shares_Grid_DLCurrentDownloads", resourceCulture);
            }
        }
        
        public static string UI_Shares_Grid_DLExpireDate {
            get {
                return ResourceManager.GetString("UI_Shares_Grid_DLExpireDate", resourceCulture);
            }
        }
        
        public static string UI_Shares_Grid_DLProtected {
            get {
                return ResourceManager.GetString("UI_Shares_Grid_DLProtected", resourceCulture);
            }
        }
        
        public static string UI_Shares_Grid_DLShareName {
            get {
                return ResourceManager.GetString("UI_Shares_Grid_DLShareName", resourceCulture);
            }
        }
        
        public static string UI_Shares_Grid_ULCreateDate {
            get {
                return ResourceManager.GetString("UI_Shares_Grid_ULCreateDate", resourceCulture);
            }
        }
        
        public static string UI_Shares_Grid_ULCurrentUploads {
            get {
                return ResourceManager.GetString("UI_Shares_Grid_ULCurrentUploads", resourceCulture);
            }
        }
        
        public static string UI_Shares_Grid_ULExpireDate {
            get {
                return ResourceManager.GetString("UI_Shares_Grid_ULExpireDate", resourceCulture);
            }
        }
        
        public static string UI_Shares_Grid_ULProtected {
            get {
                return ResourceManager.GetString("UI_Shares_Grid_ULProtected", resourceCulture);
            }
        }
        
        public static string UI_Shares_Grid_ULShareName {
            get {
                return ResourceManager.GetString("UI_Shares_Grid_ULShareName", resourceCulture);
            }
        }
        
        public static string UI_Shares_Label_DLDetailSendMail {
            get {
                return ResourceManager.GetString("UI_Shares_Label_DLDetailSendMail", resourceCulture);
            }
        }
        
        public static string UI_Shares_Label_FullPath {
            get {
                return ResourceManager.GetString("UI_Shares_Label_FullPath", resourceCulture);
            }
        }
        
        public static string UI_Shares_Label_ULDetailSendMail {
            get {
                return ResourceManager.GetString("UI_Shares_Label_ULDetailSendMail", resourceCulture);
            }
        }
        
        public static string UI_Shares_Label_ULShowUploadedFiles {
            get {
                return ResourceManager.GetString("UI_Shares_Label_ULShowUploadedFiles", resourceCulture);
            }
        }
        
        public static string UI_Shares_Tab_DLShares {
            get {
                return ResourceManager.GetString("UI_Shares_Tab_DLShares", resourceCulture);
            }
        }
        
        public static string UI_Shares_Tab_ULShares {
            get {
                return ResourceManager.GetString("UI_Shares_Tab_ULShares", resourceCulture);
            }
        }
        
        public static string UI_Shares_Title {
            get {
                return ResourceManager.GetString("UI_Shares_Title", resourceCulture);
            }
        }
        
        public static string UI_Shares_ToolTip_DetailExpander {
            get {
                return ResourceManager.GetString("UI_Shares_ToolTip_DetailExpander", resourceCulture);
            }
        }
        
        public static string UI_Shares_ToolTip_EncryptedShare {
            get {
                return ResourceManager.GetString("UI_Shares_ToolTip_EncryptedShare", resourceCulture);
            }
        }
        
        public static string UI_Shares_ToolTip_ShareIsProtected {
            get {
                return ResourceManager.GetString("UI_Shares_ToolTip_ShareIsProtected", resourceCulture);
            }
        }
        
        public static string UI_TextBlock_ButtonAction_Feedback_CopyDone {
            get {
                return ResourceManager.GetString("UI_TextBlock_ButtonAction_Feedback_CopyDone", resourceCulture);
            }
        }
        
        public static string UI_ToolTip_CopyPassword {
            get {
                return ResourceManager.GetString("UI_ToolTip_CopyPassword", resourceCulture);
            }
        }
        
        public static string UI_ToolTip_GeneratePassword {
            get {
                return ResourceManager.GetString("UI_ToolTip_GeneratePassword", resourceCulture);
            }
        }
        
        public static string UI_UploadDoneInfoDialog_Description {
            get {
                return ResourceManager.GetString("UI_UploadDoneInfoDialog_Description", resourceCulture);
            }
        }
        
        public static string UI_UploadDoneInfoDialog_Description_MailBodyCrypto {
            get {
                return ResourceManager.GetString("UI_UploadDoneInfoDialog_Description_MailBodyCrypto", resourceCulture);
            }
        }
        
        public static string UI_UploadDoneInfoDialog_OnlyUpload_Description {
            get {
                return ResourceManager.GetString("UI_UploadDoneInfoDialog_OnlyUpload_Description", resourceCulture);
            }
        }
        
        public static string UI_UploadTarget_Undefined {
            get {
                return ResourceManager.GetString("UI_UploadTarget_Undefined", resourceCulture);
            }
        }
        
        public static string UI_UserFeedback_Button_Send {
            get {
                return ResourceManager.GetString("UI_UserFeedback_Button_Send", resourceCulture);
            }
        }
        
        public static string UI_UserFeedback_Description {
            get {
                return ResourceManager.GetString("UI_UserFeedback_Description", resourceCulture);
            }
        }
        
        public static string UI_UserFeedback_Dissatisfied {
            get {
                return ResourceManager.GetString("UI_UserFeedback_Dissatisfied", resourceCulture);
            }
        }
        
        public static string UI_UserFeedback_Dissatisfied_Textbox_Description {
            get {
                return ResourceManager.GetString("UI_UserFeedback_Dissatisfied_Textbox_Description", resourceCulture);
            }
        }
        
        public static string UI_UserFeedback_Header {
            get {
                return ResourceManager.GetString("UI_UserFeedback_Header", resourceCulture);
            }
        }
        
        public static string UI_UserFeedback_Neutral_Textbox_Description {
            get {
                return ResourceManager.GetString("UI_UserFeedback_Neutral_Textbox_Description", resourceCulture);
            }
        }
        
        public static string UI_UserFeedback_Satisfied {
            get {
                return ResourceManager.GetString("UI_UserFeedback_Satisfied", resourceCulture);
            }
        }
        
        public static string UI_UserFeedback_Satisfied_Textbox_Description {
            get {
                return ResourceManager.GetString("UI_UserFeedback_Satisfied_Textbox_Description", resourceCulture);
            }
        }
        
        public static string UI_UserFeedback_TextBox {
            get {
                return ResourceManager.GetString("UI_UserFeedback_TextBox", resourceCulture);
            }
        }
        
        public static string oaiexception_missinglocalfile {
            get {
                return ResourceManager.GetString("oaiexception_missinglocalfile", resourceCulture);
            }
        }
        
        public static string oaiexception_missingtempfile {
            get {
                return ResourceManager.GetString("oaiexception_missingtempfile", resourceCulture);
            }
        }
    }
}
