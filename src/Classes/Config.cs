/*
 * Holds the add-in's fixed values: opaque colours, local folders under one folder in the user's
 * local application data, server paths and names, and feedback settings. It also holds the logging
 * helpers and the system-information text. GetLoggingLevel and ReadSystemInformations read the
 * registry settings through Globals.ThisAddIn, so they can run only once the add-in object exists.
 * The information text also shows the API's current connection status.
 */
using log4net;
using log4net.Core;
using MELNORIX.Classes.Communication;
using MELNORIX.Classes.OaiConfiguration;
using MELNORIX.Classes.Utils;
using System;
using System.Drawing;
using System.IO;
using System.Text;

namespace MELNORIX.Classes
{
    /// <summary>
    /// The add-in's constants: colours, paths, names on the server, keys and addresses, and the
    /// logging helpers.
    /// </summary>
    internal static class Config
    {
        #region colours
        /// <summary>
        /// Alpha is 255 in each colour. ImageHandler uses COLOR_DARK_GREY as the fill of the
        /// default avatar and file icons.
        /// </summary>
        internal static readonly Color COLOR_DARK_GREY = Color.FromArgb(255, 47, 47, 47);
        internal static readonly Color COLOR_LIGHT_GREY = Color.FromArgb(255, 160, 160, 160);
        internal static readonly Color COLOR_GREEN = Color.FromArgb(255, 40, 160, 70);
        internal static readonly Color COLOR_RED = Color.FromArgb(255, 200, 40, 40);
        internal static readonly Color COLOR_BLUE = Color.FromArgb(255, 0, 110, 190);
        #endregion

        #region paths
        /// <summary>
        /// Local (non-roaming) application data. The folders below are built from it once, when the
        /// class is first used.
        /// </summary>
        private static readonly string APPDATA_PATH = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "MELNORIX");
        internal static readonly string INSTABRAND_PATH = Path.Combine(APPDATA_PATH, "Branding");
        internal static readonly string AVATAR_PATH = Path.Combine(APPDATA_PATH, "Avatar");
        /// <summary>
        /// The cached avatar's file name inside AVATAR_PATH. ImageHandler treats the file as
        /// current only while the avatar id stored in the user settings matches the server's.
        /// </summary>
        internal const string AVATAR_USER_FILE = "avatar.png";
        /// <summary>
        /// Private; other classes reach it through GetLoggingFilePath.
        /// </summary>
        private static readonly string LOGGING_FILE_PATH = Path.Combine(APPDATA_PATH, "Logs", "MELNORIX.log");
        #endregion

        #region server
        /// <summary>
        /// Address prefix of a link placeholder. Its only "_" is its last character: the item id
        /// follows it and ends at the first space.
        /// </summary>
        internal const string MAILTEXTELEMENT_IDENTIFIER = "melnorix-placeholder:item_";
        internal const string API_DLSHARE_PATH = "/public/download-shares/";
        internal const string API_ULSHARE_PATH = "/public/upload-shares/";
        internal const string HOMEROOM_OAI_ROOT_NAME = "Outlook";
        internal const string HOMEROOM_DLSHARE_NAME = "Shared attachments";
        internal const string HOMEROOM_ULULSHARE_NAME = "Received files";
        internal const string OAUTH_CLIENT_ID = "melnorix-outlook";
        internal const string OAUTH_CLIENT_SECRET = "melnorix-outlook-secret";
        #endregion

        #region feedback
        /// <summary>Days until the user is asked for feedback again, and before the first time.</summary>
        internal const int USER_FEEDBACK_PERIOD = 90;
        /// <summary>
        /// Counted in days, like USER_FEEDBACK_PERIOD.
        /// </summary>
        internal const int USER_FEEDBACK_INITIAL_DELAY = 14;
        /// <summary>
        /// The name of the user-profile attribute holding the Unix time stamp from which feedback
        /// is due. ThisAddIn compares it with the current time stamp.
        /// </summary>
        internal const string USER_PROFILE_ATTRIBUTE_FEEDBACK = "melnorix_feedback_timestamp";
        /// <summary>The feedback service's address; the environment variable MELNORIX_FEEDBACK_URI points it elsewhere.</summary>
        internal static string USERSNAP_URI = Environment.GetEnvironmentVariable("MELNORIX_FEEDBACK_URI") ?? "https://feedback.melnorix.example/api";
        internal const string USERSNAP_APIKEY = "melnorix-nps";
        internal const string USERFEEDBACK_APIKEY = "melnorix-feedback";
        internal const string USER_ANALYTIC_SALT = "melnorix";
        #endregion

        #region links
        internal const string DRACOON_HOMEPAGE = "https://melnorix.example/";
        internal const string DRACOON_IMPRINT = "https://melnorix.example/imprint";
        internal const string DRACOON_DATA_PROTECTION_INFORMATION = "https://melnorix.example/privacy";
        #endregion

        #region logging
        /// <summary>
        /// Logs at error level and hands the exception to log4net together with the message.
        /// </summary>
        internal static void LogException(ILog log, string message, Exception exception)
        {
            log.Error(message, exception);
        }

        /// <summary>
        /// Debug when the general option is Debug, Info for any other value. SetUpLogging reads it
        /// once, at start-up.
        /// </summary>
        internal static Level GetLoggingLevel()
        {
            return Globals.ThisAddIn.RegistrySettings.GetGeneralOptions().LogLevel.SettingValue == LogLevelTypes.Debug ? Level.Debug : Level.Info;
        }

        internal static string GetLoggingFilePath()
        {
            return LOGGING_FILE_PATH;
        }
        #endregion

        /// <summary>
        /// Text for the settings' system information; the extended form adds the local paths.
        /// </summary>
        internal static string ReadSystemInformations(bool extended)
        {
            // The basic text has seven lines, each ended by AppendLine; the extended form adds
            // three more. The connection status is appended as its enum name.
            var info = new StringBuilder();
            info.AppendLine("Add-in version: " + Util.GetProductVersion());
            info.AppendLine("Operating system: " + Environment.OSVersion);
            info.AppendLine(".NET runtime: " + Environment.Version);
            info.AppendLine("Language: " + Globals.ThisAddIn.GetLanguageId());
            info.AppendLine("Server: " + Globals.ThisAddIn.RegistrySettings.GetServerSettings().TargetServer.SettingValue);
            info.AppendLine("Server version: " + Globals.ThisAddIn.RegistrySettings.GetServerSettings().TargetServerVersion.SettingValue);
            info.AppendLine("Connection: " + ApiCallHandler.connectionStatus);
            if (extended)
            {
                info.AppendLine("User: " + Globals.ThisAddIn.RegistrySettings.GetUserRegistrySettings().UserLoginName.SettingValue);
                info.AppendLine("Log file: " + LOGGING_FILE_PATH);
                info.AppendLine("Branding: " + INSTABRAND_PATH);
            }
            return info.ToString();
        }
    }
}
