/*
 * Shows a dialog where the user enters a mobile number for each SMS recipient, above a list of the
 * attachments that need SMS delivery. The recipient list passed to the constructor is kept in
 * gridSmsRecipients, bound to the grid in LoadContents and read again in Button_OK_Clicked. On OK
 * every number is checked in grid order. Valid numbers go into ReturnSmsNumbers and may be written
 * back to the recipient's Exchange user, Outlook contact or a new contact. The first invalid
 * number shows an error and leaves the dialog open.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using MELNORIX.Classes;
using MELNORIX.Classes.Exceptions;
using MELNORIX.Classes.Utils;
using MELNORIX.Properties;
using MELNORIX.Ui.UiModels;

namespace MELNORIX.Ui.WindowControls
{
    public partial class WindowMobileNumber
    {
        /// <summary>
        /// The same list object the caller passed in and the grid's item source, so OK reads
        /// whatever values the grid's items hold.
        /// </summary>
        private List<SmsRecipient> gridSmsRecipients;
        private static readonly log4net.ILog LOG = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Null until OK is pressed, then one number per recipient in grid order; only complete
        /// when the dialog ends with true.
        /// </summary>
        public List<string> ReturnSmsNumbers { get; set; }

        public WindowMobileNumber(List<SmsRecipient> smsRecipientList, List<string> smsRequiredAttachments)
        {
            gridSmsRecipients = smsRecipientList;
            InitializeComponent();
            LoadContents(smsRequiredAttachments);
        }

        private void LoadContents(List<string> smsRequiredAttachments)
        {
            Title = Globals.ThisAddIn.RegistrySettings.GetInstabrandSettings().ProductName.SettingValue + " - " + Strings.UI_MobileInput_Title;
            Icon = ImageHandler.ConvertBitmapToBitmapImage(ImageHandler.LoadBrandingImage(
                ImageHandler.BrandingImageType.Squared, 
                ImageHandler.WINDOW_ICON_SIZE, 
                ImageHandler.WINDOW_ICON_SIZE));

            // Joins names with " \n" except after the last, e.g. ["a.pdf","b.doc"] gives "a.pdf
            // \nb.doc"; an empty list leaves the text block empty.
            string attachmentNames = "";
            for (int i = 0; i < smsRequiredAttachments.Count; i++)
            {
                if (i == smsRequiredAttachments.Count - 1)
                {
                    attachmentNames += smsRequiredAttachments[i];
                }
                else
                {
                    attachmentNames += smsRequiredAttachments[i] + " \n";
                }
            }
            TextBlock_Attachments.Text = attachmentNames;
            DataGrid_Contacts.ItemsSource = gridSmsRecipients;
        }

        /// <summary>
        /// Catches possible exceptions inside, not able to read - not able to write... so its a silent try 
        /// </summary>
        /// <param name="currentRecipient"></param>
        private void TryToSaveMobileNumber(SmsRecipient currentRecipient)
        {
            try
            {
                // Contacts are only written when the options say SaveToOutlook; any failure is
                // swallowed so sending is never blocked.
                if (Globals.ThisAddIn.RegistrySettings.GetGeneralOptions().MobileNumberHandling.SettingValue == Classes.OaiConfiguration.MobileNumberHandlingTypes.SaveToOutlook)
                {
                    SaveMobileNumberToOutlookContactsOrExchange(currentRecipient);
                }
            }
            catch (Exception)
            {
                //Fail just do not save
            }
        }

        private void SaveMobileNumberToOutlookContactsOrExchange(SmsRecipient currentRecipient)
        {

            // The Exchange user is tried first. If its update succeeds the method returns; if it
            // throws, the error is logged and the code falls through to the contact branches.
            var exchangeUser = currentRecipient.AssociatedAddressEntry.GetExchangeUser();
            var outlookContact = currentRecipient.AssociatedAddressEntry.GetContact();
            if (exchangeUser != null)
            {
                try
                {
                    //Save number to the exchange account
                    exchangeUser.MobileTelephoneNumber = currentRecipient.MobileNumber;
                    exchangeUser.Update(true, true);
                    return;
                }
                catch (Exception e)
                {
                    Config.LogException(LOG, "Can't save the mobile number to the exchange account", e);
                }
            }

            // Exceptions here are not caught locally and reach TryToSaveMobileNumber, which
            // discards them.
            if (outlookContact != null)
            {    //new entry type save the Mobilenumber into address list
                    outlookContact.MobileTelephoneNumber = currentRecipient.MobileNumber;
                    outlookContact.Save();
            }
            else
            {//only if its no contact and no exchange contact
                // Reached when the entry has no contact, either with no Exchange user or after the
                // Exchange update failed; a new contact holds only the email and number.
                var contact = (Microsoft.Office.Interop.Outlook.ContactItem)Globals.ThisAddIn.Application.CreateItem(Microsoft.Office.Interop.Outlook.OlItemType.olContactItem);
                contact.Email1Address = currentRecipient.Email;
                contact.MobileTelephoneNumber = currentRecipient.MobileNumber;
                contact.Save();
            }
        }

        /// <summary>
        /// Brings the dialog to the foreground when it opens.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            Activate();
        }

        private void Button_OK_Clicked(object sender, EventArgs e)
        {
            // A fresh list on each click, so a retry after an invalid number does not repeat
            // numbers from the earlier attempt.
            ReturnSmsNumbers = new List<string>();
            try
            {
                foreach (var rec in gridSmsRecipients)
                {
                    if (Util.IsValidPhoneNumber(rec.MobileNumber))
                    {
                        ReturnSmsNumbers.Add(rec.MobileNumber);
                        TryToSaveMobileNumber(rec);
                    }
                    else
                    {
                        // Stops the loop at the first invalid number; recipients before it have
                        // already been added and possibly saved to contacts.
                        throw new DracoonAddInException("User has not defined a mobile number for sms sending.", Strings.AddInError_SmsNumberMissingPleaseTypeIn, AddInExceptionCauses.Unknown);
                    }
                }
                try
                {
                    // WPF throws if DialogResult is set on a window not shown as a dialog; Close
                    // is the fallback then.
                    DialogResult = true;
                }
                catch (Exception)
                {
                    Close();
                }
            }
            catch (DracoonAddInException ex)
            {
                Config.LogException(LOG, ex.Message, ex);
                // The dialog stays open so the user can correct the number and press OK again.
                Util.ShowMessageBox(ex.LocalizedErrorMessage, Title, MessageBoxImage.Error);
            }
        }

    }
}
