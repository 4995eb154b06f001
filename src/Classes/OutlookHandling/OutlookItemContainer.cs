using Dracoon.Sdk.Error;
using log4net;
using Microsoft.Office.Interop.Outlook;
using Microsoft.Office.Interop.Word;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Text;
using System.Runtime.InteropServices;
using System.IO;
using System.Windows;
using com.google.i18n.phonenumbers;
using MELNORIX.Ui.UiModels;
using MELNORIX.Classes.Utils;
using MELNORIX.Classes.Exceptions;
using MELNORIX.Ui.WindowControls;
using Microsoft.Office.Core;
using Newtonsoft.Json.Linq;
using SW = System.Windows;
using System.Diagnostics;
using System.Reflection;
using System.Linq;
using MELNORIX.Classes.OaiConfiguration;
using Exception = System.Exception;

namespace MELNORIX.Classes.OutlookHandling
{
    public class OutlookItemContainer
    {
        #region logger

        private static readonly ILog LOG = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        #endregion

        #region constants

        private static readonly string PROPERTIES_ID_TAG = "http://schemas.microsoft.com/mapi/string/{00020329-0000-0000-C000-000000000046}/dracoon_item_ids";
        private static readonly string PROPERTIES_ITEM_TAG = "http://schemas.microsoft.com/mapi/string/{00020329-0000-0000-C000-000000000046}/dracoon_item_";

        // http://schemas.microsoft.com/mapi/proptag/0x39FE001E - Ein-PR_EMAIL_ADDRESS von der SMTP-Ebene
        private static readonly string PR_SMTP_ADDRESS = @"http://schemas.microsoft.com/mapi/proptag/0x39FE001E";

        #endregion

        #region inits

        // outlook type 1
        private MailItem mailItem = null;
        // outlook type 2
        private AppointmentItem appointmentItem = null;
        // outlook type 3
        private MeetingItem meetingItem = null;
        // word document for editing hyperlink
        internal Microsoft.Office.Interop.Word.Document associatedWordDocument = null;

        private bool _containsEncryptedULItems = false;
        private bool _containsEncryptedShareItems = false;

        #endregion

        #region containers

        // conversion items which are only uploaded
        private readonly List<DracoonConversionItemProperties> validULOnlyItems = new List<DracoonConversionItemProperties>();
        // upload share items
        private readonly List<DracoonConversionItemProperties> validULShareItems = new List<DracoonConversionItemProperties>();
        // conversion item which needs upload
        private readonly List<DracoonConversionItemProperties> validDLShareWithUploadItems = new List<DracoonConversionItemProperties>();
        // conversion item which needs no upload
        private readonly List<DracoonConversionItemProperties> validDLShareItems = new List<DracoonConversionItemProperties>();

        #endregion

        #region initialisation

        public OutlookItemContainer(dynamic outlookItem)
        {
            SelectOutlookItem(outlookItem);
        }

        public OutlookItemContainer(IRibbonControl ribbonContext)
        {
            try
            {
                dynamic outlookItem = null;

                Inspector inspector = ribbonContext.Context as Inspector;
                if (inspector != null)
                {
                    LOG.Debug("Ribbon " + ribbonContext.Id + " is a inspector context.");

                    outlookItem = inspector.CurrentItem;
                }
                else
                {
                    Explorer explorer = ribbonContext.Context as Explorer;
                    if (explorer != null)
                    {
                        try
                        {
                            // ActiveInlineResponse is read through late binding, so a missing
                            // member ends in the catch and the selection is used instead.
                            outlookItem = explorer.GetType().InvokeMember("ActiveInlineResponse", BindingFlags.Instance | BindingFlags.Public | BindingFlags.GetProperty, null, explorer, null);
                        }
                        catch (Exception ex)
                        {
                            Config.LogException(LOG, "Error selecting ActiveInlineResponse in OutlookItemContainer for Ribbon " + ribbonContext.Id, ex);
                        }

                        // Without an inline response, the first selected item is used. Outlook
                        // collections are 1-based. An empty selection leaves the item null, and
                        // then no field is set.
                        if ((outlookItem is null) && (!explorer.Selection.Count.Equals(0)))
                        {
                            LOG.Debug("Ribbon " + ribbonContext.Id + " is a read only explorer context.");

                            // Only the first item of a multi-selection is used.
                            outlookItem = explorer.Selection[1];
                        }
                        else
                        {
                            if (!(outlookItem is null))
                            {
                                LOG.Debug("Ribbon " + ribbonContext.Id + " is a inline response explorer context.");
                            }
                        }
                    }
                }
                SelectOutlookItem(outlookItem);
            }
            catch (Exception ex)
            {
                Config.LogException(LOG, "Error instantiating OutlookItemContainer for Ribbon " + ribbonContext.Id, ex);
            }
        }
        #endregion

        /// <summary>
        /// Private methode which selects the outlook item.
        /// </summary>
        /// <param name="item">The outlook item (mail, appointment or meeting).</param>
        private void SelectOutlookItem(dynamic item)
        {
            // Any other item type leaves all three fields null. IsOnlyReadMode then reports true,
            // and the accessors and getters return null.
            if (item is MailItem)
            {
                mailItem = item as MailItem;

                LOG.Debug("Selecting an Outlook.MailItem.");
            }
            else if (item is AppointmentItem)
            {
                appointmentItem = item as AppointmentItem;

                LOG.Debug("Selecting an Outlook.AppointmentItem.");
            }
            else if (item is MeetingItem)
            {
                meetingItem = item as MeetingItem;

                LOG.Debug("Selecting an Outlook.MeetingItem.");
            }
        }

        /// <summary>
        /// Save functionality for VSTO Inspector-Items. Exceptions on save are logged.
        /// </summary>
        public void SaveItem()
        {
            try
            {
                // With Exchange cached mode, mail items are not saved here. Appointments and
                // meetings are always saved. Only the first non-null item field is considered.
                if (mailItem != null && !Globals.ThisAddIn.HasExchangeCacheEnabled())
                {
                    mailItem.Save();
                }
                else if (appointmentItem != null)
                {
                    appointmentItem.Save();
                }
                else if (meetingItem != null)
                {
                    meetingItem.Save();
                }
            }
            catch (Exception ex)
            {
                Config.LogException(LOG, "Failed to save the VSTO item.", ex);
            }
        }

        /// <summary>
        /// Create a random identifier.
        /// </summary>
        /// <returns>Returns a random id</returns>
        private string GenerateRandomHexIdentifier()
        {
            // Convert int to string ToString("X")
            return (new Random().Next()).ToString("X");
        }

        #region property callbacks

        /// <summary>
        /// Private information getter of current correct/valid word elements.
        /// Use: With this methode the changes for saving the item will be written into the PropertyAccessor.
        /// </summary>
        /// <returns>Return current outlook item as Outlook.PropertyAccessor</returns>
        private PropertyAccessor GetPropertyAccessor()
        {
            if (mailItem != null)
            {
                return mailItem.PropertyAccessor;
            }
            else if (appointmentItem != null)
            {
                return appointmentItem.PropertyAccessor;
            }
            else if (meetingItem != null)
            {
                return meetingItem.PropertyAccessor;
            }
            return null;
        }

        /// <summary>
        /// Getter for recovering and deserialization of all 'DracoonConversionItemProperties' from the outlook item.
        /// </summary>
        /// <returns>Returns all properties of the 'DracoonConversionItemProperties' as a list.</returns>
        public List<DracoonConversionItemProperties> GetAllItemProperties()
        {
            List<DracoonConversionItemProperties> properties = new List<DracoonConversionItemProperties>();
            PropertyAccessor propertyAccessor = GetPropertyAccessor();
            if (propertyAccessor != null)
            {
                foreach (var id in GetItemPropertyIds())
                {
                    try
                    {
                        // One JSON property is stored per item, named by the tag prefix plus its
                        // id. An id with no matching or no parsable property is logged at debug
                        // level and skipped, so a corrupt entry does not stop the others from
                        // loading.
                        DracoonConversionItemProperties newRecovery = JsonConvert.DeserializeObject<DracoonConversionItemProperties>(propertyAccessor.GetProperty(PROPERTIES_ITEM_TAG + id.ToString()));
                        properties.Add(newRecovery);
                    }
                    catch (Exception ex)
                    {
                        LOG.Debug("Failed to load property for id " + id + "!", ex);
                    }
                }
                // Each accessor from GetPropertyAccessor is released by the method that obtained
                // it. Helpers such as GetItemPropertyIds get and release their own, so calls can
                // nest.
                Marshal.ReleaseComObject(propertyAccessor);
            }
            return properties;
        }

        /// <summary>
        /// Getter for recovering and deserialization of all 'DracoonConversionItemProperties' from the outlook item.
        /// </summary>
        /// <returns>Returns all ids of the 'DracoonConversionItemProperties' as a list.</returns>
        public List<string> GetItemPropertyIds()
        {
            List<string> ids = new List<string>();

            PropertyAccessor propertyAccessor = GetPropertyAccessor();
            if (propertyAccessor != null)
            {
                try
                {
                    // If the id property is missing or unreadable, the empty list created above is
                    // returned. If the stored JSON is the literal null, this returns null instead.
                    ids = JsonConvert.DeserializeObject<List<string>>(propertyAccessor.GetProperty(PROPERTIES_ID_TAG));
                }
                catch (Exception ex)
                {
                    LOG.Debug("Failed to LOAD property ids!", ex);
                }
                finally
                {
                    Marshal.ReleaseComObject(propertyAccessor);
                }
            }

            return ids;
        }

        /// <summary>
        /// Internal function for saving a set of item ids.
        /// </summary>
        /// <param name="ids">A list of ids which should be inserted in the outlook item.</param>
        private void SaveItemPropertyIds(List<string> ids)
        {
            PropertyAccessor propertyAccessor = GetPropertyAccessor();
            if (propertyAccessor != null)
            {
                try
                {
                    var serialized = JsonConvert.SerializeObject(ids);

                    // Remove the old ids before they are saved again.
                    DeleteItemPropertyIds();

                    propertyAccessor.SetProperty(PROPERTIES_ID_TAG, serialized);
                }
                catch (Exception ex)
                {
                    Config.LogException(LOG, "Failed to SAVE property ids for tag " + PROPERTIES_ID_TAG + "!", ex);
                }
                finally
                {
                    Marshal.ReleaseComObject(propertyAccessor);
                }
            }
        }

        /// <summary>
        /// Removes all item ids properties in the current item.
        /// </summary>
        private void DeleteItemPropertyIds()
        {
            PropertyAccessor propertyAccessor = GetPropertyAccessor();
            if (propertyAccessor != null)
            {
                try
                {
                    propertyAccessor.DeleteProperty(PROPERTIES_ID_TAG);
                }
                catch (Exception ex)
                {
                    LOG.Debug("Failed to DELETE property ids for tag " + PROPERTIES_ID_TAG + "!", ex);
                }
                finally
                {
                    Marshal.ReleaseComObject(propertyAccessor);
                }
            }
        }

        /// <summary>
        /// Function for getting the item ids which are currently attached to the mail body. (Hyperlink model)
        /// </summary>
        /// <returns>Return all identifiers which are found in the mail text (Word.HyperLink).</returns>
        public List<string> GetIdentifierListOnHyperlinks()
        {
            List<string> indentifierList = new List<string>();

            foreach (Hyperlink link in associatedWordDocument.Hyperlinks)
            {
                string address = link.Address;
                if (address.StartsWith(Config.MAILTEXTELEMENT_IDENTIFIER))
                {
                    // The id is the text between the first "_" and the first space after it. For
                    // the address "X_1A2B info", this gives "1A2B". Any address whose tail has no
                    // space makes Remove throw, and the exception goes to the caller.
                    string identifier = address.Substring(address.IndexOf("_") + 1);
                    identifier = identifier.Remove(identifier.IndexOf(" "));
                    indentifierList.Add(identifier);
                }
            }
            return indentifierList;
        }

