/*
 * A dialog that asks for a server address, checks it against the server and then opens the OAuth
 * login. The constructor fills the combo box from the stored server list and the stored target
 * server. If changing the server is not allowed, it presses Next itself. Next either starts
 * validation or closes the dialog. The choice depends on serverValidationSuccessful and on whether
 * the button currently reads Cancel. Validation normalizes the text into a Uri, sets up the API
 * client and asks for the server version. ValidateServerUriCallback handles the answer: it shows
 * an error, or refreshes branding and runs the login, whose outcome becomes the DialogResult.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using log4net;
using MELNORIX.Classes;
using MELNORIX.Classes.Exceptions;
using MELNORIX.Classes.Utils;
using MELNORIX.Ui.UiUtils;

namespace MELNORIX.Ui.WindowControls
{
    /// <summary>
    /// Interaction logic for WindowServerInput.xaml
    /// </summary>
    public partial class WindowServerInput : Window
    {
        private static readonly ILog LOG = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Holds the stored target server if it parses, and is replaced by each validation. It is
        /// later handed to the branding client and the login window.
        /// </summary>
        public Uri currentSetDracoonServer;
        /// <summary>
        /// Set only when the callback receives a non-blank version, which makes the next Next click
        /// close the dialog. PrepareForServerInput clears it.
        /// </summary>
        bool serverValidationSuccessful;

        public string result = "";

        public WindowServerInput()
        {
            // Must run first, because LoadContents and SetBrandedElements both use named controls,
            // and LoadContents may already start validation.
            InitializeComponent();
            LoadContents();
            SetBrandedElements();
        }

        private void SetBrandedElements()
        {
            Title = string.Format("{0} - {1}",
                Globals.ThisAddIn.RegistrySettings.GetInstabrandSettings().ProductName.SettingValue, MELNORIX.Properties.Strings.UI_ServerInput_Title);
            Label_BrandingSubtext.Content = string.Format(Properties.Strings.UI_ServerInput_Label_BrandingSubtext, Globals.ThisAddIn.RegistrySettings.GetInstabrandSettings().ProductName.SettingValue);
            Icon = ImageHandler.ConvertBitmapToBitmapImage(ImageHandler.LoadBrandingImage(ImageHandler.BrandingImageType.Squared, ImageHandler.WINDOW_ICON_SIZE, ImageHandler.WINDOW_ICON_SIZE));
            Label_BrandingName.Content = Globals.ThisAddIn.RegistrySettings.GetInstabrandSettings().ProductName.SettingValue;
            // The image size comes from the Image element's layout Width and Height, cast to int.
            Image_BrandingIcon.Source = ImageHandler.ConvertBitmapToBitmapImage(ImageHandler.LoadBrandingImage(ImageHandler.BrandingImageType.Squared, (int)Image_BrandingIcon.Width, (int)Image_BrandingIcon.Height));
        }

        private void LoadContents()
        {
            //Fill server list
            foreach (var previouslyUsedServer in Globals.ThisAddIn.RegistrySettings.GetServerSettings().PreviouslyUsedTargetServers.SettingValue)
            {
                ComboBox_Server.Items.Add(previouslyUsedServer);
            }
            if (string.IsNullOrEmpty(Globals.ThisAddIn.RegistrySettings.GetServerSettings().TargetServer.SettingValue))
            {
                // With no stored target server, the first previously used server is preselected.
                ComboBox_Server.SelectedIndex = 0;
            }
            else
            {
                ComboBox_Server.Text = Globals.ThisAddIn.RegistrySettings.GetServerSettings().TargetServer.SettingValue;
            }

            try
            {
                // This check uses IsNullOrWhiteSpace while the one above uses IsNullOrEmpty. A
                // whitespace-only value is put into the text box but never parsed. An unparsable
                // value throws, is logged, and leaves the Uri unchanged.
                if (!string.IsNullOrWhiteSpace(Globals.ThisAddIn.RegistrySettings.GetServerSettings().TargetServer.SettingValue))
                {
                    currentSetDracoonServer = new Uri(Globals.ThisAddIn.RegistrySettings.GetServerSettings().TargetServer.SettingValue);
                }
            }
            catch (Exception e)
            {
                Config.LogException(LOG, e.Message, e);
            }
            // Resets the flag and button before the automatic click below, so that click takes the
            // validation branch.
            PrepareForServerInput();

            if (!Globals.ThisAddIn.RegistrySettings.GetServerSettings().TargetServer.IsChangeAllowed) {
                // Raising Click runs Button_Next_Click at once, still inside the constructor, and
                // validates the stored server without user input.
                Button_Next.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
            }
        }
        
        private void PrepareForServerInput()
        {
            serverValidationSuccessful = false;

            // Restoring the Next caption matters, because Button_Next_Click treats a Cancel
            // caption as a request to close.
            Button_Next.Content = Properties.Strings.UI_Button_Next;
            Button_Next.IsEnabled = true;
            Cursor = Cursors.Arrow;
        }

        //Validate server
        private void ValidateServer()
        {
            UiUtil.SetErrorInfo(TextBlock_ServerError, Border_ComboBoxServer, true, "");

            try
            {
                // A malformed entry raises UriFormatException here and stops before any API client
                // is created.
                currentSetDracoonServer = Util.CheckAndConvertUriIfNecessary(ComboBox_Server.Text);
                //Display server name after validating uri format so user gets a confirmation that tool converted the inserted server correctly
                ComboBox_Server.Text = currentSetDracoonServer.GetLeftPart(UriPartial.Authority);
            }
            catch (UriFormatException)
            {
                UiUtil.SetErrorInfo(TextBlock_ServerError, Border_ComboBoxServer, false, Properties.Strings.ApiError_InvalidServerAddress);
                return;
            }

            try
            {
                // The wait cursor is reset either in the catch below or in the callback.
                Cursor = Cursors.Wait;

                Globals.ThisAddIn.Api.InitDracoonApiClient(currentSetDracoonServer, null);

                Globals.ThisAddIn.Api.GetServerVersion(Globals.ThisAddIn.RegistrySettings.GetInstabrandSettings().ProductName.SettingValue, ValidateServerUriCallback);
                // Only reached if both calls above return without throwing. While the request is
                // pending, the caption switches to Cancel and a further click closes the dialog
                // instead of starting a second validation.
                Button_Next.Content = Properties.Strings.UI_Button_Cancel;
            }
            catch (DracoonAddInException e)
            {
                Cursor = Cursors.Arrow;

                // Exceptions caused by the SDK are not logged here, but every caught exception
                // still shows its localized message.
                if (e.Cause != AddInExceptionCauses.DracoonSDKException)
                {
                    Config.LogException(LOG, "Error on server input with uri: '" + ComboBox_Server.Text + "'", e);
                }
                UiUtil.SetErrorInfo(TextBlock_ServerError, Border_ComboBoxServer, false, e.LocalizedErrorMessage);
            }
        }

        private void Button_Next_Click(object sender, RoutedEventArgs e)
        {
            // Validates when not yet validated and not waiting on a request; otherwise, whether
            // validated or pending, it closes with false.
            if (!serverValidationSuccessful && (Button_Next.Content as string) != Properties.Strings.UI_Button_Cancel)
            {
                UiUtil.SetErrorInfo(TextBlock_ServerError, Border_ComboBoxServer, true, "");
                ValidateServer();
            }
            else
            {
                try
                {
                    // WPF only allows DialogResult on a window shown as a dialog and throws
                    // otherwise, so plain Close is the fallback.
                    DialogResult = false;
                }
                catch (Exception)
                {
                    Close();
                }
            }
        }

        private void OnKeyDown(object sender, KeyEventArgs e)
        {
            // Escape cancels the same way the Cancel path of Next does.
            if (e.Key == Key.Escape)
            {
                try
                {
                    DialogResult = false;
                }
                catch (Exception)
                {
                    Close();
                }
            }
        }

        private void ComboBox_Server_GotFocus(object sender, RoutedEventArgs e)
        {
            UiUtil.SetErrorInfo(TextBlock_ServerError, Border_ComboBoxServer, true, "");
        }

        private void ValidateServerUriCallback(object result)
        {
            // The window may already be closed when the answer arrives, so its controls are left
            // alone.
            if (!this.IsLoaded)
            {
                //window was closed before the asynchronous validation finished
                return;
            }

            Cursor = Cursors.Arrow;

            if (result is DracoonAddInException)
            {
                // Back to Next, so the next click retries validation instead of closing.
                Button_Next.Content = Properties.Strings.UI_Button_Next; //cancel should be disabled now

                DracoonAddInException dracoonAddInException = (DracoonAddInException)result;
                Config.LogException(LOG, dracoonAddInException.Message, dracoonAddInException.InnerException);

                UiUtil.SetErrorInfo(TextBlock_ServerError, Border_ComboBoxServer, false, dracoonAddInException.LocalizedErrorMessage);
                // Discards the client that ValidateServer initialized for the rejected server.
                Globals.ThisAddIn.Api.InvalidateDracoonApiClient();
            }
            else
            {
                string serverVersion = result as string;

                // A null, non-string or blank result does nothing beyond resetting the cursor. The
                // caption stays Cancel, so the next click closes the dialog.
                if (serverVersion != null && !string.IsNullOrWhiteSpace(serverVersion))
                {
                    serverValidationSuccessful = true;
                    try
                    {
                        //Branding initialization should start right after the successful server validation because it could take a while to process initialization
                        Globals.ThisAddIn.instabrandHandler.InitInstabrandApiClient(currentSetDracoonServer);

                        Globals.ThisAddIn.instabrandHandler.UpdateLocalBranding(false);
                        // Reapplies title, labels and icons with the branding just loaded.
                        SetBrandedElements();
                    }
                    catch (Exception e)
                    {
                        Config.LogException(LOG, "Error on instabrand updating after successful server validation on login.", e);
                    }

                    // A failed or cancelled login resets to input mode so the user can validate
                    // again. A successful one closes this dialog with true.
                    if (!Util.ShowOwnerModalDialog(new WindowOAuthLogin(currentSetDracoonServer, serverVersion)))
                    {
                        PrepareForServerInput();
                    }
                    else
                    {
                        try
                        {
                            DialogResult = true;
                        }
                        catch (Exception)
                        {
                            Close();
                        }
                    }
                }
            }
        }
    }
}
