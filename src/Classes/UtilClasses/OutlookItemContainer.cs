/*
 * Wraps one Outlook mail, appointment or meeting item, taken from a passed object or from the
 * active window, and offers the operations the add-in needs on it whatever its type. Every
 * accessor branches on whichever of the three item fields is set, and the constructors set at most
 * one, so an unrecognised object leaves all three null. The central flow inserts a share link into
 * the item body through the Word editor and records the share as JSON in a numbered user property.
 * It can then open the progress dialog that processes the item's valid shares, after an optional
 * SMS password check.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Office.Interop.Outlook;
using Microsoft.Office.Interop.Word;
using MELNORIX.Properties;
using MELNORIX.Ui;
using System.Reflection;
using MELNORIX.Ui.UiModels;
using Newtonsoft.Json;
using Svg;
using System.Windows;
using System.Windows.Interop;
using System.Runtime.ExceptionServices;
using System.Security;
using MELNORIX.Classes.Exceptions;
using log4net;

namespace MELNORIX.Classes.UtilClasses
{
    /// <summary>
    /// Container class for all Outlook specific stuff. (Covers meetings and appointments also!)
    /// </summary>
    public partial class OutlookItemContainer
    {
        private static readonly ILog LOG = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Reset to empty whenever an item is selected, and replaced by
        /// HasValidDataspaceAttachments and StartDataspaceConversionForThisItem.
        /// </summary>
        public List<MailDataspaceAttachmentProperties> ValidDataspaceAttachments { get; private set; }

        /// <summary>
        /// At most one of these three is set. Each method picks its branch by which one is
        /// non-null, and all three null means there is no usable item.
        /// </summary>
        private MailItem mailItem;
        private AppointmentItem appointmentItem;
        private MeetingItem meetingItem;

        public bool isOnlyForUpload;

        public OutlookItemContainer(object outlookItem)
        {
            SelectOutlookItem(outlookItem);
        }

        public OutlookItemContainer()
        {
            // With no item given, the item comes from the active Outlook window; a null result
            // leaves all item fields null.
            SelectOutlookItem(SelectActiveRequiredItem());
        }

        /// <summary>
        /// An inspector window yields its open item, and an explorer yields the inline reply in its
        /// reading pane, which may be null. The attributes let the catch also handle
        /// corrupted-state exceptions from the COM calls. The fallback then retries only the
        /// inspector case, and anything else returns null.
        /// </summary>
        [HandleProcessCorruptedStateExceptions, SecurityCritical]
        private object SelectActiveRequiredItem()
        {
            try
            {
                if (Globals.ThisAddIn.Application.ActiveWindow() is Inspector)
                    return (Globals.ThisAddIn.Application.ActiveWindow() as Inspector).CurrentItem;
                if (Globals.ThisAddIn.Application.ActiveWindow() is Explorer)
                    return (Globals.ThisAddIn.Application.ActiveWindow() as Explorer).ActiveInlineResponse;
            }
            catch (System.Exception _) 
            {
                if (Globals.ThisAddIn.Application.ActiveWindow() is Inspector)
                    return (Globals.ThisAddIn.Application.ActiveWindow() as Inspector).CurrentItem;
            }
            return null;
        }

        private void SelectOutlookItem(dynamic item)
        {
            // The is checks on the dynamic value select the COM interface. Each field is set
            // before logging because SelectItemIdentifier reads it.
            if (item is MailItem)
            {
                mailItem = item as MailItem;
                LOG.Debug("Loaded an Outlook.MailItem [" + SelectItemIdentifier() + "]");
            }
            else if (item is AppointmentItem)
            {
                appointmentItem = item as AppointmentItem;
                LOG.Debug("Loaded an Outlook.AppointmentItem [" + SelectItemIdentifier() + "]");
            }
            else if (item is MeetingItem)
            {
                meetingItem = item as MeetingItem;
                LOG.Debug("Loaded an Outlook.MeetingItem [" + SelectItemIdentifier() + "]");
            }

            // Reset on every selection so the list is never null before
            // HasValidDataspaceAttachments runs.
            ValidDataspaceAttachments = new List<MailDataspaceAttachmentProperties>();
        }

        public bool IsEmbeddedAttachment(string attachmentName)
        {
            // This is a plain substring search over the HTML body, so the name counts wherever it
            // occurs, including in visible text. Appointments and meetings always give false.
            if (mailItem != null && mailItem.HTMLBody.Contains(attachmentName))
                return true;
            return false;
        }

        private string SelectItemIdentifier()
        {
            string identifier = "";
            // Any exception is swallowed. With no item, GetOutlookItemRecipients returns null, the
            // foreach throws, and the result becomes NA. A mail to two people gives e.g.
            // "MailItem, Recipients: X Y".
            try
            {
                var recipients = "Recipients:";
                foreach (Recipient recipient in GetOutlookItemRecipients())
                {
                    recipients += " " + recipient.Name;
                }
                if (mailItem != null)
                {
                    identifier = "MailItem, " + recipients;
                }
                else if (appointmentItem != null)
                {
                    identifier = "AppointmentItem, " + recipients;
                }
                else if (meetingItem != null)
                {
                    identifier = "MeetingItem, " + recipients;
                }
            }
            catch (System.Exception _) { }
            if (string.IsNullOrEmpty(identifier))
            {
                identifier = "NA";
            }
            return identifier;
        }

        public void TryToSetMeetingRTFBodyFromAppointmentRTFBody()
        {
            if (meetingItem != null)
            {
                // Passing false keeps the associated appointment out of the calendar. Its RTF body
                // then overwrites the meeting's, and other item types are left unchanged.
                AppointmentItem appointItem = (AppointmentItem)meetingItem.GetAssociatedAppointment(false);
                meetingItem.RTFBody = appointItem.RTFBody;
            }
        }

        public bool HasValidDataspaceAttachments()
        {
            if (mailItem != null || appointmentItem != null || meetingItem != null)
            {
                // Recomputes the share list on each call and stores it in
                // ValidDataspaceAttachments before counting.
                ValidDataspaceAttachments = GetValidDataspaceShares();
                if (ValidDataspaceAttachments.Count > 0)
                {
                    LOG.Debug("The item [" + SelectItemIdentifier() + "] has " + ValidDataspaceAttachments.Count + " valid share links included.");
                    return true;
                }
                LOG.Info("The item [" + SelectItemIdentifier() + "] hasn't valid share links included. Ignoring this item (The sending will NOT be canceled)");
            }
            LOG.Info("The item [" + SelectItemIdentifier() + "] has no valid Outlook.Item association. Ignoring this item (The sending will NOT be canceled)");
            return false;
        }

        /// <summary>
        /// Meeting items count as read-only in every case, mails once they are sent, and a
        /// container with no item too. Unsent mails and any appointment are editable.
        /// </summary>
        public bool IsOnlyReadMode() 
        {
            if (meetingItem != null)
                return true;
            if (mailItem != null && mailItem.Sent)
                return true;
            if (mailItem == null && appointmentItem == null && meetingItem == null)
                return true;
            return false;
        }

        public void RemoveAttachments(List<Attachment> attachmentsToRemove)
        {
            // Each attachment is removed by its own Index from whichever item is loaded; with no
            // item loaded, only the log line is written.
            foreach (Attachment attachment in attachmentsToRemove)
            {
                LOG.Debug("Removing the attachment " + attachment.DisplayName + " from item [" + SelectItemIdentifier() + "]");
                if (mailItem != null)
                    mailItem.Attachments.Remove(attachment.Index);
                else if (appointmentItem != null)
                    appointmentItem.Attachments.Remove(attachment.Index);
                else if (meetingItem != null)
                    meetingItem.Attachments.Remove(attachment.Index);
            }
        }

        public bool AddDataspaceAttachmentShareToOutlookItemText(MailDataspaceAttachmentProperties shareProps)
        {
            LOG.Debug("Initialize the insertion to the mail text of the file " + shareProps.DisplayName);
            try
            {
                // The property count taken before this share is stored becomes its identifier and
                // ties the hyperlink address to the user property. With 3 existing properties, the
                // link address ends in "3 " plus the suffix text, and SetMailItemProperties writes
                // property number 3. That call adds a property when none of that name exists, so a
                // following call counts one more.
                int numberOfProperties = GetOutlookItemUserProperties().Count;
                Document focusedDoc = SelectCurrentDocumentInspector();
                // BeginningOfMail collapses the selection to the document start; otherwise text
                // goes in at the user's cursor.
                if (Globals.ThisAddIn.RegistrySettings.GetGeneralOptions().InsertIntoMailPosition.SettingValue == OaiConfiguration.InsertIntoMailPositionTypes.BeginningOfMail)
                {
                    // Setze den Cursor an den Anfang des DOM...
                    focusedDoc.Application.ActiveDocument.Range(start: 0, end: 0).Select();
                    LOG.Debug("The insert position for the shared files are at the beginning of the mail.");
                }
                else
                {
                    LOG.Debug("The insert position for the shared files are at the current cursor position.");
                }
                if (CanUseFormattedSharedLinks()) // ########### HTML MAIL ############
                {
                    string filePath = null;
                    InlineShape inlineShape = null;
                    try
                    {
                        // Upload-account entries get no file icon. For others, the extension icon
                        // is saved to a temp file only so Word can embed it (SaveWithDocument
                        // true, not linked), and the file is then deleted.
                        if (shareProps.PropertyType != MailDataspaceAttachmentProperties.Type.UploadAccount)
                        {
                            filePath = FileHandler.SaveBitmapToTemporaryFile(ImageHandler.GetIconForExtension(shareProps.DisplayName));
                            var inlineShapes = focusedDoc.Application.ActiveDocument.InlineShapes;
                            // The picture goes at the end of the current selection. The pre-text
                            // is then inserted before the selected icon and the cursor collapsed
                            // after it, so the hyperlink follows the icon.
                            inlineShape = inlineShapes.AddPicture(filePath, false, true, focusedDoc.Range(start: focusedDoc.Application.Selection.Range.End, end: focusedDoc.Application.Selection.Range.End));
                            inlineShape.Range.Select();
                            focusedDoc.Application.Selection.Range.InsertBefore(Utils.GenerateLinkPreText(shareProps));
                            focusedDoc.Application.ActiveDocument.Range(start: inlineShape.Range.End, end: inlineShape.Range.End).Select();
                            FileHandler.DeleteTemporaryFile(filePath);
                            LOG.Debug("Successfully added the windows associated icon for the shared file " + shareProps.DisplayName);
                        }
                    }
                    catch (System.Exception eLink)
                    {
                        // A failed icon is only logged; the hyperlink is still inserted below.
                        Config.LogException(LOG, "Can not add the icon for the shared file " + shareProps.DisplayName, eLink);
                    }
                    LOG.Debug("Inserting the hyperlink into the mail text for " + shareProps.DisplayName);
                    // The address carries the element identifier and the running number, matching
                    // the ElementIdentifier set in SetMailItemProperties. The display text follows
                    // the configured link style.
                    var hyperlink = focusedDoc.Application.ActiveDocument.Hyperlinks.Add(focusedDoc.Application.Selection.Range, Config.MAILTEXTELEMENT_IDENTIFIER + numberOfProperties + " " + Strings.itemlink_additional_text_part, Missing.Value, Missing.Value, Utils.GenerateHyperlinkDisplayName(shareProps, shareProps.DisplayName, Globals.ThisAddIn.RegistrySettings.GetGeneralOptions().InsertLinkStyle.SettingValue), Missing.Value);
                    hyperlink.Range.Font.Name = focusedDoc.Application.Selection.Font.Name; //Force to use correct font if copy style formatting
                    hyperlink.Range.Font.Size = focusedDoc.Application.Selection.Font.Size; //Force to use correct font if copy style formatting
                    hyperlink.Range.Select();
                    // Selecting the new hyperlink and inserting before it puts the upload-account
                    // pre-text, or a single space, in front of the link. The selection is then
                    // collapsed to its end and a line break added, so the next share starts on a
                    // new line.
                    if (shareProps.PropertyType == MailDataspaceAttachmentProperties.Type.UploadAccount)
                        focusedDoc.Application.Selection.Range.InsertBefore(Utils.GenerateLinkPreText(shareProps) + " ");
                    else
                        focusedDoc.Application.Selection.Range.InsertBefore(" ");
                    focusedDoc.Range(focusedDoc.Application.Selection.Range.End, focusedDoc.Application.Selection.Range.End).Select();
                    focusedDoc.Application.Selection.InsertBreak(Type: WdBreakType.wdLineBreak); //used for a newline (the '\n' was ignored in the html code before...)
                    focusedDoc.Application.ActiveDocument.Range(focusedDoc.Application.Selection.Range.End, focusedDoc.Application.Selection.Range.End).Select();
                    LOG.Debug("Successfully added the hyperlink into the mail text for " + shareProps.DisplayName);
                }
                else // ###################### TEXT MAIL ################
                {
                    LOG.Debug("Inserting the link (plain) into the mail text for " + shareProps.DisplayName);
                    // Plain bodies get the pre-text and the full link text as one line, always in
                    // Full style whatever style is configured.
                    focusedDoc.Application.Selection.InsertAfter(Utils.GenerateLinkPreText(shareProps) + Utils.GenerateHyperlinkDisplayName(shareProps, shareProps.DisplayName, OaiConfiguration.InsertLinkStyleTypes.Full) + "\n");
                    LOG.Debug("Successfully added the link (plain) into the mail text for " + shareProps.DisplayName);
                }
                // The share is stored only after its text was inserted; any failure above skips
                // this step and returns false.
                SetMailItemProperties(numberOfProperties, shareProps);
                // Non-meeting appointments process their shares at once, without the SMS step.
                if (IsInstantDataspaceConversionRequired())
                    StartDataspaceConversionForThisItem(false, GetValidDataspaceShares());
                return true;
            }
            catch (System.Exception e)
            {
                Config.LogException(LOG, "Error by adding the shared file into the text of the item [" + SelectItemIdentifier() + "]", e);
                return false;
            }
        }

        public bool CanUseFormattedSharedLinks()
        {
            // A mail is judged by its BodyFormat: only plain text rejects formatting, while HTML
            // and RTF accept it.
            if (mailItem != null)
            {
                if (mailItem.BodyFormat == OlBodyFormat.olFormatPlain)
                {
                    LOG.Debug("The item [" + SelectItemIdentifier() + "] is in plain text format...");
                    return false;
                }
                LOG.Debug("The item [" + SelectItemIdentifier() + "] can use formated text...");
                return true;
            }
            if (appointmentItem != null)
            {
                try
                {
                    // Appointments and meetings have no format flag checked here. Reading the Word
                    // selection font serves as a probe, and any exception is taken to mean plain
                    // text.
                    var fontName = SelectCurrentDocumentInspector().Application.Selection.Font.Name;
                }
                catch (System.Exception _)
                {
                    LOG.Debug("The item [" + SelectItemIdentifier() + "] is in plain text format...");
                    return false;
                }
                LOG.Debug("The item [" + SelectItemIdentifier() + "] can use formated text...");
                return true;
            }
            if (meetingItem != null)
            {
                try
                {
                    var fontName = SelectCurrentDocumentInspector().Application.Selection.Font.Name;
                }
                catch (System.Exception _)
                {
                    LOG.Debug("The item [" + SelectItemIdentifier() + "] is in plain text format...");
                    return false;
                }
                LOG.Debug("The item [" + SelectItemIdentifier() + "] can use formated text...");
                return true;
            }
            LOG.Debug("The item [" + SelectItemIdentifier() + "] is in plain text format...");
            return false;
        }

        [HandleProcessCorruptedStateExceptions, SecurityCritical]
        public Document SelectCurrentDocumentInspector()
        {
            // The inline reply in the main window's reading pane wins over the item's own
            // inspector. Errors there, such as no active explorer, are ignored, and the item's
            // inspector is used instead.
            Explorer explorer = Globals.ThisAddIn.Application.ActiveExplorer();
            Document myDoc = null;
            try
            {
                if (explorer.ActiveInlineResponse != null)
                {
                    if (explorer.ActiveInlineResponseWordEditor is Document activeInlineResponseWordEditor)
                        myDoc = activeInlineResponseWordEditor;
                }
            }
            catch (System.Exception _) { }
            if (myDoc == null)
            {
                if (mailItem != null)
                {
                    // Activation errors are ignored and the editor is returned either way; as
                    // gives null if WordEditor is not a Word document.
                    Inspector localinspector = mailItem.GetInspector;
                    try
                    {
                        localinspector.Activate();
                    }
                    catch (System.Exception _) { }
                    return localinspector.WordEditor as Document;
                }
                if (appointmentItem != null)
                    return appointmentItem.GetInspector.WordEditor as Document;
                if (meetingItem != null)
                    return meetingItem.GetInspector.WordEditor as Document;
            }
            else
            {
                return myDoc;
            }
            // Reached only when no item is loaded and no inline response editor was found.
            throw new System.Exception("No valid inspector could be used!");
        }

        public void SetMailItemProperties(int identifier, MailDataspaceAttachmentProperties mailProps)
        {
            UserProperties properties = GetOutlookItemUserProperties();
            // Property names are the prefix plus the identifier; an existing property is reused
            // and its value overwritten.
            if (properties.Find(Config.MAILITEM_PROPERTY_DATASPACEMAILPROPS + identifier, Type.Missing) == null)
            {   // Add a new property...
                properties.Add(Config.MAILITEM_PROPERTY_DATASPACEMAILPROPS + identifier, OlUserPropertyType.olText, false);
            }
            // Set before serialising so that the stored JSON includes the identifier text matching
            // the hyperlink address, e.g. "3 " plus the suffix.
            mailProps.ElementIdentifier = identifier.ToString() + " " + Strings.itemlink_additional_text_part;
            var seralizedMailProps = JsonConvert.SerializeObject(mailProps);
            properties[Config.MAILITEM_PROPERTY_DATASPACEMAILPROPS + identifier].Value = seralizedMailProps;
            LOG.Debug("Added successfully the share file properties to the item [" + SelectItemIdentifier() + "]");
        }

        public UserProperties GetOutlookItemUserProperties()
        {
            if (mailItem != null)
            {
                return mailItem.UserProperties;
            }
            if (appointmentItem != null)
            {
                return appointmentItem.UserProperties;
            }
            if (meetingItem != null)
            {
                return meetingItem.UserProperties;
            }
            // A missing item throws here, unlike GetOutlookItemRecipients, which returns null.
            // Callers such as AddDataspaceAttachmentShareToOutlookItemText therefore fall into
            // their catch.
            throw new System.Exception("Can't select the user properties!");
        }

        public Recipients GetOutlookItemRecipients()
        {
            if (mailItem != null)
            {
                return mailItem.Recipients;
            }
            if (appointmentItem != null)
            {
                return appointmentItem.Recipients;
            }
            if (meetingItem != null)
            {
                return meetingItem.Recipients;
            }
            return null;
        }

        public void StartDataspaceConversionForThisItem(bool withSmsFunction, List<MailDataspaceAttachmentProperties> shareItemList)
        {
            // The list is replaced before the checks, so it holds the given shares even when
            // nothing else happens.
            ValidDataspaceAttachments = shareItemList;
            List<string> cancelledSendingList = new List<string>();
            // Nothing happens without shares or without a valid login. A missing SMS recipient
            // shows an error and the progress dialog is not opened.
            if (ValidDataspaceAttachments.Count > 0 && Utils.CheckValidLoginState())
            {
                if (withSmsFunction)
                {
                    try
                    {
                        // The returned list is handed to the progress dialog; without SMS it stays
                        // empty.
                        cancelledSendingList = Globals.ThisAddIn.CheckSendSharingPasswordViaSmsRequired(this);
                    }
                    catch (MissingSmsRecipient ex)
                    {
                        Config.LogException(LOG, "SMS numbers are missing for some recipients", ex);
                        Utils.ShowOwnerModalDialog(new ShareInfoDialog(new List<ShareInfoMessageContainer>()
                        {
                            new ShareInfoMessageContainer()
                            {
                                FileName = "SMS Error",
                                Message = ex.displayableErrorMessage,
                                MessageIcon = ImageHandler.GenerateColoredBitmapImageFromSvgBytes(Config.SVGCOLOR_ONLY_RED, Resources.ico_login_error, 16)
                            }
                        }, ShareInfoDialog.ShareInfoDialogUsage.ShareCreationError));
                        return;
                    }
                    
                }
                Utils.ShowOwnerModalDialog(new AttachmentHandlingProgressDialog(this, cancelledSendingList));
            }
        }

        private bool IsInstantDataspaceConversionRequired()
        {
            // Only an appointment that is not a meeting qualifies; mails and meeting items return
            // false.
            if (appointmentItem != null && appointmentItem.MeetingStatus == OlMeetingStatus.olNonMeeting)
                return true;
            return false;
        }
    }
}
