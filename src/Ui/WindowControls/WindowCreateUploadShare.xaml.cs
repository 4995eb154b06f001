/*
 * Dialog that collects upload share settings through an embedded UserControlULShareSettings and,
 * on OK, adds the resulting share to the current Outlook item's text. The OK handler validates the
 * input, may adjust the share name depending on the server, and then calls the item container.
 * Failures wrapped in DracoonAddInException keep the dialog open. They are reported either beside
 * the upload target field or in a message box.
 */
using MELNORIX.Classes;
using MELNORIX.Classes.Exceptions;
using MELNORIX.Classes.OutlookHandling;
using MELNORIX.Classes.Utils;
using MELNORIX.Properties;
using MELNORIX.Ui.UserControls;
using Dracoon.Sdk.Error;
using Dracoon.Sdk.Filter;
using log4net;
using System;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace MELNORIX.Ui.WindowControls
{
    /// <summary>
    /// Interaktionslogik für WindowCreateUploadShare.xaml
    /// </summary>
    public partial class WindowCreateUploadShare : Window
    {
        private static readonly ILog LOG = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private UserControlULShareSettings ulShareSettings;
        private OutlookItemContainer currentOutlookItem;

        public WindowCreateUploadShare(OutlookItemContainer outlookItem)
        {
            InitializeComponent();
            currentOutlookItem = outlookItem;

            LoadContents(); 
        }
        private void LoadContents()
        {
            this.Title = string.Format("{0} - {1}", Globals.ThisAddIn.RegistrySettings.GetInstabrandSettings().ProductName.SettingValue, Strings.UI_Settings_ULShare_Title);
            this.Icon = ImageHandler.ConvertBitmapToBitmapImage(ImageHandler.LoadBrandingImage(ImageHandler.BrandingImageType.Squared, ImageHandler.WINDOW_ICON_SIZE, ImageHandler.WINDOW_ICON_SIZE));

            // The settings control is created only when the grid is empty, so a second call does
            // not add another one.
            if (Grid_Content.Children.Count == 0)
            {
                ulShareSettings = new UserControlULShareSettings(UserControlULShareSettings.UsageForULShareSettings.ManualSettings);
                Grid_Content.Children.Add(ulShareSettings);
            }
        }
        private void Button_OK_Click(object sender, EventArgs e)
        {
            try
            {
                this.Cursor = Cursors.Wait;

                // Invalid input returns with the dialog still open and the arrow cursor restored.
                if (!ulShareSettings.ValidateInput())
                {
                    this.Cursor = Cursors.Arrow;
                    return;
                }

                DracoonShareSetting daShareSettings = ulShareSettings.GetShareSettings();
                string shareName = ulShareSettings.selectedUploadTarget.Name;

                // When the version check returns false, the name gets a suffix: the number of
                // existing upload shares whose name contains the target name. For example, target
                // "Reports" with 2 matches becomes "Reports_2".
                if (!Util.CheckApiServerVersion(Globals.ThisAddIn.Api.GetServerVersion("GetServerVersionForUploadShare"), "4.10.0"))
                {                    
                    GetUploadSharesFilter filter = new GetUploadSharesFilter();
                    filter.AddNameFilter(GetUploadSharesFilter.Name.Contains(ulShareSettings.selectedUploadTarget.Name).Build());

                    var result = Globals.ThisAddIn.Api.GetUploadShares("CheckUploadShareName", default, default, filter);
                    shareName = $"{ulShareSettings.selectedUploadTarget.Name}_{result.Total}";
                }
                // Only reached when every earlier call succeeded; otherwise the catch below
                // returns before DialogResult is set.
                currentOutlookItem.AddDataspaceAttachmentShareToOutlookItemText(new DracoonConversionItemProperties(DracoonConversionItemProperties.ConversionType.ULShare, shareName, daShareSettings));

                this.Cursor = Cursors.Arrow;
            }
            catch (DracoonAddInException ex)
            {
                // Logging here covers causes other than SDK errors. SDK errors are logged below
                // only when they are API exceptions with a code outside the field-level ranges.
                if (ex.Cause != AddInExceptionCauses.DracoonSDKException)
                {
                    Config.LogException(LOG, ex.Message, ex);
                }

                this.Cursor = Cursors.Arrow;

                if (ex.Cause == AddInExceptionCauses.DracoonSDKException && ex.InnerException is DracoonApiException)
                {
                    var dracoonApiException = (DracoonApiException)ex.InnerException;

                    // These API codes are shown next to the upload target field instead of in a
                    // message box; other SDK API errors are logged and shown in a message box.
                    if((dracoonApiException.ErrorCode.Code >= 5100 && dracoonApiException.ErrorCode.Code <= 5103) || (dracoonApiException.ErrorCode.Code >= 4101 && dracoonApiException.ErrorCode.Code <= 4106))
                    {
                        ulShareSettings.SetUploadTargetErrorMessage(ex.LocalizedErrorMessage);
                    }
                    else
                    {
                        Config.LogException(LOG, ex.Message, ex);
                        Util.ShowMessageBox(ex.LocalizedErrorMessage, this.Title, MessageBoxImage.Error);
                    }
                }
                else
                {
                    // Reached for non-SDK causes, which were already logged above. It is also
                    // reached for SDK causes whose inner exception is not an API exception, and
                    // these are shown without logging.
                    Util.ShowMessageBox(ex.LocalizedErrorMessage, this.Title, MessageBoxImage.Error);
                }
                
                // Returning keeps the window open, so the settings can be changed and OK pressed
                // again.
                return;
            }

            try
            {
                // Throws if the window was not shown modally; the catch falls back to Close.
                DialogResult = true;
            }
            catch (Exception)
            {
                this.Close();
            }
        }
        private void Button_Cancel_Click(object sender, EventArgs e)
        {
            try
            {
                // Same fallback as OK: Close is used when DialogResult cannot be set.
                DialogResult = false;
            }
            catch (Exception)
            {
                this.Close();
            }
        }
    }
}