        /// <summary>
        /// Saveing function for a new conversion item in the outlook item.
        /// </summary>
        /// <param name="newProperty">The conversion item which should be inserted.</param>
        public void AddItemProperty(DracoonConversionItemProperties newProperty)
        {
            PropertyAccessor propertyAccessor = GetPropertyAccessor();
            if (propertyAccessor != null)
            {
                try
                {
                    var serialized = JsonConvert.SerializeObject(newProperty);

                    List<string> ids = null;
                    // With formatted links, the id list is rebuilt from the hyperlinks that are
                    // still in the body. Ids whose link the user deleted are dropped from the
                    // stored list here. Their per-item properties stay until
                    // SelectValidConversionItems removes them.
                    if (CanUseFormattedSharedLinks())
                    {
                        ids = GetIdentifierListOnHyperlinks();
                    }
                    else
                    {
                        ids = GetItemPropertyIds();
                    }

                    if (!ids.Contains(newProperty.Identifier))
                    {
                        ids.Add(newProperty.Identifier);
                    }
                    // The id list is written before the item property. If the second SetProperty
                    // fails, the list names an id whose item property GetAllItemProperties cannot
                    // load; it logs and skips that id.
                    SaveItemPropertyIds(ids);

                    propertyAccessor.SetProperty(PROPERTIES_ITEM_TAG + newProperty.Identifier, serialized);


                }
                catch (Exception ex)
                {
                    Config.LogException(LOG, "Failed to add new property for item " + newProperty.DisplayName + "!", ex);
                }
                finally
                {
                    Marshal.ReleaseComObject(propertyAccessor);
                }
            }
        }

        /// <summary>
        /// Function which removes a saved conversion item from the outlook item.
        /// </summary>
        /// <param name="removeProperty">The conversion item which should be removed from the item.</param>
        public void RemoveItemProperty(DracoonConversionItemProperties removeProperty)
        {
            PropertyAccessor propertyAccessor = GetPropertyAccessor();
            if (propertyAccessor != null)
            {
                // The id list is read before the item property is deleted. The list is then saved
                // without this id. Both steps ignore failures, so removal is best effort.
                List<string> ids = GetItemPropertyIds();
                ids.Remove(removeProperty.Identifier);

                try
                {
                    propertyAccessor.DeleteProperty(PROPERTIES_ITEM_TAG + removeProperty.Identifier);
                }
                catch (Exception)
                {
                }

                try
                {
                    SaveItemPropertyIds(ids);
                }
                catch (Exception)
                {
                }
            }
        }

        #endregion

        #region container functions
        /// <summary>
        /// Helper for internal organization of the found conversion items for
        /// easier access by the program.
        /// </summary>
        /// <param name="newItem">The new conversion item found on the mail body.</param>
        internal void AddConversionItem(DracoonConversionItemProperties newItem)
        {
            switch (newItem.Type)
            {
                case DracoonConversionItemProperties.ConversionType.DLShare:
                    this.validDLShareItems.Add(newItem);

                    if (newItem.ShareSettings != null && newItem.ShareSettings.NodeIsEncrypted)
                    {
                        this._containsEncryptedShareItems = true;
                    }
                    break;

                case DracoonConversionItemProperties.ConversionType.DLShareWithUpload:
                    validDLShareWithUploadItems.Add(newItem);

                    // Encryption flags for upload shares are set only when settings are not asked
                    // each time. With AskAlways, the encryption is not known until the dialog in
                    // UpdateDLShareItems.
                    if (Globals.ThisAddIn.RegistrySettings.GetDLShareSettings().SettingsSetBehavior.SettingValue != ShareSettingsSetTypes.AskAlways)
                    {
                        if (newItem.ShareSettings == null)
                        {

                            // With no settings of its own, the item uses the configured upload
                            // target's encryption flag.
                            if (Globals.ThisAddIn.RegistrySettings.GetDLShareSettings().CurrentUploadTargetIsEncrypted.SettingValue)
                            {
                                this._containsEncryptedULItems = true;
                                this._containsEncryptedShareItems = true;
                            }
                        }
                        else
                        {
                            if (newItem.ShareSettings.NodeIsEncrypted)
                            {
                                this._containsEncryptedULItems = true;
                                this._containsEncryptedShareItems = true;
                            }
                        }
                    }
                    break;

                case DracoonConversionItemProperties.ConversionType.ULOnly:
                    validULOnlyItems.Add(newItem);

                    if (newItem.ShareSettings == null)
                    {
                        if (Globals.ThisAddIn.RegistrySettings.GetULSettings().CurrentUploadTargetIsEncrypted.SettingValue)
                        {
                            this._containsEncryptedULItems = true;
                        }
                    }
                    else
                    {
                        if (newItem.ShareSettings.NodeIsEncrypted)
                        {
                            this._containsEncryptedULItems = true;
                        }
                    }
                    break;

                case DracoonConversionItemProperties.ConversionType.ULShare:
                    validULShareItems.Add(newItem);
                    break;

                // Mail body crypto is treated as an encrypted upload share. It shares the
                // DLShareWithUpload list and later receives the same settings.
                case DracoonConversionItemProperties.ConversionType.MailBodyCrypto:
                    validDLShareWithUploadItems.Add(newItem);
                    this._containsEncryptedShareItems = true;
                    this._containsEncryptedULItems = true;
                    break;
            }
        }

        /// <summary>
        /// This function generates a list of dracoon conversion items which are mixed together.
        /// This function is used when the sms password method is select to mix all types and use the same password.
        /// </summary>
        /// <returns>List of: DracoonConversionItemProperties</returns>
        private List<DracoonConversionItemProperties> GenerateAllTypeConversionItems()
        {
            // The order is ULOnly, ULShare, DLShareWithUpload, then DLShare. It is the order
            // passed to the process window.
            List<DracoonConversionItemProperties> allConversionItems = new List<DracoonConversionItemProperties>();
            allConversionItems.AddRange(this.validULOnlyItems);
            allConversionItems.AddRange(this.validULShareItems);
            allConversionItems.AddRange(this.validDLShareWithUploadItems);
            allConversionItems.AddRange(this.validDLShareItems);
            return allConversionItems;
        }

        #endregion

        #region item functions

        /// <summary>
        /// Helper which returns outlook item recipients as a overall object.
        /// </summary>
        /// <returns>A valid instance of Outlook.RecipientsClass object.</returns>
        private Microsoft.Office.Interop.Outlook.Recipients GetOutlookItemRecipients()
        {
            if (mailItem != null)
            {
                return mailItem.Recipients;
            }
            else if (appointmentItem != null)
            {
                return appointmentItem.Recipients;
            }
            else if (meetingItem != null)
            {
                return meetingItem.Recipients;
            }
            return null;
        }

        /// <summary>
        /// This function starts at the start of the content
        /// and inserts a value (often when no value is known after sending).
        /// In general, this function uses the editor of the respective outlook item and adds an information block with bold and standard font to the start of the mail text.
        /// </summary>
        /// <param name="name">the displayed name for the field (should be bold)</param>
        /// <param name="value">the displayed value for the field (should be normal)</param>
        private void InsertMailHeaderOnTopOfBody(string name, string value)
        {
            Range dataRange = null;
            object start = 0;
            object end = 0;
            // Both inserts go at position 0. The value is written first, then the name in front of
            // it. The result reads "name value", and the caret is placed after the value.
            dataRange = associatedWordDocument.Range(ref start, ref end);
            // An empty or whitespace value becomes a single space, so the range is not empty and
            // the bold reset still applies to it.
            dataRange.Text = String.IsNullOrWhiteSpace(value) ? " " : value;
            dataRange.Font.Bold = 0;

            Range nameRange = null;
            end = 0; start = 0;
            nameRange = associatedWordDocument.Range(ref end, ref start);
            nameRange.Text = name + " ";
            nameRange.Font.Bold = 1;

            // dataRange has moved right by the length of the inserted name, so its End is the end
            // of the whole "name value" line.
            start = dataRange.End;
            end = dataRange.End;

            associatedWordDocument.Range(ref start, ref end).Select();

            // This reads mailItem without a null check, so only mail items can reach it.
            // ExportAsPDF is the sole caller.
            if (this.mailItem.BodyFormat == OlBodyFormat.olFormatPlain)
            {
                associatedWordDocument.Application.Selection.InsertAfter("\n");
            }
            else
            {
                end = WdBreakType.wdLineBreak;
                associatedWordDocument.Application.Selection.InsertBreak(ref end);
            }
        }

        /// <summary>
        /// 
        /// With this function you save the mail item as a pdf to a temporary folder of windows
        /// This is the preparation for upload the mail as byte array to the Dracoon instance.
        /// 
        /// The mail is generated by some steps:
        ///     1. Selecting the mail item word document
        ///     2. generate two stringbuilders for the recipients
        ///     3. Selecting the recipients of the mail for these types
        ///         - MailRecipient.TO
        ///         - Mailrecipient.CC
        ///     4. processing and storing the mail header data
        ///     5. build Header data above from outlook item body
        ///     6. Save complete body as temporary pdf
        /// 
        /// </summary>
        /// <returns>Return the file path of the temporary stored mail body.</returns>
        public string ExportAsPDF()
        {
            SelectCurrentWordDocument();

            StringBuilder toBuilder = new StringBuilder();
            StringBuilder ccBuilder = new StringBuilder();
            foreach (Recipient item in GetOutlookItemRecipients())
            {
                PropertyAccessor propertyAccessor = item.PropertyAccessor;
                if (propertyAccessor != null)
                {
                    // Recipient.Type 1 is To and 2 is Cc. Other types, such as Bcc, are left out
                    // of the exported header.
                    if (item.Type == 1)
                    {
                        toBuilder.Append((propertyAccessor.GetProperty(PR_SMTP_ADDRESS)).ToString() + "; ");
                    }
                    else if (item.Type == 2)
                    {
                        ccBuilder.Append((propertyAccessor.GetProperty(PR_SMTP_ADDRESS)).ToString() + "; ");
                    }
                }
            }
            string toRecipients = toBuilder.ToString();
            string ccRecipients = ccBuilder.ToString();

            // Each address was appended with "; ". The last separator is trimmed, so "a; b; "
            // becomes "a; b".
            if (toRecipients.EndsWith("; "))
            {
                toRecipients = toRecipients.Remove(toRecipients.Length - 2, 2);
            }

            if (ccRecipients.EndsWith("; "))
            {
                ccRecipients = ccRecipients.Remove(ccRecipients.Length - 2, 2);
            }

            // Each header is inserted at the very top, so the lines are added in reverse order.
            // The final order is From, Sent, To, Cc, an empty line, Subject, and then the body.
            InsertMailHeaderOnTopOfBody(Properties.Strings.Text_MailInsertion_SubjectHeader_Pre + ":", this.mailItem.Subject);

            // This adds the extra break after the subject line, which leaves an empty line between
            // the headers and the subject.
            if (this.mailItem.BodyFormat == OlBodyFormat.olFormatPlain)
            {
                associatedWordDocument.Application.Selection.InsertAfter("\n");
            }
            else
            {
                object insertUsageType = WdBreakType.wdLineBreak;
                associatedWordDocument.Application.Selection.InsertBreak(ref insertUsageType);
            }

            InsertMailHeaderOnTopOfBody("Cc:", ccRecipients);

            InsertMailHeaderOnTopOfBody(Properties.Strings.Text_MailInsertion_ToHeader_Pre + ":", toRecipients);

            var mailTime = DateTime.Now;
            // The offset shown is the zone's base offset, so daylight saving is not included. The
            // sign is always "+", even for zones west of UTC.
            InsertMailHeaderOnTopOfBody(Properties.Strings.Text_MailInsertion_SentHeader_Pre + ":", 
                mailTime.ToString("f", CultureInfo.GetCultureInfo(Globals.ThisAddIn.GetLanguageId())) + " (UTC +" + System.TimeZoneInfo.Local.BaseUtcOffset.ToString(@"hh\:mm") + ")");

            var account = this.mailItem.SendUsingAccount;
            InsertMailHeaderOnTopOfBody(Properties.Strings.Text_MailInsertion_FromHeader_Pre + ":", account.SmtpAddress);

            // The file name is built from the same mailTime that appears in the Sent header.
            string tempFileName = FileHandler.GeneratePDFMailFileName(mailTime);

            // Convert the content to pdf-file format and safe as temporary file on the disk.
            Microsoft.Office.Interop.Word.Document document = associatedWordDocument;
            object FileName = tempFileName;
            object FileFormat = WdSaveFormat.wdFormatPDF;
            object LockComments = Type.Missing;
            object PassWord = Type.Missing;
            object AddToRecentFiles = Type.Missing;
            object WritePassword = Type.Missing;
            object ReadOnlyRecommended = Type.Missing;
            object EmbedTrueTypeFonts = Type.Missing;
            object SaveNativePictureFormat = Type.Missing;
            object SaveFormsData = Type.Missing;
            object SaveAsAOCELetter = Type.Missing;
            object Encoding = Type.Missing;
            object InsertLineBreaks = Type.Missing;
            object AllowSubstitutions = Type.Missing;
            object LineEnding = Type.Missing;
            object AddBiDiMarks = Type.Missing;

            // The PDF is written from the live editor document. The header lines inserted above
            // stay in the mail body after the export.
            document.SaveAs2(ref FileName,
                ref FileFormat,
                ref LockComments,
                ref PassWord,
                ref AddToRecentFiles,
                ref WritePassword,
                ref ReadOnlyRecommended,
                ref EmbedTrueTypeFonts,
                ref SaveNativePictureFormat,
                ref SaveFormsData,
                ref SaveAsAOCELetter,
                ref Encoding,
                ref InsertLineBreaks,
                ref AllowSubstitutions,
                ref LineEnding,
                ref AddBiDiMarks);

            return tempFileName; // Save and Return
        }

