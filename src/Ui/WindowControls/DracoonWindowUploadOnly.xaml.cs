/*
 * Upload-only dialog that hosts a settings control built from the selected files. On OK it
 * validates that control and stores the resulting share settings in settedSettings for the caller,
 * then closes with a true dialog result. Validation errors are logged and shown either at the
 * upload target field or in a message box, and the dialog stays open. Cancel closes with a false
 * result.
 */
using MELNORIX.Classes;
using MELNORIX.Classes.Exceptions;
using MELNORIX.Classes.OutlookHandling;
using MELNORIX.Properties;
using MELNORIX.Classes.Utils;
using MELNORIX.Ui.UserControls;
using Dracoon.Sdk.Error;
using log4net;
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace MELNORIX.Ui.WindowControls
{
    /// <summary>
    /// Interaction logic for WindowUploadOnly.xaml
    /// </summary>
    public partial class WindowUploadOnly : Window
    {
        private static readonly ILog LOG =
          LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Internal so the code that opened the dialog can read the control and the settings after
        /// it closes.
        /// </summary>
        internal UserControlULSettings ulSettings;
        /// <summary>
        /// Assigned only after validation succeeds, so it is meaningful only when the dialog result
        /// is true.
        /// </summary>
        internal DracoonShareSetting settedSettings;

        public WindowUploadOnly(ObservableCollection<UiModels.ShareInfoContainer> selectedFiles)
        {
            InitializeComponent();
            LoadContents(selectedFiles);
        }

        
        /// <summary>
        /// initialize contents
        /// </summary>
        private void LoadContents(ObservableCollection<UiModels.ShareInfoContainer> presetConversionItems)
        {
            this.Title = string.Format("{0} - {1}",
                Globals.ThisAddIn.RegistrySettings.GetInstabrandSettings().ProductName.SettingValue,
                MELNORIX.Properties.Strings.UI_Settings_ULOnly_Title);

            // Set window icon
            this.Icon = ImageHandler.ConvertBitmapToBitmapImage(ImageHandler.LoadBrandingImage(ImageHandler.BrandingImageType.Squared,
                ImageHandler.WINDOW_ICON_SIZE, ImageHandler.WINDOW_ICON_SIZE));

            // Adds the settings control only while the grid is empty, so a repeated call does not
            // stack a second control.
            if (Grid_Content.Children.Count == 0)
            {
                ulSettings = new UserControlULSettings(presetConversionItems);
                Grid_Content.Children.Add(ulSettings);
            }
        }

        #region EventHandler 

        /// <summary>
        /// handle click event "Button_OK"
        /// </summary>
        private void Button_OK_Click(object sender, EventArgs e)
        {
            try
            {
                // CheckValues throws DracoonAddInException for invalid input, so GetShareSettings
                // runs only on values that passed the check.
                ulSettings.CheckValues(true);

                settedSettings = ulSettings.GetShareSettings();
            }
            catch (DracoonAddInException ex)
            {
                Classes.Config.LogException(LOG, ex.Message, ex);
                // Restores the normal cursor before any error is shown.
                this.Cursor = Cursors.Arrow;

                if (ex.Cause == AddInExceptionCauses.UndefinedUploadTarget)
                {
                    ulSettings.SetUploadTargetErrorMessage(MELNORIX.Properties.Strings.AddInError_ULAccountNoNodeSelected);
                }
                else if (ex.Cause == AddInExceptionCauses.DracoonSDKException && ex.InnerException is DracoonApiException)
                {
                    // The type check in the condition guarantees this cast is not null. For
                    // example, code 4103 is shown at the target field, while code 4107 goes to a
                    // message box.
                    DracoonApiException dsEx = ex.InnerException as DracoonApiException;
                    // API errors in these two code ranges are also shown at the target field; any
                    // other API error is shown in a message box.
                    if ((dsEx.ErrorCode.Code >= 5100 && dsEx.ErrorCode.Code <= 5103) ||
                        (dsEx.ErrorCode.Code >= 4101 && dsEx.ErrorCode.Code <= 4106))
                    {
                        ulSettings.SetUploadTargetErrorMessage(ex.LocalizedErrorMessage);
                    }
                    else
                    {
                        Util.ShowMessageBox(ex.LocalizedErrorMessage, this.Title, MessageBoxImage.Error);
                    }
                }
                else
                {
                    Util.ShowMessageBox(ex.LocalizedErrorMessage, this.Title, MessageBoxImage.Error);
                }

                // Leaves the dialog open with settedSettings unchanged, so the user can correct
                // the input and press OK again.
                return;
            }
            
            try
            {
                // Setting DialogResult throws when the window was not opened with ShowDialog, and
                // then the window is simply closed instead.
                this.DialogResult = true;
            }
            catch (Exception)
            {
                this.Close();
            }
            
        }


        /// <summary>
        /// handle click event "Button_Cancel"
        /// </summary>
        private void Button_Cancel_Click(object sender, EventArgs e)
        {
            try
            {
                // Same fallback as on OK: a window not shown as a dialog rejects the DialogResult
                // assignment and is closed directly.
                this.DialogResult = false;
            }
            catch (Exception)
            {
                this.Close();
            }
        }

        #endregion

    }
}
