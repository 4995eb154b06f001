/*
 * Shows each recipient who needs an SMS number in a grid, lets the user fill in missing mobile
 * numbers, and hands the numbers back to the caller. The constructor sets the UI culture from the
 * add-in language and builds the grid rows from the passed address entries. It also lists the
 * required attachments. On save, every row must have a number. The numbers are collected in grid
 * order into ReturnSmsNumbers and, if a registry option asks for it, written back to the Exchange
 * user or an Outlook contact. The save step finds each entry again by using a row's Email as a key
 * into the same dictionary.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using MELNORIX.Classes.Exceptions;
using System.Windows;
using MELNORIX.Classes.UtilClasses;
using Microsoft.Office.Interop.Outlook;
using MELNORIX.Ui.UiModels;

namespace MELNORIX.Ui
{
    public partial class SmsNumberInput : Window
    {
        /// <summary>
        /// The values supply the grid rows. On save, each row's Email must be a key here, or the
        /// lookup throws KeyNotFoundException, which the save handler does not catch.
        /// </summary>
        private Dictionary<string, AddressEntry> mobileNumberRecipientsDict;
        /// <summary>
        /// These rows are the grid's ItemsSource, and the save handler reads MobileNumber from
        /// these same objects, so it sees whatever the grid wrote into them.
        /// </summary>
        private List<SmsRecipient> gridSmsRecipients;
        /// <summary>
        /// Stays null until Save is clicked. Each click replaces it with a new list, and a failed
        /// click leaves it holding only the numbers of the rows before the first empty one.
        /// </summary>
        public List<string> ReturnSmsNumbers { get; set; }

        public SmsNumberInput(Dictionary<string, AddressEntry> mobileNumberRecipientsDict, List<string> smsRequiredAttachments)
        {
            // The culture is switched before InitializeComponent so the window's localized
            // resources load in the add-in language. The id is passed to CultureInfo as a numeric
            // culture identifier.
            int lang = Globals.ThisAddIn.GetLanguageId();
            Thread.CurrentThread.CurrentUICulture = new System.Globalization.CultureInfo(lang);

            this.mobileNumberRecipientsDict = mobileNumberRecipientsDict;
            InitializeComponent();
            // This must run after InitializeComponent because it writes to txt_attachments and
            // grid_contacts.
            SetPredefinitions(smsRequiredAttachments);
        }

        /// <summary>
        /// Builds one row per dictionary value. An entry whose Type is "EX" (any casing) uses the
        /// Exchange user's primary SMTP address and mobile number, and falls back to the entry's
        /// own Address only when no Exchange user is returned. Other entries use their Address and
        /// the linked contact's mobile number. A missing number is stored as "" rather than null,
        /// because the save handler tests it with Length.
        /// </summary>
        private void SetPredefinitions(List<string> smsRequiredAttachments)
        {
            this.gridSmsRecipients = new List<SmsRecipient>();

            foreach (AddressEntry recipient in this.mobileNumberRecipientsDict.Values)
            {
                if(recipient.Type.ToUpper() == "EX")
                {
                    ExchangeUser exchangeUser = recipient.GetExchangeUser();
                    if(exchangeUser == null)
                    {
                        this.gridSmsRecipients.Add(new SmsRecipient
                        {
                            Email = recipient.Address,
                            MobileNumber = ""
                        });
                    }
                    else if(string.IsNullOrEmpty(exchangeUser.MobileTelephoneNumber))
                    {
                        this.gridSmsRecipients.Add(new SmsRecipient
                        {
                            Email = exchangeUser.PrimarySmtpAddress,
                            MobileNumber = ""
                        });
                    }
                    else
                    {
                        this.gridSmsRecipients.Add(new SmsRecipient
                        {
                            Email = exchangeUser.PrimarySmtpAddress,
                            MobileNumber = exchangeUser.MobileTelephoneNumber
                        });
                    }
                }
                else
                {
                    ContactItem contact = recipient.GetContact();
                    if (contact == null || string.IsNullOrEmpty(contact.MobileTelephoneNumber))
                    {
                        this.gridSmsRecipients.Add(new SmsRecipient
                        {
                            Email = recipient.Address,
                            MobileNumber = ""
                        });
                    } else
                    {
                        this.gridSmsRecipients.Add(new SmsRecipient
                        {
                            Email = recipient.Address,
                            MobileNumber = contact.MobileTelephoneNumber
                        });
                    }
                }
            }

            // Joins the names with " \n" between them and nothing after the last one. For example,
            // ["a.pdf", "b.doc"] becomes "a.pdf \nb.doc", and an empty list leaves "".
            string attachments = "";
            for (int i = 0; i < smsRequiredAttachments.Count; i++)
            {
                if (i == smsRequiredAttachments.Count - 1)
                {
                    attachments += smsRequiredAttachments[i];
                }
                else
                {
                    attachments += smsRequiredAttachments[i] + " \n";
                }
            }
            this.txt_attachments.Text = attachments;
            this.grid_contacts.ItemsSource = this.gridSmsRecipients;
        }

        /// <summary>
        /// Any error from reading the options or from writing the number is swallowed, so a failed
        /// write never stops the dialog from closing.
        /// </summary>
        private void TryToSaveMobileNumber(AddressEntry currentAddressEntry, string smsNumber)
        {
            //try saving the mobile number if option is set in outlook addIn options
            try
            {
                if (Globals.ThisAddIn.RegistrySettings.GetGeneralOptions().MobileNumberHandling.SettingValue == (int)MobileNumberHandlingOptions.SaveToOutlookContacts)
                {
                    this.SaveMobileNumberToOutlookContacts(currentAddressEntry, smsNumber);
                }
            }
            catch (System.Exception)
            {
                //ignore
            }
        }

        /// <summary>
        /// The number is written to the first target found. An Exchange user is changed and
        /// committed with Update. Otherwise the linked contact gets the number and is saved. If
        /// there is no linked contact, a new contact holding the entry's address as Email1Address
        /// is created.
        /// </summary>
        private void SaveMobileNumberToOutlookContacts(AddressEntry currentAddressEntry, string smsNumber)
        {
            ExchangeUser ExUser = currentAddressEntry.GetExchangeUser();
            if (ExUser != null)
            {
                //AddressEntry is exchange user -> update mobile number of exchange user
                ExUser.MobileTelephoneNumber = smsNumber;
                ExUser.Update(true, true);
            }
            else
            {
                ContactItem mailAddressContact = currentAddressEntry.GetContact();
                if (mailAddressContact != null)
                {
                    //save mobile number to outlook contact
                    mailAddressContact.MobileTelephoneNumber = smsNumber;
                    mailAddressContact.Save();
                }
                else
                {
                    //create new contact for mailaddress entry to save mobilenumber
                    ContactItem contact = (ContactItem)Globals.ThisAddIn.Application.CreateItem(OlItemType.olContactItem);
                    contact.Email1Address = currentAddressEntry.Address;
                    contact.MobileTelephoneNumber = smsNumber;
                    contact.Save();
                }
            }
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            this.Activate();
        }

        /// <summary>
        /// Only btn_save is handled here, and any other sender does nothing. The loop stops at the
        /// first row with an empty number and shows an error, and the dialog stays open. By then
        /// the rows before it have already been added to ReturnSmsNumbers and may already have been
        /// saved to contacts.
        /// </summary>
        private void ButtonClicked(object sender, EventArgs e)
        {

            if (sender == this.btn_save)
            {
                this.ReturnSmsNumbers = new List<string>();

                try
                {
                    foreach (SmsRecipient smsRecipient in this.gridSmsRecipients)
                    {
                        if (smsRecipient.MobileNumber.Length > 0)
                        {
                            this.ReturnSmsNumbers.Add(smsRecipient.MobileNumber);
                            this.TryToSaveMobileNumber(this.mobileNumberRecipientsDict[smsRecipient.Email], smsRecipient.MobileNumber);
                        }
                        else
                        {
                            throw new MissingSmsRecipient("");
                        }
                    }
                    this.DialogResult = true;
                    this.Close();
                }
                catch (MissingSmsRecipient)
                {
                    Utils.ShowErrorTaskDialog(Properties.Strings.info_error_missingsmsnumber, "", MessageBoxImage.Hand);
                }
            }
        }
    }
}