        /// <summary>
        /// Converts outlook item (appointment/meeting) to shared rtf for mail editing inspector.
        /// </summary>
        internal void TryToSetMeetingRTFBodyFromAppointmentRTFBody()
        {
            if (this.meetingItem != null)
            {
                // Meetings take their RTF body from the associated appointment, so edits made
                // there show in the meeting editor.
                var associatedAppointment = this.meetingItem.GetAssociatedAppointment(false);
                this.meetingItem.RTFBody = associatedAppointment.RTFBody;
            }
        }

        /// <summary>
        /// This function is used to remove attachments from an Outlook item:
        /// 1. Check if any element is null, if yes, go to the next one
        /// 2. Check if attachmentsToRemove is a MailItem and remove the attachment from the attachment list
        /// 3. Otherwise check if attachmentsToRemove is an AppointmentItem and remove the attachment from the attachment list
        /// 4. Otherwise check if attachmentsToRemove is a MeetingItem. WARNING: For MeetingItm the corresponding appointment item must be determined and the attachment removed from the list of this AppointmentItem
        /// </summary>
        /// <param name="attachmentsToRemove">The attachments to be removed</param>
        internal void RemoveAttachmentsFromOutlookItem(params Attachment[] attachmentsToRemove)
        {
            foreach (var attachment in attachmentsToRemove)
            {
                //step 1
                if (attachment == null)
                    continue;

                //step 2
                if (mailItem != null)
                {
                    // Removing by Index renumbers the remaining attachments. Callers pass one
                    // attachment per call, as in CheckOutlookItemHasStillNormalAttachments.
                    mailItem.Attachments.Remove(attachment.Index);
                }
                //step 3
                else if (appointmentItem != null)
                {
                    appointmentItem.Attachments.Remove(attachment.Index);
                }
                // Step 4
                else if (meetingItem != null)
                {
                    // For meetings, the attachment is removed from the associated appointment, not
                    // from the meeting item itself.
                    meetingItem.GetAssociatedAppointment(false).Attachments.Remove(attachment.Index);
                }
            }
        }


        /// <summary>
        /// 
        /// This function is used to add the newConversionItem as a link into the mail text.
        /// This function consists of 3 important sections.
        /// - section 1: create a new identifier and select the insert position
        /// - section 2: formatted text -> icon and hyperlink
        /// - section 3: plain text -> link text
        /// 
        /// </summary>
        /// <param name="conversionItem">The conversion item which should be inserted.</param>
        /// <param name="insertPosition">The insert position; the configured position is used when none is given.</param>
        /// <returns>Returns true when the insertion succeeded, otherwise false.</returns>
        internal bool AddDataspaceAttachmentShareToOutlookItemText(DracoonConversionItemProperties conversionItem,
            InsertIntoMailPositionTypes? insertPosition = null)
        {
            LOG.Debug("Initialize the insertion to the mail text of the file " + conversionItem.DisplayName);        
           
            // for other types     
            if (!insertPosition.HasValue || insertPosition == null)
            {
                insertPosition = Globals.ThisAddIn.RegistrySettings.GetGeneralOptions().InsertIntoMailPosition.SettingValue;
                LOG.Debug("The insert position for the shared files are: " + insertPosition.ToString());
            }
            try
            {
                SelectCurrentWordDocument();

                // Create a new id which is not already in usage.
                List<string> oldProperty = null;
                if (CanUseFormattedSharedLinks())
                {
                    oldProperty = GetIdentifierListOnHyperlinks();
                }
                else
                {
                    oldProperty = GetItemPropertyIds();
                }

                // Random.Next() gives a value in [0, int.MaxValue), so the id has one to eight
                // upper-case hex digits (305419896 gives "12345678"). It never contains "_" or "
                // ", which is what the hyperlink parsing relies on to find it again.
                string newIdentifier = GenerateRandomHexIdentifier();
                // Keep drawing until the id is unused in this item. Ids taken from hyperlinks or
                // from the stored id list are compared as plain strings.
                while (oldProperty.Contains(newIdentifier))
                {
                    newIdentifier = GenerateRandomHexIdentifier();
                }

                if (insertPosition == InsertIntoMailPositionTypes.BeginningOfMail)
                {
                    // The caret is moved to the start before anything is inserted, so the icon,
                    // link and plain text all go to the top.
                    associatedWordDocument.Application.ActiveDocument.Range(0, 0).Select();
                }

                //END first section

                // Existing shares are linked by their access key in place of the file name; their
                // link is not replaced later.
                string linkElement = conversionItem.Type != DracoonConversionItemProperties.ConversionType.ExistingShare ? conversionItem.DisplayName
                    : (conversionItem.ExistingULShare == null ? conversionItem.ExistingDLShare.AccessKey : conversionItem.ExistingULShare.AccessKey);

                // Section 2
                // starting point of section 2 -> mail is formatted text
                if (CanUseFormattedSharedLinks())
                {
                    // Section 2.1
                    #region add icon

                    // start of section 2.1

                    try
                    {
                        // Icons are added only for file shares. Upload shares get a pre-text
                        // before the link instead.
                        if (conversionItem.Type != DracoonConversionItemProperties.ConversionType.ULShare && conversionItem.ExistingULShare == null)
                        {
                            // Save the icon to a temp file etc.
                            var tempIconPath = FileHandler.SaveBitmapToTemporaryFile(
                                    ImageHandler.GetIconForFile(conversionItem.DisplayName, ImageHandler.ShellIconSize.SmallIcon)
                            );

                            // add icon to mail text element
                            var pic = associatedWordDocument.Application.ActiveDocument.InlineShapes.AddPicture(tempIconPath, false, true,
                                        associatedWordDocument.Range(associatedWordDocument.Application.Selection.Range.End, associatedWordDocument.Application.Selection.Range.End)
                                );
                            pic.Range.Select();

                            // insert empty space between icon and Hyperlink
                            associatedWordDocument.Application.Selection.Range.InsertBefore(Classes.Utils.Util.GenerateLinkPreText(conversionItem));

                            // deselect icon and select blank space between icon and hyperlink
                            associatedWordDocument.Application.ActiveDocument.Range(pic.Range.End, pic.Range.End).Select();

                            // remove temp file
                            Classes.Utils.FileHandler.DeleteTemporaryFile(tempIconPath);
                            LOG.Debug("Successfully added the windows associated icon for the shared file " + conversionItem.DisplayName);
                        }
                    }
                    catch (Exception exc)
                    {
                        Config.LogException(LOG, "Can not add the icon for the shared file " + conversionItem.DisplayName, exc);
                    }
                    //END section 2.1
                    #endregion

                    // Section 2.2
                    #region add hyperlink

                    LOG.Debug("Inserting the hyperlink into the mail text for " + conversionItem.DisplayName);

                    // The address carries the identifier followed by a space.
                    // GetIdentifierListOnHyperlinks and GetLinkByIdentifier cut the id at that
                    // first space, so the separator must stay.
                    string hyperLinkAddressValue = Config.MAILTEXTELEMENT_IDENTIFIER + newIdentifier + " " + Properties.Strings.Text_Hyperlink_Information;

                    string hyperLinkDisplayName = Classes.Utils.Util.GenerateHyperlinkDisplayName(conversionItem, conversionItem.DisplayName, Globals.ThisAddIn.RegistrySettings.GetGeneralOptions().InsertLinkStyle.SettingValue);
                    // The address of an existing share becomes the full link text, so it carries
                    // no identifier.
                    if (conversionItem.Type == DracoonConversionItemProperties.ConversionType.ExistingShare)
                    {
                        hyperLinkAddressValue = Classes.Utils.Util.GenerateHyperlinkDisplayName(conversionItem, linkElement, InsertLinkStyleTypes.Full);
                        hyperLinkDisplayName = Classes.Utils.Util.GenerateHyperlinkDisplayName(conversionItem, linkElement, Globals.ThisAddIn.RegistrySettings.GetGeneralOptions().InsertLinkStyle.SettingValue);
                    }
                    var titleHyperlink = associatedWordDocument.Application.ActiveDocument.Hyperlinks.Add(
                            associatedWordDocument.Application.Selection.Range,  // this adds the hyperlink to the selected position!
                            hyperLinkAddressValue,
                            Missing.Value,
                            Missing.Value,
                            hyperLinkDisplayName,
                            Missing.Value
                    );
                    // The link takes the font of the surrounding text, not Word's hyperlink style
                    // font.
                    titleHyperlink.Range.Font.Name = associatedWordDocument.Application.Selection.Font.Name;
                    titleHyperlink.Range.Font.Size = associatedWordDocument.Application.Selection.Font.Size;
                    titleHyperlink.Range.Select();

                    if (conversionItem.Type == DracoonConversionItemProperties.ConversionType.ULShare || conversionItem.ExistingULShare != null)
                    {
                        associatedWordDocument.Application.Selection.Range.InsertBefore(Classes.Utils.Util.GenerateLinkPreText(conversionItem) + " ");
                    } else
                    {
                        associatedWordDocument.Application.Selection.Range.InsertBefore(" ");
                    }

                    // The caret is collapsed to the end of the link, so later text does not extend
                    // the hyperlink.
                    associatedWordDocument.Application.ActiveDocument.Range(associatedWordDocument.Application.Selection.Range.End, associatedWordDocument.Application.Selection.Range.End).Select();

                    // insert empty space between the hyperlink and notice
                    if (conversionItem.Type == DracoonConversionItemProperties.ConversionType.ExistingShare)
                    {
                        // Expiry text is added only when one of the existing shares has a real
                        // date. DateTime.MinValue counts as no date.
                        if ((conversionItem.ExistingULShare != null && conversionItem.ExistingULShare.ExpireAt != null && conversionItem.ExistingULShare.ExpireAt != DateTime.MinValue)
                            || (conversionItem.ExistingDLShare != null && conversionItem.ExistingDLShare.ExpireAt != null && conversionItem.ExistingDLShare.ExpireAt != DateTime.MinValue))
                        {
                            var postTextMessage = Classes.Utils.Util.GenerateHyperlinkPostText(conversionItem);

                            associatedWordDocument.Application.Selection.Range.Text = Classes.Utils.Util.GenerateHyperlinkPostText(conversionItem);

                            var selStart = associatedWordDocument.Application.Selection.Range.End;
                            // The caret is moved past the post-text, measured from the end of the
                            // selection after the text was set.
                            associatedWordDocument.Application.ActiveDocument.Range(selStart + postTextMessage.Length, selStart + postTextMessage.Length).Select();
                        }
                    }

                    // Each formatted link ends with a line break, so several insertions at the top
                    // stack one line each.
                    associatedWordDocument.Application.Selection.InsertBreak(WdBreakType.wdLineBreak);
                    associatedWordDocument.Application.ActiveDocument.Range(associatedWordDocument.Application.Selection.Range.End, associatedWordDocument.Application.Selection.Range.End).Select();

                    LOG.Debug("Successfully added the hyperlink into the mail text for " + conversionItem.DisplayName);

                    // END section 2
                    #endregion
                }
                else
                {
                    // Section 3
                    // starting point of section 3 -> mail is NOT formatted text
                    LOG.Debug("Inserting the link (plain) into the mail text for " + conversionItem.DisplayName);

                    string mailElementText = Classes.Utils.Util.GenerateLinkPreText(conversionItem);
                    mailElementText += Classes.Utils.Util.GenerateHyperlinkDisplayName(conversionItem, linkElement, InsertLinkStyleTypes.Full);
                    mailElementText += "\n";
                    // Plain-text links are found again later by searching for this full display
                    // text, in SelectValidConversionItems.
                    associatedWordDocument.Application.Selection.InsertAfter(mailElementText);

                    LOG.Debug("Successfully added the link (plain) into the mail text for " + conversionItem.DisplayName);
                }
                // END section 3

                if (conversionItem.Type == DracoonConversionItemProperties.ConversionType.ExistingShare)
                {
                    return true;
                }

                // The identifier is set only after the link is in place. If insertion throws, the
                // item is never recorded.
                conversionItem.Identifier = newIdentifier;
                AddItemProperty(conversionItem);
                SaveItem();

                return true;
            }
            catch (Exception exception)
            {
                Config.LogException(LOG, "Error by AddDataspaceAttachmentShareToOutlookItemText .", exception);

                return false;
            }
        }

        /// <summary>
        /// Function will get the active word document attached to item.
        /// </summary>
        private void SelectCurrentWordDocument()
        {
            // The document is looked up once and then cached for the life of this container. Later
            // calls reuse it even if the active window changes.
            if (associatedWordDocument != null) return;
            try
            {
                // The document comes from the active window, not from the item this container
                // holds, so the two match only while that item's window is active.
                object context = Globals.ThisAddIn.Application.ActiveWindow();

                if (context is Inspector)
                {
                    LOG.Debug("Selecting the current word document for a inspector window.");

                    associatedWordDocument = (context as Inspector).WordEditor as Microsoft.Office.Interop.Word.Document;
                }
                else if (context is Explorer)
                {
                    LOG.Debug("Selecting the current word document for a explorer window.");

                    associatedWordDocument = (context as Explorer).GetType().InvokeMember("ActiveInlineResponseWordEditor", BindingFlags.Instance | BindingFlags.Public | BindingFlags.GetProperty, null, (context as Explorer), null) as Microsoft.Office.Interop.Word.Document;
                }
            }
            catch (Exception e)
            {
                Config.LogException(LOG, "Error selection word document for the item.", e);
            }

            // Callers rely on this throw instead of checking associatedWordDocument for null
            // themselves.
            if (associatedWordDocument == null)
            {
                throw new DracoonAddInException("No valid word document can be found!", "", AddInExceptionCauses.Unknown);
            }
        }

        /// <summary>
        /// Return a hyperlink on the word document.
        /// </summary>
        /// <param name="identifier">The searched valid identifier for the hyperlink.</param>
        /// <returns>Returns the found hyperlink.</returns>
        internal Hyperlink GetLinkByIdentifier(string identifier)
        {
            if (associatedWordDocument == null) return null;
            foreach (Hyperlink hyperlink in associatedWordDocument.Hyperlinks)
            {
                string address = hyperlink.Address;
                if (address.StartsWith(Config.MAILTEXTELEMENT_IDENTIFIER))
                {
                    // Uses the same parsing rule as GetIdentifierListOnHyperlinks, so an id is
                    // found only if it was written as prefix + id + " " + text. See where
                    // hyperLinkAddressValue is built.
                    string identifierSplit = address.Substring(address.IndexOf("_") + 1);
                    identifierSplit = identifierSplit.Remove(identifierSplit.IndexOf(" "));
                    if (identifierSplit == identifier) return hyperlink;
                }
            }
            return null;
        }

        /// <summary>
        /// Check if the found conversion items are still valid
        /// -> AddInConversionItem exists in content area of word document
        /// </summary>
        private void SelectValidConversionItems()
        {
            List<DracoonConversionItemProperties> removeIdentifier = new List<DracoonConversionItemProperties>();

            try
            {
                foreach (DracoonConversionItemProperties propertieItem in GetAllItemProperties())
                {
                    bool exists = false;

                    try
                    {
                        if (CanUseFormattedSharedLinks())
                        {
                            // Formatted mail is checked by hyperlink id. Plain mail is checked by
                            // a text search for the full link line, so editing that text drops the
                            // item.
                            exists = GetLinkByIdentifier(propertieItem.Identifier) != null;
                        } else
                        {
                            exists = associatedWordDocument.Content.Find.Execute(
                                FindText: Classes.Utils.Util.GenerateHyperlinkDisplayName(propertieItem, propertieItem.DisplayName, InsertLinkStyleTypes.Full)
                                );
                        }
                    }
                    catch (Exception)
                    {
                        LOG.Warn("Found no corresponding hyperlink. [id: " + Config.MAILTEXTELEMENT_IDENTIFIER + propertieItem.Identifier + " | DisplayName: " + propertieItem.DisplayName + "]");
                    }

                    if (exists)
                    {
                        AddConversionItem(propertieItem);
                    }
                    else
                    {
                        // Items whose link is gone are treated as removed by the user. Their temp
                        // file is deleted, and their property is removed after the loop, so the
                        // collection being enumerated is not modified.
                        FileHandler.DeleteTemporaryFile(propertieItem.LocalFilePath);

                        removeIdentifier.Add(propertieItem);
                    }
                }

                foreach (DracoonConversionItemProperties remove in removeIdentifier)
                {
                    RemoveItemProperty(remove);
                }
            }
            catch (Exception e)
            {
                Config.LogException(LOG, "Error searching for hyperlink.", e);
            }
        }

        /// <summary>
        /// 
        /// This function is the central function for configuring and starting the process for encrypted and unencrypted
        /// share items of the mail.
        /// 
        /// The sequence is as follows:
        /// 1. update the share items ('UpdateItemShareSettings(bool useSMSFunction)')
        /// 2. check the personal decryption password when encrypted items are included
        /// 3. start the share creation process for all share items
        /// 4. inform the user when the process is done
        /// 
        /// </summary>
        /// <param name="conversionWithSMSFunction">Flag whether the share passwords should be sent by sms.</param>
        /// <returns>Returns true when the process is done or nothing had to be converted, otherwise false.</returns>
        public bool StartDracoonShareCreation(bool conversionWithSMSFunction)
        {
            // The mail body item is added before PrepareValidConversionItems. It therefore counts
            // toward the DLShareWithUpload list checked there.
            if (Globals.ThisAddIn.RegistrySettings.GetGeneralOptions().MailBodyCryptoEnabled.SettingValue)
            {
                if (this.mailItem != null)
                {
                    // Adding conversion item for the mail content
                    AddConversionItem(
                        new DracoonConversionItemProperties(
                            DracoonConversionItemProperties.ConversionType.MailBodyCrypto,
                            MELNORIX.Properties.Strings.Text_MailBodyCrypto_EncryptionProcessTitle)
                    );
                }
            }

            // If there is nothing to convert, the method returns true so that sending is not
            // blocked.
            if (PrepareValidConversionItems())
            {
                if (Classes.Utils.Util.CheckValidLoginState())
                {
                    // This help function is used for the choice of wich share types are used in the mail.
                    List<DracoonConversionItemProperties> validConversionItems = UpdateItemShareSettings(conversionWithSMSFunction);


                    // Check if user wants to run dracoon operation for encrypted things.
                    if (this._containsEncryptedShareItems || this._containsEncryptedULItems)
                    {
                        // The personal decryption password is checked only when an encrypted item
                        // was flagged by AddConversionItem or by the policy paths.
                        Classes.Utils.Util.CheckUserPersonalDecryptionPassword(null);
                    }

                    // open upload process window
                    WindowShareCreationProcess uploadProcessGUI;
                    uploadProcessGUI = new WindowShareCreationProcess(validConversionItems, this);
                    
                    var settedSettings = uploadProcessGUI.ShowDialog();

                    // A dialog result of false or null ends in the final return false.
                    if (settedSettings.Value)
                    {
                        // show the upload success window
                        var infoText = Properties.Strings.UI_UploadDoneInfoDialog_Description;
                        // The upload-only text is used only when every item is ULOnly. With mail
                        // body crypto enabled, the crypto text takes priority.
                        if (this.validDLShareItems.Count == 0 && this.validDLShareWithUploadItems.Count == 0 && this.validULShareItems.Count == 0 && this.validULOnlyItems.Count > 0)
                        {
                            infoText = string.Format(Properties.Strings.UI_UploadDoneInfoDialog_OnlyUpload_Description, Globals.ThisAddIn.RegistrySettings.GetInstabrandSettings().ProductName.SettingValue);
                        }

                        if (Globals.ThisAddIn.RegistrySettings.GetGeneralOptions().MailBodyCryptoEnabled.SettingValue)
                        {
                            infoText = Properties.Strings.UI_UploadDoneInfoDialog_Description_MailBodyCrypto;
                        }

                        Classes.Utils.Util.ShowOwnerModalDialog(new WindowUploadDoneInfoDialog(infoText));
                        return true;
                    }
                }
            }
            else
            {
                return true;
            }
            return false;
        }

        #endregion

        /// <summary>
        /// Checks if the outlook item is appointment and not a meeting.
        /// </summary>
        /// <returns>Returns true when item is appointment, otherwise false.</returns>
        internal bool IsInstantDataspaceConversionRequired()
        {
            if (appointmentItem != null && appointmentItem.MeetingStatus != OlMeetingStatus.olMeeting && appointmentItem.MeetingStatus != OlMeetingStatus.olMeetingCanceled)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Decides by mailtype if its allowed to use formatted mail text to a editor.
        /// </summary>
        /// <returns>Returns true when the editor is supported and false if editor is unsupported.</returns>
        public bool CanUseFormattedSharedLinks()
        {
            // Check if uploaded mail type is plain text
            if (this.mailItem != null)
            {
                // Mail items decide by BodyFormat alone. The Word document is not touched, so this
                // works before SelectCurrentWordDocument.
                if (this.mailItem.BodyFormat == OlBodyFormat.olFormatPlain)
                {
                    LOG.Debug("The mailItem is in plain text format...");
                    return false;
                }
                return true;
            }
            else if (this.appointmentItem != null)
            {
                try
                {
                    // For appointments and meetings, reading the selection's font name is used as
                    // the test for a formatted editor. Any exception counts as plain text.
                    var useForSureNotPlainCheck = associatedWordDocument.Application.Selection.Font.Name;
                }
                catch (Exception)
                {
                    LOG.Debug("The appointmentItem is in plain text format...");
                    return false;
                }
                return true;
            }
            else if (this.meetingItem != null)
            {
                try
                {
                    var useForSureNotPlainCheck = associatedWordDocument.Application.Selection.Font.Name;
                }
                catch (Exception)
                {
                    LOG.Debug("The meetingItem is in plain text format...");
                    return false;
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Gets the flag of send object. This functionality is used when the outlook item is in reading mode
        /// but is not the explorer preview window.
        /// </summary>
        /// <returns>Returns true when the item should only be read and can't be modified. Returns false when you can modify the outlook item.</returns>
        public bool IsOnlyReadMode()
        {
            if (this.meetingItem != null)
            {
                return true;
            }
            else if (this.mailItem != null && this.mailItem.Sent)
            {
                return true;
            }
            else if (this.mailItem == null && this.appointmentItem == null && this.meetingItem == null)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Control function which collects the valid conversion items of the outlook item.
        /// 
        /// When upload only items are already known they are used directly.
        /// 
        /// Otherwise the item is saved, the word document is selected and all saved conversion items are checked
        /// against the mail content. Items whose identifier can't be found anymore are removed, the others are added to the list of valid items.
        /// </summary>
        /// <returns>Returns a flag whether there are valid conversion items to upload.</returns>
        public bool PrepareValidConversionItems()
        {
            // The outlook item contains ULOnly items, therefore prepare for opening settings window
            if (this.validULOnlyItems.Count > 0)
            {
                LOG.Debug("The outlook item [ULOnly: true] has " + validULOnlyItems.Count.ToString() + " valid upload conversion items included.");
                return true;
            }

            SaveItem();
            SelectCurrentWordDocument();

            LOG.Debug("Checking outlook item for valid conversion items.");
            if (this.mailItem != null || this.appointmentItem != null || this.meetingItem != null)
            {
                SelectValidConversionItems();

                // ULOnly items are not counted here, since they return above.
                if (this.validDLShareItems.Count > 0 || this.validDLShareWithUploadItems.Count > 0 || this.validULShareItems.Count > 0)
                {
                    LOG.Debug("The outlook item has [DLShare: " + validDLShareItems.Count.ToString() +
                        " | DLShareWithUpload: " + validDLShareWithUploadItems.Count.ToString() +
                        " | ULShare: " + validULShareItems.Count.ToString() + "] valid conversion items included.");
                    return true;
                }

            }
            LOG.Info("The item hasn't valid conversion items included. Ignoring this outlook item (The sending will NOT be canceled).");

            return false;
        }

        /// <summary>
        /// Help function to access all attachments from the outlook item. This functions supports three different items.
        /// 
        /// 1. outlook.MailItem
        /// 2. outlook.AppointmentItem
        /// 3. outlook.MeetingItem
        /// </summary>
        /// <returns>Return attachments from the outlook item.</returns>
        internal Attachments SelectAllItemAttachments()
        {
            LOG.Debug("Selecting the Outlook.Attachments for a item.");

            if (this.mailItem != null)
            {
                if (this.mailItem.Attachments != null)
                {
                    LOG.Debug("Selected the Outlook.Attachments. [type: Outlook.MailItem | attachment count: " + mailItem.Attachments.Count.ToString() + "]");
                }
                return this.mailItem.Attachments;
            }
            else if (appointmentItem != null)
            {
                if (appointmentItem.Attachments != null)
                {
                    LOG.Debug("Selected the Outlook.Attachments. [type: Outlook.AppintmentItem | attachment count: " + appointmentItem.Attachments.Count.ToString() + "]");
                }
                return this.appointmentItem.Attachments;
            }
            else if (this.meetingItem != null)
            {
                if (this.meetingItem.Attachments != null)
                {
                    LOG.Debug("Selected the Outlook.Attachments. [type: Outlook.MeetingItem | attachment count: " + meetingItem.Attachments.Count.ToString() + "]");
                }
                return this.meetingItem.Attachments;
            }
            return null;
        }

        #region attachment functions

        private static object GetAttachmentPropertyOrNull(Attachment attachment, string schemaName)
        {
            try
            {
                return attachment.PropertyAccessor.GetProperty(schemaName);
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// 
        /// This function is used to check whether an attachment in the corresponding element is embedded correctly or has been added by copy-paste. 
        /// 
        /// Condition:
        /// - PropertyAccessor: check for correct types
        /// - PropertyAccessor: check if trimmed/whitespaced values are present and added
        /// 
        /// </summary>
        /// <param name="attachmentToCheck">The attachment which should be checked</param>
        /// <returns>A flag which indicates whether the attachment is validated or not</returns>
        internal static bool AttachmentIsEmbedded(Attachment attachmentToCheck)
        {

            LOG.Debug("Check if attachment is embedded. [displayName: " + attachmentToCheck.DisplayName + "]");
            // Attachments that are not by value, such as links or embedded items, count as
            // embedded and are never offered for upload.
            if (attachmentToCheck.Type != OlAttachmentType.olByValue)
            {
                LOG.Debug("Attachment is embedded. [displayName: " + attachmentToCheck.DisplayName + "]");
                return true;
            }

            try
            {
                // All four properties are read before any test. A missing property is read as
                // null, so the remaining checks still run.
                var attachmentValueType = GetAttachmentPropertyOrNull(attachmentToCheck, "http://schemas.microsoft.com/mapi/proptag/0x37050003");
                var attachmentValueFlag = GetAttachmentPropertyOrNull(attachmentToCheck, "http://schemas.microsoft.com/mapi/proptag/0x37140003");
                var attachmentValue = GetAttachmentPropertyOrNull(attachmentToCheck, "http://schemas.microsoft.com/mapi/proptag/0x3712001E")?.ToString();
                var attachmentValue1 = GetAttachmentPropertyOrNull(attachmentToCheck, "http://schemas.microsoft.com/mapi/proptag/0x3713001E")?.ToString();
                if (attachmentValueType is int && (int)attachmentValueType == 6)
                {
                    // OMessage
                    LOG.Debug("Attachment is embedded. [displayName: " + attachmentToCheck.DisplayName + " | condition: http://schemas.microsoft.com/mapi/proptag/0x37050003 value was 6]");
                    return true;
                }

                if (attachmentValueFlag is int && (int)attachmentValueFlag == 4)
                {
                    LOG.Debug("Attachment is embedded. [displayName: " + attachmentToCheck.DisplayName + " | condition: http://schemas.microsoft.com/mapi/proptag/0x37140003 value was 4]");
                    return true;
                }

                // A non-empty value in either text property marks the attachment as embedded only
                // when it is an image, such as an inline picture. Other file types count as normal
                // attachments.
                if (attachmentValue != null && !string.IsNullOrWhiteSpace(attachmentValue))
                {
                    if (!Util.FileIsImageType(Path.GetExtension(attachmentToCheck.FileName))) return false;
                    LOG.Debug("Attachment is embedded. [displayName: " + attachmentToCheck.DisplayName + " | condition: http://schemas.microsoft.com/mapi/proptag/0x3712001E value was not null or whitespace]");
                    return true;
                }

                if (attachmentValue1 != null && !string.IsNullOrWhiteSpace(attachmentValue1))
                {
                    if (!Util.FileIsImageType(Path.GetExtension(attachmentToCheck.FileName))) return false;
                    LOG.Debug("Attachment is embedded. [displayName: " + attachmentToCheck.DisplayName + " | condition: http://schemas.microsoft.com/mapi/proptag/0x3713001E value was not null or whitespace]");
                    return true;
                }
            }
            catch (Exception e)
            {
                Config.LogException(LOG, "Error on reading attachment properties before sending the mail!", e);
            }

            LOG.Debug("Attachment is NOT embedded. [displayName: " + attachmentToCheck.DisplayName + "]");
            return false;
        }

        /// <summary>
        /// 
        /// This function is called when, before sending the mail, you check whether the outlook mail contains attachments that are neither embedded nor DRACOON elements and can be uploaded to DRACOON.
        /// 1. Step - generation of the list of confirmable attachments
        /// 2. Step - Adding the normal attachments to this list
        /// 3. Step - start of the windows, where the user can choose which attachment this function should apply to
        /// 4. Step - switch by user input:
        ///             - True -> User wants convert.
        ///             - otherwise -> user wants no changes.
        /// 
        ///             - User wants convert
        ///                     5. -  Run through the list of user-accepted attachments
        ///                     6. - Creation of the conversion object
        ///                     7. - Insert the conversion item as a link into the mail body and remove the attachment
        /// 
        ///             - User wants no changes
        ///                     8. - abort function -> nothing changed on the outlook item.
        ///                     
        /// </summary>
        /// <returns>Set true when a conversion as applied. otherwise false</returns>
        public bool CheckOutlookItemHasStillNormalAttachments()
        {
            //// step 1 ####################################################

            ObservableCollection<ShareInfoContainer> confirmableAttachments = new ObservableCollection<ShareInfoContainer>();

            //// step 2 ####################################################

            Attachments selectedItemAttachments = SelectAllItemAttachments();
            if (selectedItemAttachments == null || selectedItemAttachments.Count == 0) // No attachment contained
                return false;

    
            System.Windows.Media.ImageSource imageSource = ImageHandler.GenerateColoredBitmapImageFromSvgBytes(Util.GenerateSvgColorDict(Config.COLOR_DARK_GREY), Properties.Resources.ico_file, 16);

            // Outlook attachment collections are 1-based, so the loop runs from 1 to Count
            // inclusive.
            for (int attachmentIndex = 1; attachmentIndex <= selectedItemAttachments.Count; attachmentIndex++)
            {
                Attachment attachment = selectedItemAttachments[attachmentIndex];
                if (AttachmentIsEmbedded(attachment))
                    continue; // Ignore embedded attachments

                if (Globals.ThisAddIn.RegistrySettings.GetGeneralOptions().FileSizeDependencyType.SettingValue == FileSizeDependencyTypes.Dependent)
                {
                    // In size-dependent mode, only attachments at or above the configured size are
                    // offered. Smaller ones stay attached.
                    if (attachment.Size < Globals.ThisAddIn.RegistrySettings.GetGeneralOptions().FileSizeDependencySize.SettingValue)
                        continue;  // Ignore attachment file dependent on size

                }
                System.Windows.Media.ImageSource tempImageSource = imageSource;
                if (System.IO.Path.HasExtension(attachment.FileName))
                {
                    // Ignore attachment file dependent on extension.
                    if (Globals.ThisAddIn.RegistrySettings.GetGeneralOptions().FileTypeExclusion.SettingValue.Contains(Path.GetExtension(attachment.FileName).Replace(".", "").ToLower()))
                        continue; 

                    tempImageSource = ImageHandler.ConvertBitmapToBitmapImage(
                        ImageHandler.GetIconForFile(attachment.FileName, ImageHandler.ShellIconSize.SmallIcon));
                }

                confirmableAttachments.Add(
                    new ShareInfoContainer(attachment.FileName, attachment.FileName, tempImageSource, false)
                    {
                        AttachmentAssociation = attachment
                    }
                );
            }

            if (confirmableAttachments.Count == 0)
                return false; // No attachment contained that can be converted.

            //// step 3 ####################################################

            WindowAskForNormalAttachmentConversion askConversionGUI = new WindowAskForNormalAttachmentConversion(confirmableAttachments);
            // A false result is ReturnState.Cancel (closed, or No while the mail body is
            // encrypted), which stops the send.
            if (!Util.ShowOwnerModalDialog(askConversionGUI))
                throw new DracoonAddInException("User has canceled the conversion of the normal attachments.", AddInExceptionCauses.UserCanceledProcess);


            //// step 4 ####################################################

            if (askConversionGUI.returnState == WindowAskForNormalAttachmentConversion.ReturnState.NoConvert)
                return false; // User has not accepted conversion.

            // Every attachment in the collection is converted. The dialog is expected to have
            // removed the ones the user unticked.
            foreach (ShareInfoContainer attachment in confirmableAttachments)
            {
                DracoonConversionItemProperties newConversionItem = new DracoonConversionItemProperties(
                    DracoonConversionItemProperties.ConversionType.DLShareWithUpload,
                    attachment.AttachmentAssociation.FileName
                )
                {
                    LocalFilePath = FileHandler.SaveAttachmentToTemporaryFile(attachment.AttachmentAssociation),
                };


                // Create the share object for the attached file
                LOG.Debug("Creating the share object for the attached file " + attachment.DisplayName + ".");

                // Each attachment is removed only if its link was inserted, so a failed insertion
                // keeps the file attached.
                if (AddDataspaceAttachmentShareToOutlookItemText(newConversionItem, InsertIntoMailPositionTypes.BeginningOfMail))
                {
                    RemoveAttachmentsFromOutlookItem(attachment.AttachmentAssociation);
                }

            }

            return true;
        }

        #endregion

        /// <summary>
        /// 
        /// This function is used in preparation for the upload process and checks whether the selected upload target
        /// is still valid. If not, the user is asked for a new upload target.
        /// 
        /// </summary>
        /// <param name="type">The conversion type for which the target node is checked.</param>
        /// <param name="shareSettingsForCheck">The share settings which contain the target node.</param>
        /// <returns>Returns the checked share settings.</returns>
        private DracoonShareSetting CheckTargetNode(DracoonConversionItemProperties.ConversionType type, DracoonShareSetting shareSettingsForCheck)
        {
            // The download share settings doesn't need to be checked because it is already checked
            if (type == DracoonConversionItemProperties.ConversionType.DLShare ||
                type == DracoonConversionItemProperties.ConversionType.ULShare)
            {
                return shareSettingsForCheck;
            }

            LOG.Debug("Checking target node [Target: " + shareSettingsForCheck.NodePath + " | Action: " + type.ToString() + "]");

            try
            {
                Classes.Utils.Util.CheckSelectedUploadTargetNode(shareSettingsForCheck.NodeId, shareSettingsForCheck.NodePath, type);
            }
            catch (DracoonAddInException ex)
            {
                // SDK errors are not logged here. They are either handled by the prompt below or
                // rethrown.
                if (ex.Cause != AddInExceptionCauses.DracoonSDKException)
                    Config.LogException(LOG, "Error on checking selected upload target.", ex);

                // Only a missing target, permission and quota errors, or a node not found lead to
                // a new-target prompt. Any other failure is rethrown.
                if (ex.Cause == AddInExceptionCauses.UndefinedUploadTarget
                    || ex.Cause == AddInExceptionCauses.UploadTargetPermissionError
                    || ex.Cause == AddInExceptionCauses.EncryptedTargetNotAllowedDuePolicy
                    || ex.InnerException is DracoonApiException ie
                    && (ie.ErrorCode == DracoonApiCode.PERMISSION_READ_ERROR
                    || ie.ErrorCode == DracoonApiCode.SERVER_NODE_NOT_FOUND
                    || ie.ErrorCode == DracoonApiCode.SERVER_ROOM_NOT_FOUND
                    || ie.ErrorCode == DracoonApiCode.SERVER_FOLDER_NOT_FOUND
                    || ie.ErrorCode == DracoonApiCode.SERVER_INSUFFICIENT_ROOM_QUOTA
                    ))
                {
                    Classes.Utils.Util.ShowMessageBox(ex.LocalizedErrorMessage, "", MessageBoxImage.Warning);

                    DracoonShareSetting askUserForUploadTargetSetting = null;
                    switch (type)
                    {
                        case DracoonConversionItemProperties.ConversionType.DLShareWithUpload:
                            if (Classes.Utils.Util.ShowOwnerModalDialog(
                                    new WindowSettings(
                                        WindowSettings.WindowUsageTypes.DefineDLShareWithUploadSettings,
                                        encryptedUploadsIncluded: false,
                                        encryptedSharesIncluded: false)))
                            {
                                // After the settings dialog, the new setting is built again from
                                // the just-saved configuration.
                                askUserForUploadTargetSetting = new DracoonShareSetting(DracoonConversionItemProperties.ConversionType.DLShareWithUpload);
                            }
                            break;

                        // Use same pattern
                        case DracoonConversionItemProperties.ConversionType.ULOnly:
                            if (Classes.Utils.Util.ShowOwnerModalDialog(
                                    new WindowSettings(
                                        WindowSettings.WindowUsageTypes.DefineUploadSettings,
                                        encryptedUploadsIncluded: false,
                                        encryptedSharesIncluded: false)))
                            {
                                askUserForUploadTargetSetting = new DracoonShareSetting(DracoonConversionItemProperties.ConversionType.ULOnly);
                            }
                            break;

                        // Use same pattern
                        case DracoonConversionItemProperties.ConversionType.MailBodyCrypto:
                            if (Classes.Utils.Util.ShowOwnerModalDialog(
                                    new WindowSettings(
                                        WindowSettings.WindowUsageTypes.DefineMailBodyCryptoSettings,
                                        encryptedUploadsIncluded: false,
                                        encryptedSharesIncluded: false)))
                            {
                                askUserForUploadTargetSetting = new DracoonShareSetting(DracoonConversionItemProperties.ConversionType.MailBodyCrypto);
                            }
                            break;

                        default:
                            break;
                    }

                    if (askUserForUploadTargetSetting == null)
                    {
                        throw new DracoonAddInException("User has never defined an upload target.", Properties.Strings.AddInError_NeverChosenAnUploadTarget, AddInExceptionCauses.UserCanceledProcess);
                    }

                    // The new target is checked again through recursion. It repeats until a target
                    // passes or the user cancels, which throws.
                    return CheckTargetNode(type, askUserForUploadTargetSetting);
                }

                throw ex;
            }

            return shareSettingsForCheck;
        }

        #region mail/outlook functions
        /// <summary>
        /// 
        /// Updates the share settings of all conversion items and collects them in one list.
        /// 
        /// </summary>
        /// <param name="useSMSFunction">Flag whether the share passwords should be sent by sms.</param>
        /// <returns>All conversion items with updated share settings.</returns>
        private List<DracoonConversionItemProperties> UpdateItemShareSettings(bool useSMSFunction)
        {
            UpdateDLShareItems();

            UpdateULOnlyItems();

            UpdateULShareItems();

            List<DracoonConversionItemProperties> allConversionItems = GenerateAllTypeConversionItems();

            // Choices for settings
            if (useSMSFunction)
            {
                // if user use dlshare without upload at great position
                if (this.validULShareItems.Count > 0 || this.validDLShareItems.Count > 0 || this.validDLShareWithUploadItems.Count > 0)
                {
                    List<string> mobileNumbers = CheckSMSPasswordFunction();

                    foreach (DracoonConversionItemProperties item in allConversionItems)
                    {
                        // Every item, including ULOnly ones, gets the same number list.
                        item.SMSNumbers = mobileNumbers;
                    }
                }
            }

            return allConversionItems;
        }

        /// <summary>
        /// This help function is used to edit all download shares. This function have two possibilities.
        /// 
        /// The first possibility is called 'EncryptionMode' and controls if upload items are encrypted or not.
        /// The second possibility is called 'SettingSetMethode' and controls if the outlook item will be asked or the policies will be
        /// applied.
        /// 
        /// /// -> All successful steps must be accepted - user can back later
        /// 
        /// start -> 1. userinput Download and Upload/Cloud-penetration to store 
        ///    -> 1. a. store in unecnrypted cloud-penetration/folder
        ///    -> 1. b. store in encrypted cloud-penetration/folder (can be the same as in the download share)
        ///             -> 1. b. (1) If the download share connection changes to another encrypted penetration/folder, the user must be notified that the changes are only affected to the upload.        
        ///    
        /// -> ending at 1. : user input normal and crypto download share/cloud-penetration
        /// 
        /// </summary>
        private void UpdateDLShareItems()
        {
            if (this.validDLShareItems.Count == 0 && this.validDLShareWithUploadItems.Count == 0)
            {
                return;
            }

            GeneralOptions optionsGeneral = Globals.ThisAddIn.RegistrySettings.GetGeneralOptions();
            DLShareSettings dlShareSettings = Globals.ThisAddIn.RegistrySettings.GetDLShareSettings();
            EmailBodyCryptoSettings emailBodyCryptoSettings = Globals.ThisAddIn.RegistrySettings.GetEmailBodyCryptoSettings();

            var newShareSetting = new DracoonShareSetting(
                Globals.ThisAddIn.RegistrySettings.GetGeneralOptions().MailBodyCryptoEnabled.SettingValue ? 
                DracoonConversionItemProperties.ConversionType.MailBodyCrypto :
                DracoonConversionItemProperties.ConversionType.DLShareWithUpload);

            bool conversionItemsAreUsingPolicies = true;

            // if no policies -> try default settings
            if (
                (!optionsGeneral.MailBodyCryptoEnabled.SettingValue && dlShareSettings.SettingsSetBehavior.SettingValue == ShareSettingsSetTypes.AskAlways)
                || 
                (optionsGeneral.MailBodyCryptoEnabled.SettingValue && emailBodyCryptoSettings.SetBehavior.SettingValue == ShareSettingsSetTypes.AskAlways)
                )
            {
                WindowManualDownloadShare downloadSharePanel = new WindowManualDownloadShare(this.validDLShareWithUploadItems.Count > 0, this._containsEncryptedULItems, this._containsEncryptedShareItems);
                if (Classes.Utils.Util.ShowOwnerModalDialog(downloadSharePanel))
                {
                    newShareSetting = downloadSharePanel.settedSettings;
                    conversionItemsAreUsingPolicies = false;
                }
                else
                {
                    // Cancelling here stops the whole send through the UserCanceledProcess cause.
                    throw new DracoonAddInException("User has setting 'AskAlwaysForSettings' but he canceled the settings dialog for the mail.", AddInExceptionCauses.UserCanceledProcess);
                }
            }

            if (this.validDLShareWithUploadItems.Count > 0 && conversionItemsAreUsingPolicies)
            {
                var initialType = 
                    Globals.ThisAddIn.RegistrySettings.GetGeneralOptions().MailBodyCryptoEnabled.SettingValue ? 
                    DracoonConversionItemProperties.ConversionType.MailBodyCrypto :
                    DracoonConversionItemProperties.ConversionType.DLShareWithUpload;

                newShareSetting = CheckTargetNode(initialType, newShareSetting);
            }

            // Check if policy enforces password. If not: Ask user for a password information.
            if (!optionsGeneral.EnforcePassword.IsChangeAllowed && !optionsGeneral.EnforcePassword.SettingValue)
            {
                // Check if mail contains encrypted download shares
                if (this._containsEncryptedShareItems)
                {
                    Classes.Utils.Util.ShowMessageBox(Properties.Strings.AddInError_PasswordRequiredForEncryptedTargets_BlockedByPolicy_Dialog, Properties.Strings.AddInError_Caption, MessageBoxImage.Exclamation);

                    throw new DracoonAddInException("Password is not allowed by enforce password policy. But user want to share a encrypted share (from cloud).", "", AddInExceptionCauses.EncryptedTargetNotAllowedDuePolicy);
                }
                // Check if mail contains downloads that are encrypted in combination with encrypted on upload.
                else if (this._containsEncryptedULItems)
                {
                    Classes.Utils.Util.ShowMessageBox(Properties.Strings.AddInError_PasswordRequiredForEncryptedTargets_BlockedByPolicy_Dialog, Properties.Strings.AddInError_Caption, MessageBoxImage.Exclamation);

                    // Show the settings window for cleaning.
                    if (Classes.Utils.Util.ShowOwnerModalDialog(new WindowSettings(
                        WindowSettings.WindowUsageTypes.DefineDLShareWithUploadSettings,
                        _containsEncryptedULItems,
                        _containsEncryptedShareItems)))
                    {
                        newShareSetting = new DracoonShareSetting(
                            optionsGeneral.MailBodyCryptoEnabled.SettingValue ?
                            DracoonConversionItemProperties.ConversionType.MailBodyCrypto :
                            DracoonConversionItemProperties.ConversionType.DLShareWithUpload);
                        newShareSetting.UseDownloadPassword = true;
                    }
                    else
                    {
                        throw new DracoonAddInException("", Properties.Strings.AddInError_EncryptedTargetsNotAllowedButCanceled, AddInExceptionCauses.UserCanceledProcess);
                    }
                }

                // When passwords are forbidden, the dialog must end with no password. Choosing one
                // throws.
                if (newShareSetting.UseDownloadPassword)
                {
                    int usage = (int)WindowPasswordInput.Usage.SharePasswordWithoutEncryption;
                    string title = GetPasswordDialogTitle();
                    string infoMessage = GetPasswordDialogInfoMessage(false);
                    WindowPasswordInput customSetPasswordDialog = new WindowPasswordInput((WindowPasswordInput.Usage)usage, title, infoMessage);
                    if (Classes.Utils.Util.ShowOwnerModalDialog(customSetPasswordDialog))
                    {
                        newShareSetting.UseDownloadPassword = customSetPasswordDialog.UsePassword();
                        if (newShareSetting.UseDownloadPassword)
                        {
                            throw new DracoonAddInException("User was asked to use no share password (because is forbidden) but user still want's to use a password.", "", AddInExceptionCauses.UserCanceledProcess);
                        }
                    }
                    else
                    {
                        throw new DracoonAddInException("User was asked to use no share password (because is forbidden) but user canceled this asking dialog.", "", AddInExceptionCauses.UserCanceledProcess);
                    }
                }
            }
            else
            {
                //if user has use "edit setting -> ask only for password" or encrypted conversion item inside the mail
                if (
                    (this._containsEncryptedShareItems && !newShareSetting.UseDownloadPassword)
                    ||
                    (
                    !optionsGeneral.MailBodyCryptoEnabled.SettingValue && dlShareSettings.SettingsSetBehavior.SettingValue == ShareSettingsSetTypes.AskOnlySharePassword
                    ||
                    (optionsGeneral.MailBodyCryptoEnabled.SettingValue && emailBodyCryptoSettings.SetBehavior.SettingValue == ShareSettingsSetTypes.AskOnlySharePassword)
                    )
                    )
                {

                    int usage = this._containsEncryptedShareItems ? (int)WindowPasswordInput.Usage.SharePasswordWithEncryption : (int)WindowPasswordInput.Usage.SharePasswordWithoutEncryption;
                    string title = GetPasswordDialogTitle();
                    string infoMessage = GetPasswordDialogInfoMessage(this._containsEncryptedShareItems);
                    WindowPasswordInput customSetPasswordDialog = new WindowPasswordInput((WindowPasswordInput.Usage)usage, title, infoMessage);
                    if (Classes.Utils.Util.ShowOwnerModalDialog(customSetPasswordDialog))
                    {
                        newShareSetting.UseDownloadPassword = customSetPasswordDialog.UsePassword();

                        // always save password (also when UseDownloadPassoword is false)
                        newShareSetting.EncryptedDownloadPw = DPAPIUtils.Encrypt(customSetPasswordDialog.GetPassword());
                    }
                    else
                    {
                        throw new DracoonAddInException("User want to cancel sending process because he canceled the password dialog for usage 'AskOnlySharePassword' or because encrypted shares are included.", "", AddInExceptionCauses.UserCanceledProcess);
                    }
                }
                // An enforced password overrides the user's earlier choice of no password.
                if (optionsGeneral.EnforcePassword.SettingValue && !newShareSetting.UseDownloadPassword)
                {
                    int usage = this._containsEncryptedShareItems ? (int)WindowPasswordInput.Usage.SharePasswordWithEncryption : (int)WindowPasswordInput.Usage.SharePasswordWithoutEncryption;
                    string title = GetPasswordDialogTitle();
                    string infoMessage = GetPasswordDialogInfoMessage(this._containsEncryptedShareItems);
                    WindowPasswordInput customSetPasswordDialog = new WindowPasswordInput((WindowPasswordInput.Usage)usage, title, infoMessage);
                    if (Classes.Utils.Util.ShowOwnerModalDialog(customSetPasswordDialog))
                    {
                        newShareSetting.UseDownloadPassword = true;
                        newShareSetting.EncryptedDownloadPw = DPAPIUtils.Encrypt(customSetPasswordDialog.GetPassword());
                    }
                    else
                    {
                        throw new DracoonAddInException("User MUST set a password by policy but he canceled this process.", "", AddInExceptionCauses.UserCanceledProcess);
                    }
                }
                // This catches the case of the password flag being set with nothing stored, such
                // as from policy defaults.
                if (newShareSetting.UseDownloadPassword && string.IsNullOrWhiteSpace(newShareSetting.EncryptedDownloadPw))
                {
                    int usage = this._containsEncryptedShareItems ? (int)WindowPasswordInput.Usage.SharePasswordWithEncryption : (int)WindowPasswordInput.Usage.SharePasswordWithoutEncryption;
                    string title = GetPasswordDialogTitle();
                    string infoMessage = GetPasswordDialogInfoMessage(this._containsEncryptedShareItems);
                    WindowPasswordInput customSetPasswordDialog = new WindowPasswordInput((WindowPasswordInput.Usage)usage, title, infoMessage);
                    if (Classes.Utils.Util.ShowOwnerModalDialog(customSetPasswordDialog))
                    {
                        newShareSetting.UseDownloadPassword = customSetPasswordDialog.UsePassword();
                        if (newShareSetting.UseDownloadPassword)
                        {
                            newShareSetting.EncryptedDownloadPw = DPAPIUtils.Encrypt(customSetPasswordDialog.GetPassword());
                        }
                    }
                    else
                    {
                        throw new DracoonAddInException("User MUST set a password by policy but he canceled this process.", "", AddInExceptionCauses.UserCanceledProcess);
                    }
                }
            }

            // Both lists get the same settings. DLShare items keep their own node and expiry; see
            // UpdateDLShareOnlyItems.
            UpdateDLShareWithUploadItems(newShareSetting);

            UpdateDLShareOnlyItems(newShareSetting);
        }

        private string GetPasswordDialogInfoMessage(bool hasEncryptedConversionItems)
        {
            if (Globals.ThisAddIn.RegistrySettings.GetGeneralOptions().MailBodyCryptoEnabled.SettingValue)
            {
                return Properties.Strings.UI_Settings_MailBodyCrypto_MissingPW_Description;
            }

            if (Globals.ThisAddIn.RegistrySettings.GetGeneralOptions().EnforcePassword.IsChangeAllowed)
            {
                if (hasEncryptedConversionItems)
                {
                    return Properties.Strings.UI_PasswordInputForShares_EnforePassword_Description;
                }
                return Properties.Strings.UI_PasswordInputForShares_ChooseAllowed_Description;
            }
            else
            {
                if (Globals.ThisAddIn.RegistrySettings.GetGeneralOptions().EnforcePassword.SettingValue)
                {
                    return Properties.Strings.UI_PasswordInputForShares_EnforePassword_Description;
                }
                return Properties.Strings.UI_PasswordInputForShares_NoEnforePassword_Description;
            }
        }

        private string GetPasswordDialogTitle()
        {
            if (Globals.ThisAddIn.RegistrySettings.GetGeneralOptions().EnforcePassword.IsChangeAllowed)
            {
                if (Globals.ThisAddIn.RegistrySettings.GetDLShareSettings().SettingsSetBehavior.SettingValue == ShareSettingsSetTypes.AskOnlySharePassword ||
                    Globals.ThisAddIn.RegistrySettings.GetEmailBodyCryptoSettings().SetBehavior.SettingValue == ShareSettingsSetTypes.AskOnlySharePassword)
                {
                    return Properties.Strings.UI_PasswordInputForShares_Title;
                }
            }
            else
            {
                if (!Globals.ThisAddIn.RegistrySettings.GetGeneralOptions().EnforcePassword.SettingValue)
                {
                    return Properties.Strings.UI_PasswordInputForShares_Prohibited_Title;
                }
            }
            return Properties.Strings.UI_PasswordInput_Title;
        }

        /// <summary>
        /// This function iterates through all selected download shares with upload and upload and sets
        /// the last defined download share settings for this items.
        /// 
        /// This function is used when selecting the 'AskAlwaysForSettings' or the 'edit SettingsSetMethode -> ask for password'.
        /// </summary>
        /// <param name="shareSettings">The share settings which should be applied.</param>
        private void UpdateDLShareWithUploadItems(DracoonShareSetting shareSettings)
        {
            foreach (DracoonConversionItemProperties conversionItem in this.validDLShareWithUploadItems)
            {
                // Each item gets its own clone, so later per-item changes do not reach the others.
                conversionItem.ShareSettings = shareSettings.Clone();

                if (!string.IsNullOrWhiteSpace(conversionItem.LocalFilePath))
                {
                    FileInfo fileInfo = new FileInfo(conversionItem.LocalFilePath);
                    if (fileInfo.Exists)
                        conversionItem.FileSize = fileInfo.Length;
                }

                if (conversionItem.Type == DracoonConversionItemProperties.ConversionType.MailBodyCrypto)
                {
                    conversionItem.ShareSettings.ShareNotes = string.Format(Properties.Strings.Text_MailBodyCrypto_UploadNote, Globals.ThisAddIn.RegistrySettings.GetInstabrandSettings().ProductName.SettingValue);
                }
            }
        }

        /// <summary>
        /// This function iterates through all selected download shares and upload (only the item with the parameter
        /// 'DLShare' and also in the 'ManualChoosenDownloadUploadSettings'-method).
        /// </summary>
        /// <param name="shareSettings">The share settings which should be applied.</param>
        private void UpdateDLShareOnlyItems(DracoonShareSetting shareSettings)
        {
            foreach (DracoonConversionItemProperties conversionItem in this.validDLShareItems)
            {
                DracoonShareSetting newShareSetting = shareSettings.Clone();
                // Node, encryption and any expiry belong to the existing share and are kept from
                // the item's previous settings.
                newShareSetting.NodeId = conversionItem.ShareSettings.NodeId;
                newShareSetting.NodePath = conversionItem.ShareSettings.NodePath;
                newShareSetting.NodeIsEncrypted = conversionItem.ShareSettings.NodeIsEncrypted;
                if (conversionItem.ShareSettings.Expires)
                {
                    newShareSetting.Expires = true;
                    newShareSetting.ExpirationDate = conversionItem.ShareSettings.ExpirationDate;
                }

                conversionItem.ShareSettings = newShareSetting;
            }
        }

        /// <summary>
        /// This function iterates through all items with the parameter 'UploadOnly' and sets the last defined settings for this items.
        /// This function is used when selecting the 'AskAlwaysForSettings' method.
        /// </summary>
        private void UpdateULOnlyItems()
        {
            if (this.validULOnlyItems.Count == 0)
                return;

            DracoonShareSetting shareSelectedSettings = new DracoonShareSetting(DracoonConversionItemProperties.ConversionType.ULOnly);

            bool hasUploadTargetBeenChecked = false;

            // set default
            if (Globals.ThisAddIn.RegistrySettings.GetULSettings().AskAlwaysForSettings.SettingValue)
            {
                ObservableCollection<ShareInfoContainer> confirmableAttachments = new ObservableCollection<ShareInfoContainer>();

                foreach (DracoonConversionItemProperties item in this.validULOnlyItems)
                {
                    System.Windows.Media.ImageSource tempImageSource = ImageHandler.ConvertBitmapToBitmapImage(ImageHandler.GetIconForFile(item.DisplayName, ImageHandler.ShellIconSize.SmallIcon));
                    confirmableAttachments.Add(
                        new ShareInfoContainer(item.DisplayName, item.DisplayName, tempImageSource, true)
                        {
                            AttachmentAssociation = item.AttachmentUpload
                        }
                    );
                }

                // get setting for file
                WindowUploadOnly askForUploadSettings = new WindowUploadOnly(confirmableAttachments);
                if (Classes.Utils.Util.ShowOwnerModalDialog(askForUploadSettings))
                {
                    shareSelectedSettings = askForUploadSettings.settedSettings;
                    hasUploadTargetBeenChecked = true;// WindowSettings.CheckUploadTarget not needed
                }
                else
                {
                    throw new DracoonAddInException("User has aborted the upload of [" + confirmableAttachments.Count + "] attached files... He canceled the [AskAlwaysForSettings] option...", "", AddInExceptionCauses.UserCanceledProcess);
                }

                // The loop runs backwards so that RemoveAt does not shift indices still to be
                // visited. Items the user dropped in the dialog are removed.
                for (int index = validULOnlyItems.Count - 1; index >= 0; index--)
                {
                    bool foundInConfirmables = false;
                    foreach (ShareInfoContainer attachment in confirmableAttachments)
                    {
                        if (this.validULOnlyItems[index].AttachmentUpload == attachment.AttachmentAssociation)
                        {
                            foundInConfirmables = true;
                        }
                    }
                    if (!foundInConfirmables)
                    {
                        this.validULOnlyItems.RemoveAt(index);
                    }
                }
            }


            foreach (DracoonConversionItemProperties item in this.validULOnlyItems)
            {
                // Attachments are written to temp files only after the user confirmed, so rejected
                // ones are never copied.
                item.LocalFilePath = FileHandler.SaveAttachmentToTemporaryFile(item.AttachmentUpload);
                FileInfo fileInfo = new FileInfo(item.LocalFilePath);
                if (fileInfo.Exists)
                    item.FileSize = fileInfo.Length;

                // Check if this action will be performed with the default setting.
                if (!hasUploadTargetBeenChecked)
                {
                    shareSelectedSettings = CheckTargetNode(DracoonConversionItemProperties.ConversionType.ULOnly, shareSelectedSettings);

                    hasUploadTargetBeenChecked = true;
                }

                item.ShareSettings = shareSelectedSettings.Clone();
            }
        }

        /// <summary>
        /// Not implemented yet.
        /// </summary>
        private void UpdateULShareItems()
        {

        }

        #endregion

        #region sms

        /// <summary>
        /// Help Function to decide if a SMS function is required!
        /// </summary>
        /// <returns>List of mobile numbers in 'string'</returns>
        private List<string> CheckSMSPasswordFunction()
        {
            List<SmsRecipient> forSmsChosenRecipients = new List<SmsRecipient>();
            List<string> forSmsLinkElements = new List<string>();

            int encryptedConversionItems = 0;
            string encryptedDownloadPassword = "";

            // Check share items
            foreach (DracoonConversionItemProperties conversionItem in this.validDLShareItems)
            {
                if (conversionItem.ShareSettings.NodeIsEncrypted)
                {
                    encryptedConversionItems++;
                    // The first encrypted item's password is shown in the hint. The rest are
                    // assumed to use the same one.
                    if (encryptedDownloadPassword.Length == 0)
                    {
                        encryptedDownloadPassword = DPAPIUtils.Decrypt(conversionItem.ShareSettings.EncryptedDownloadPw);
                    }

                }
                else if (conversionItem.ShareSettings.UseDownloadPassword)
                {
                    forSmsLinkElements.Add(conversionItem.DisplayName);
                }
            }

            // Check upload share items
            foreach (DracoonConversionItemProperties conversionItem in this.validDLShareWithUploadItems)
            {
                if (conversionItem.ShareSettings.NodeIsEncrypted)
                {
                    encryptedConversionItems++;
                    if (encryptedDownloadPassword.Length == 0)
                    {
                        encryptedDownloadPassword = DPAPIUtils.Decrypt(conversionItem.ShareSettings.EncryptedDownloadPw);
                    }

                }
                else if (conversionItem.ShareSettings.UseDownloadPassword)
                {
                    forSmsLinkElements.Add(conversionItem.DisplayName);
                }
            }

            //Check too upload only items 
            foreach (DracoonConversionItemProperties conversionItem in this.validULShareItems)
            {
                if (conversionItem.ShareSettings.UseDownloadPassword)
                {
                    forSmsLinkElements.Add(conversionItem.DisplayName);
                }
            }

            // Use all encryted items when all item types are unencrypted with sms function.
            if (this.validDLShareItems.Count + this.validDLShareWithUploadItems.Count == encryptedConversionItems)
            {
                if (this.validDLShareItems.Count > 0 || this.validDLShareWithUploadItems.Count > 0)
                {
                    Ui.WindowControls.WindowEncryptionSMSInfo encrypionHint = null;
                    encrypionHint = new Ui.WindowControls.WindowEncryptionSMSInfo(Properties.Strings.UI_EncryptionSMSInfo_Message, encryptedDownloadPassword);
                    bool? hint = encrypionHint.ShowDialog();
                    // Only an explicit false aborts the send. A null result goes on.
                    if (hint == false)
                    {
                        throw new DracoonAddInException("Sms was enabled and only encrypted download shares are included. The user aborted sending in info dialog.", "", AddInExceptionCauses.UserCanceledProcess);
                    }
                }
            }

            // Show mobile numbers to user when its required (minimum one element required).
            if (forSmsLinkElements.Count > 0)
            {
                try
                {
                    bool needsMobileNumbers = false;

                    // Check mobile numbers
                    foreach (Recipient recipient in this.GetOutlookItemRecipients())
                    {
                        try
                        {
                            // Region address
                            AddressEntry addressEntry = recipient.AddressEntry;
                            AddressEntry recipientAsentry = recipient.AddressEntry;

                            ExchangeUser exchangeUser = addressEntry.GetExchangeUser();
                            ContactItem contact = recipientAsentry.GetContact();

                            string emailAddress = recipientAsentry.Address;
                            var userAccessProperties = recipient.PropertyAccessor;
                            if (userAccessProperties is PropertyAccessor)
                            {
                                emailAddress = userAccessProperties.GetProperty(PR_SMTP_ADDRESS).ToString();
                            }

                            PhoneNumberUtil phoneUtil = PhoneNumberUtil.getInstance();

                            // An Exchange user's mobile number comes first, then the business
                            // number. Contact fields are used only if neither is valid.
                            if (exchangeUser != null)
                            {
                                string mobileNumber = null;
                                // A recipient whose number is found here is skipped by the contact
                                // lookup and the prompt.
                                if (Util.IsValidPhoneNumber(exchangeUser.MobileTelephoneNumber))
                                {
                                    mobileNumber = exchangeUser.MobileTelephoneNumber;
                                }
                                else if (Util.IsValidPhoneNumber(exchangeUser.BusinessTelephoneNumber))
                                {
                                    mobileNumber = exchangeUser.BusinessTelephoneNumber;
                                }

                                if (mobileNumber != null && mobileNumber.Length > 0)
                                {
                                    forSmsChosenRecipients.Add(
                                        new SmsRecipient()
                                        {
                                            Email = emailAddress,
                                            MobileNumber = mobileNumber,
                                            AssociatedAddressEntry = recipientAsentry
                                        }
                                    );
                                    continue;
                                }
                            }

                            // Second check
                            if (contact != null)
                            {
                                string mobileNumber = null;
                                if (Util.IsValidPhoneNumber(contact.MobileTelephoneNumber))
                                {
                                    mobileNumber = contact.MobileTelephoneNumber;
                                }
                                else if (Util.IsValidPhoneNumber(contact.BusinessTelephoneNumber))
                                {
                                    mobileNumber = contact.BusinessTelephoneNumber;
                                }
                                else if (Util.IsValidPhoneNumber(contact.Business2TelephoneNumber))
                                {
                                    mobileNumber = contact.Business2TelephoneNumber;
                                }
                                else if (Util.IsValidPhoneNumber(contact.HomeTelephoneNumber))
                                {
                                    mobileNumber = contact.HomeTelephoneNumber;
                                }

                                if (mobileNumber != null && mobileNumber.Length > 0)
                                {
                                    forSmsChosenRecipients.Add(
                                        new SmsRecipient()
                                        {
                                            Email = emailAddress,
                                            MobileNumber = mobileNumber,
                                            AssociatedAddressEntry = recipientAsentry
                                        }
                                    );
                                    continue;
                                }
                            }

                            LOG.Debug("Found that the recipient [" + emailAddress + "] has no phone number... User input is required.");

                            // A recipient with no valid number gets an empty entry, which the user
                            // fills in through WindowMobileNumber.
                            needsMobileNumbers = true;
                            forSmsChosenRecipients.Add(
                                new SmsRecipient()
                                {
                                    Email = emailAddress,
                                    MobileNumber = "",
                                    AssociatedAddressEntry = recipientAsentry
                                }
                            );
                        }
                        catch (Exception ex)
                        {
                            // An error on one recipient leaves that recipient out of the list
                            // without stopping the others.
                            Config.LogException(LOG, "Error on finding the mobile number for [" + recipient.Address + "].", ex);
                        }
                    }

                    if (needsMobileNumbers)
                    {
                        WindowMobileNumber mobileNumberPanel = new WindowMobileNumber(forSmsChosenRecipients, forSmsLinkElements);
                        {
                            bool? state = mobileNumberPanel.ShowDialog();
                            if (state == true)
                            {
                                return mobileNumberPanel.ReturnSmsNumbers;
                            }
                            else
                            {
                                throw new DracoonAddInException("The user has not completely entered the required mobile numbers for sms sending.", Properties.Strings.AddInError_SmsNumbersMissing, AddInExceptionCauses.UserCanceledProcess);
                            }
                        }
                    }
                }
                catch (DracoonAddInException ex)
                {
                    // Cancellation is rethrown without a message box. Other add-in errors are
                    // shown to the user first.
                    if (ex.Cause != AddInExceptionCauses.UserCanceledProcess)
                        Util.ShowMessageBox(ex.LocalizedErrorMessage, Properties.Strings.AddInError_SmsNumbersMissingTitle, MessageBoxImage.Hand);
                    throw ex;
                }
            }

            // If all numbers were found, no dialog is shown and the numbers are taken from the
            // resolved recipients.
            return Util.ToMobileNumbers(forSmsChosenRecipients);
        }
        #endregion
    }
}
