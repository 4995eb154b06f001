/*
 * Turns each pending share placeholder of an Outlook item into a live share link, running on a
 * BackgroundWorker. HandleAttachmentsEvent loops over the item's conversion list and hands each
 * entry to HandleCurrentDataspaceAttachment. That method may first upload the local temporary file
 * through HandleNewUpload, then creates an upload or download share and writes the returned access
 * key into the mail's Word document. Failures come back as DracoonAddInException values rather
 * than thrown exceptions, and become the worker's result list. The IFileUploadCallback methods
 * share the uploads dictionary and thisWorker with HandleNewUpload, so progress can be shown and a
 * running upload thread aborted when cancellation is requested.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Threading;
using MELNORIX;
using MELNORIX.Classes;
using MELNORIX.Classes.Exceptions;
using MELNORIX.Classes.OaiConfiguration;
using MELNORIX.Classes.Utils;
using MELNORIX.Ui.UiModels;
using MELNORIX.Ui.WindowControls;
using Dracoon.Crypto.Sdk.Model;
using Dracoon.Sdk.Model;
using log4net;
using Microsoft.Office.Interop.Word;
using Font = Microsoft.Office.Interop.Word.Font;
using Hyperlink = Microsoft.Office.Interop.Word.Hyperlink;

namespace MELNORIX.Classes.OutlookHandling
{
    /// <summary>
    /// Work starts through the inherited RunWorkerAsync, which raises DoWork and runs
    /// HandleAttachmentsEvent. The progress dialog passed in is called at every step, so it must
    /// outlive the run.
    /// </summary>
    public class AttachmentHandlingWorker : BackgroundWorker, IFileUploadCallback
    {
        private static readonly ILog LOG = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Set as SmsRecipients on every password-protected upload share, and on download shares
        /// only when the node is not encrypted.
        /// </summary>
        public List<string> smsNumberList;
        public OutlookItemContainer currentOutlookItem;
        public WindowAttachmentProgress progressDialog;
        public UserPublicKey userAssociatedPublicKey;

        /// <summary>
        /// Assigned from the DoWork sender at the start of the run; OnRunning reads
        /// CancellationPending through it, so upload callbacks depend on HandleAttachmentsEvent
        /// having started first.
        /// </summary>
        private BackgroundWorker thisWorker;
        /// <summary>
        /// Maps an upload action id to the thread running that upload. HandleNewUpload adds
        /// entries, and the finish, cancel and fail callbacks remove them. The current count also
        /// forms part of each new id.
        /// </summary>
        private Dictionary<string, Thread> uploads;

        public AttachmentHandlingWorker(OutlookItemContainer currentOutlookItem, List<string> smsNumberList, WindowAttachmentProgress progressDialog)
        {
            uploads = new Dictionary<string, Thread>();

            this.progressDialog = progressDialog;
            this.currentOutlookItem = currentOutlookItem;
            this.smsNumberList = smsNumberList;
            // Sets the UI culture of the thread running the constructor from the add-in language
            // id, so localized resources looked up on that thread follow the add-in language.
            Thread.CurrentThread.CurrentUICulture = new CultureInfo(Globals.ThisAddIn.GetLanguageId());

            // Allows CancelAsync; the request is polled after each item and during upload progress
            // callbacks.
            this.WorkerSupportsCancellation = true;

            DoWork += HandleAttachmentsEvent;
        }

        private void HandleAttachmentsEvent(object sender, DoWorkEventArgs args)
        {
            // Collects only failures; an item that succeeds adds nothing here.
            List<ShareInfoMessageContainer> resList = new List<ShareInfoMessageContainer>();
            thisWorker = sender as BackgroundWorker;

            List<DracoonConversionItemProperties> convertedItemList = currentOutlookItem.GenerateAllTypesConversionItemList();
            // Filled with the items that returned true, and used only for the count in the debug
            // log.
            List<DracoonConversionItemProperties> finalConversionItemList = new List<DracoonConversionItemProperties>(convertedItemList.Count);

            for (int index = 0; index < convertedItemList.Count; index++)
            {
                var pInfo = convertedItemList[index];

                // Returns true on success or a DracoonAddInException on failure; every exception
                // is caught inside, so the loop itself does not throw.
                object res = HandleCurrentDataspaceAttachment(pInfo);

                // Cancellation is checked only after an item has been handled. For example, if
                // cancel is pressed while item 2 of 5 uploads, that upload is aborted, the loop
                // breaks before recording item 2's result, and progress stays at 1.
                if (thisWorker.CancellationPending)
                {
                    args.Cancel = true;
                    break;
                }

                if (res is DracoonAddInException dAie)
                {
                    ShareInfoMessageContainer sharedItemContainer = new ShareInfoMessageContainer
                    {
                        FileName = convertedItemList[index].DisplayName,
                        Message = dAie.LocalizedErrorMessage,
                        MessageIcon = ImageHandler.GenerateColoredBitmapImageFromSvgBytes(
                        Util.GenerateSvgColorDict(new[] { Config.COLOR_RED }), Properties.Resources.ico_login_error, 16)
                    };
                    // The icon is created on the worker thread; freezing it makes the WPF image
                    // usable from the UI thread that later shows the results.
                    sharedItemContainer.MessageIcon.Freeze();

                    resList.Add(sharedItemContainer);
                }

                else
                {
                    if (res is bool)
                    {
                        finalConversionItemList.Add(convertedItemList[index]);
                    }
                }

                // Progress is one-based: after the first item it reports 1, after the last it
                // reports the list count.
                progressDialog.UpdateCompleteHandleProgress(index + 1);
            }
            LOG.Debug("Done converted items " + finalConversionItemList.Count + " of " + convertedItemList.Count);

            // Holds the worker for half a second before it completes, which delays the completion
            // event.
            Thread.Sleep(500);

            // Only the error containers are handed back; successful items are not part of the
            // result.
            args.Result = resList;
        }

        /// <summary>
        /// Handles one conversion item: optional upload, share creation, link insertion, then
        /// clearing the stored item property. It returns true or the DracoonAddInException
        /// describing the failure.
        /// </summary>
        private object HandleCurrentDataspaceAttachment(DracoonConversionItemProperties currentConversionItem)
        {
            LOG.Debug("Handle conversion item [DisplayName: " + currentConversionItem.DisplayName + " | ID: " + Config.MAILTEXTELEMENT_IDENTIFIER + currentConversionItem.Identifier + "].");

            // Read before any upload, because an AutoRename upload can change DisplayName, while
            // the placeholder text searched for later still uses the original name.
            string fileName = currentConversionItem.DisplayName;

            try
            {
                // Captured because HandleNewUpload turns DLShareWithUpload into DLShare. A DLShare
                // item uploads and returns true with no link; a DLShareWithUpload item uploads,
                // becomes DLShare, and still goes on to get a download share.
                var originalType = currentConversionItem.Type;
                if (currentConversionItem.Type == DracoonConversionItemProperties.ConversionType.DLShare
                    || currentConversionItem.Type == DracoonConversionItemProperties.ConversionType.DLShareWithUpload)
                {
                    HandleNewUpload(currentConversionItem);

                    //WORKAROUND: Save custom object properties because of (seldom) not working OutlookItemContainer.SetItemListProperties()
                    currentOutlookItem.RemoveItemProperty(currentConversionItem);
                    // Removing and re-adding stores the updated node id, path, name and type on
                    // the Outlook item.
                    currentOutlookItem.AddItemProperty(currentConversionItem);
                }

                if (originalType == DracoonConversionItemProperties.ConversionType.DLShare)
                {
                    // Upload-only items end here, so their stored property is not removed and no
                    // link is written.
                    return true;
                }

                progressDialog.InitNewDetailedProgressLinking(fileName);

                string url = "";
                // ULShare gets an upload share; every other type, including items just uploaded,
                // gets a download share.
                if (currentConversionItem.Type == DracoonConversionItemProperties.ConversionType.ULShare)
                {
                    url = CreateUploadShare(currentConversionItem);
                }
                else
                {
                    url = CreateDownloadShare(currentConversionItem);
                }
                // Share creation has finished at this point; from here the link is written into
                // the mail.
                progressDialog.UpdateDetailedProgressLink(WindowAttachmentProgress.DetailProgressLinkCreationStep.InsertingLink);

                if (currentOutlookItem.CanUseFormattedSharedLinks())
                {
                    Hyperlink currentLink = currentOutlookItem.GetLinkByIdentifier(currentConversionItem.Identifier);

                    // Saved before changing address and text, because the text change can reset
                    // the link formatting; it is written back at the end.
                    var currentFormat = currentLink.Range.Font.Color;

                    // The address always uses the full link style, while the visible text follows
                    // the user's configured insert style.
                    currentLink.Address = Util.GenerateHyperlinkDisplayName(currentConversionItem, url, InsertLinkStyleTypes.Full);

                    currentLink.TextToDisplay = Util.GenerateHyperlinkDisplayName(currentConversionItem, url, Globals.ThisAddIn.RegistrySettings.GetGeneralOptions().InsertLinkStyle.SettingValue);


                    //WORKAROUND fist select link, then ensuring insert after, after select link => ensuring hyperlink format properties are reseted
                    currentLink.Range.Select();
                    // Post text is added right after the selected link only when the share
                    // expires.
                    if (currentConversionItem.ShareSettings.Expires)
                    {
                        currentOutlookItem.associatedWordDocument.Application.Selection.Range.InsertAfter(Util.GenerateHyperlinkPostText(currentConversionItem));
                    }

                    currentLink.Range.Select();

                    Font refFont = currentLink.Range.Font;

                    refFont.Color = currentFormat;
                }
                else
                {
                    LOG.Warn("Current mail is not possible to format...");

                    // Without formatted links, the placeholder is replaced by plain text; here the
                    // post text is appended whatever the Expires setting.
                    object orgText = Util.GenerateHyperlinkDisplayName(currentConversionItem, url, InsertLinkStyleTypes.Full)+Util.GenerateHyperlinkPostText(currentConversionItem);

                    Find wordFind = currentOutlookItem.associatedWordDocument.Content.Find;
                    // The placeholder is rebuilt in full style with the file name where the URL
                    // would go, matching the text placed before the share existed.
                    object findText = Util.GenerateHyperlinkDisplayName(currentConversionItem, fileName, InsertLinkStyleTypes.Full);
                    object replaceWith = orgText;

                    object missing = Type.Missing;
                    object matchCase = true;
                    object replace = true;

                    // Case-sensitive search over the whole document content; all options not set
                    // here take Word's defaults.
                    wordFind.Execute(
                        findText,
                        matchCase,
                        missing, /*ref MatchWholeWord*/
                        missing, /*ref MatchWildcards*/
                        missing, /*ref MatchSoundsLike*/
                        missing, /*ref MatchAllWordForms*/
                        missing, /*ref Forward*/
                        missing, /*ref Wrap*/
                        missing, /*ref Format*/
                        replaceWith,
                        replace,
                        missing, /*ref MatchKashida*/
                        missing, /*ref MatchDiacritics*/
                        missing, /*ref MatchAlefHamza*/
                        missing);/*ref MatchControl*/
                }


                // Runs after the link text is changed, so a meeting built from an appointment also
                // gets the updated body.
                currentOutlookItem.TryToSetMeetingRTFBodyFromAppointmentRTFBody();

                // Removing the property marks the item as done, since its link is now in the body.
                currentOutlookItem.RemoveItemProperty(currentConversionItem);

            }
            catch (Exception e)
            {
                DracoonAddInException ae = e as DracoonAddInException;
                // Exceptions caused by the SDK are not logged here; all other add-in and general
                // exceptions are.
                if (ae != null && ae.Cause != AddInExceptionCauses.DracoonSDKException)
                {
                    Config.LogException(LOG, "Handling of conversion item failed [DisplayName: " + currentConversionItem.DisplayName + " | ID: " + Config.MAILTEXTELEMENT_IDENTIFIER + currentConversionItem.Identifier + "].", e);
                }

                // Exceptions that are not add-in exceptions are wrapped with the
                // ShareCreationError cause and a localized message naming the item and the
                // original error.
                return e is DracoonAddInException
                    ? (DracoonAddInException) e
                    : new DracoonAddInException(
                        e.Message,
                        string.Format(
                            Properties.Strings.AddInError_UnknownErrorByAttachmentHandling,
                            currentConversionItem.DisplayName,
                            e.Message
                        ),
                        e,
                        AddInExceptionCauses.ShareCreationError
                    );
            }

            return true;
        }

        /// <summary>
        /// Uploads the item's temporary file and returns the new node, throwing if the file is
        /// missing or the upload fails. On success it rewrites the item's share settings to point
        /// at the uploaded node.
        /// </summary>
        private Node HandleNewUpload(DracoonConversionItemProperties currentAttachmentProperty)
        {
            LOG.Debug("Init uploading [DisplayName: " + currentAttachmentProperty.DisplayName + " | Target: " + currentAttachmentProperty.ShareSettings.NodePath + " | LocalFilePath: " + currentAttachmentProperty.LocalFilePath + "].");

            // The temporary file must still exist; otherwise nothing is uploaded and no progress
            // is started.
            if (!FileHandler.TemporaryFileExists(currentAttachmentProperty.LocalFilePath))
            {
                throw new DracoonAddInException("Temporary file doesn't exists anymore. [Path: " + currentAttachmentProperty.LocalFilePath + "].",
                    string.Format(MELNORIX.Properties.Strings.AddInError_TemporaryFileMissing, currentAttachmentProperty.LocalFilePath), AddInExceptionCauses.Unknown);
            }

            progressDialog.InitNewDetailedProgressUpload(currentAttachmentProperty.DisplayName, currentAttachmentProperty.FileSize);

            // AutoRename lets the server pick a new name on conflict, and that name is copied back
            // into DisplayName. An expiration date is sent only when the file should be deleted
            // after expiry.
            FileUploadRequest request = new FileUploadRequest(
                currentAttachmentProperty.ShareSettings.NodeId, currentAttachmentProperty.DisplayName, Util.FromInteger(currentAttachmentProperty.ShareSettings.Classification), ResolutionStrategy.AutoRename, null, currentAttachmentProperty.ShareSettings.DeleteAfterExpiration ? currentAttachmentProperty.ShareSettings.ExpirationDate : null);

            object uploadedResult= null;
            // For example, the first upload of "a.pdf" with an empty dictionary gets the id
            // "FileUpload_a.pdf_ul_0".
            string threadActionId = "FileUpload_" + currentAttachmentProperty.DisplayName + "_ul_" + uploads.Count;

            // The lambda stores either the node or the thrown exception in uploadedResult, so no
            // exception escapes the thread.
            Thread uploadThread = new Thread(() =>
            {
                try
                {
                    using (System.IO.Stream stream = File.OpenRead(currentAttachmentProperty.LocalFilePath))
                    {
                        uploadedResult = Globals.ThisAddIn.apiCallHandler.UploadFile(threadActionId, request, stream, currentAttachmentProperty.FileSize, this);
                    }
                }
                catch (Exception e)
                {
                    uploadedResult = e;
                }
            });
            uploads.Add(threadActionId, uploadThread);

            uploadThread.IsBackground = true;
            uploadThread.Start();
            // Join blocks the worker until the upload ends. The separate thread lets OnRunning
            // abort the upload by its id.
            uploadThread.Join();

            if (uploadedResult is Node newUploadedNode)
            {
                LOG.Debug(
					"Uploading successful [DisplayName: " + currentAttachmentProperty.DisplayName + " | NewNodePath: " + newUploadedNode.ParentPath + newUploadedNode.Name + "]");


                // Encrypted uploads start file key generation asynchronously; only a failure is
                // logged, through GenerateMissingFileKeysCallback.
                if (newUploadedNode.IsEncrypted.Value)
                {
                    Globals.ThisAddIn.apiCallHandler.GenerateMissingFileKeys("GenerateMissingFileKeys_" + newUploadedNode.Name, newUploadedNode.Id, GenerateMissingFileKeysCallback);
                }

                //on finish delete temporary file
                FileHandler.DeleteTemporaryFile(currentAttachmentProperty.LocalFilePath);

                // The later share request uses these values, so it targets the uploaded node and
                // its encryption state.
                currentAttachmentProperty.ShareSettings.NodeId = newUploadedNode.Id;
                currentAttachmentProperty.ShareSettings.NodePath = newUploadedNode.ParentPath + newUploadedNode.Name;
                currentAttachmentProperty.ShareSettings.NodeIsEncrypted = newUploadedNode.IsEncrypted.Value;
                currentAttachmentProperty.DisplayName = newUploadedNode.Name;

				// Marks the upload as done, so a repeated run would not upload the file again.
				if (currentAttachmentProperty.Type == DracoonConversionItemProperties.ConversionType.DLShareWithUpload)
                {
                    currentAttachmentProperty.Type = DracoonConversionItemProperties.ConversionType.DLShare;
                }
                
                return newUploadedNode;
            }
            else if (uploadedResult is Exception uploadException)
            {
                // An abort from OnRunning arrives here as a ThreadAbortException and is reported
                // as a user abort.
                if (uploadException is ThreadAbortException || uploadException is ThreadInterruptedException)
                {
                    throw new DracoonAddInException("User aborted the attachment creation process.",
                        MELNORIX.Properties.Strings.AddInError_UserAbortedSharingProcess,
						AddInExceptionCauses.Unknown);
                    
                }
                else
                {
                    throw uploadException;
                }
            }

            // A result that is neither a node nor an exception falls through to null, and the
            // caller goes on to create a share for the item.
            return null;
        }

        /// <summary>
        /// Builds an upload share request from the item's settings and returns only the access key
        /// of the created share.
        /// </summary>
        private string CreateUploadShare(DracoonConversionItemProperties conversionItem)
        {
            LOG.Debug("Init upload share [ULShareName: " + conversionItem.DisplayName + " | TargetNode: " + conversionItem.ShareSettings.NodePath + "].");

            progressDialog.UpdateDetailedProgressLink(WindowAttachmentProgress.DetailProgressLinkCreationStep.RequestingShareAccessKey);

            // The download limit settings also drive the maximum number of uploads; the total size
            // limit applies only when enabled.
            CreateUploadShareRequest request = new CreateUploadShareRequest(
                conversionItem.ShareSettings.NodeId,
                conversionItem.DisplayName)
            {
                NotifyCreator = conversionItem.ShareSettings.InformCreatorViaMail,
                Expiration = conversionItem.ShareSettings.Expires ? conversionItem.ShareSettings.ExpirationDate : null,
                MaxAllowedUploads = conversionItem.ShareSettings.LimitDownload ? conversionItem.ShareSettings.LimitDownladToCount : (int?)null,
                ShowUploadedFiles = conversionItem.ShareSettings.ShowUploadedFiles,
                MaxAllowedTotalSizeOverAllUploadedFiles = conversionItem.ShareSettings.LimitUploadedFilesSizeEnabled ? conversionItem.ShareSettings.LimitUploadedFilesSize : (long?)null
            };

            // The stored password is decrypted; when decryption throws ArgumentNullException, the
            // last download password from the registry is used instead.
            if (conversionItem.ShareSettings.UseDownloadPassword)
            {
                request.SmsRecipients = smsNumberList;

                try
                {
                    request.AccessPassword = CryptoUtils.Decrypt(conversionItem.ShareSettings.EncryptedDownloadPw);
                }
                catch (ArgumentNullException)
                {
                    request.AccessPassword = Globals.ThisAddIn.RegistrySettings.GetDLShareSettings().LastDownloadPassword.SettingValue;
                }
            }

            // Only the access key is returned; the visible link is built from it by Util.
            return Globals.ThisAddIn.apiCallHandler.CreateUploadShare("UlShare "+ conversionItem.DisplayName, request).AccessKey;
        }

        /// <summary>
        /// Builds a download share request and returns its access key; the password type depends on
        /// whether the node is encrypted.
        /// </summary>
        private string CreateDownloadShare(DracoonConversionItemProperties conversionItem)
        {
            LOG.Debug("Init download share for [DLShareItem: " + conversionItem.DisplayName + " | Target: " + conversionItem.ShareSettings.NodePath + "]");

            progressDialog.UpdateDetailedProgressLink(WindowAttachmentProgress.DetailProgressLinkCreationStep.RequestingShareAccessKey);

            CreateDownloadShareRequest request = new CreateDownloadShareRequest(
                conversionItem.ShareSettings.NodeId,
                false,
                false, false)
            {
                NotifyCreator = conversionItem.ShareSettings.InformCreatorViaMail,
                Expiration = conversionItem.ShareSettings.Expires ? conversionItem.ShareSettings.ExpirationDate : null,
                MaxAllowedDownloads = conversionItem.ShareSettings.LimitDownload ? conversionItem.ShareSettings.LimitDownladToCount : (int?) null
            };

            if (conversionItem.ShareSettings.UseDownloadPassword)
            {
                // Encrypted nodes get the password as an encryption password with no SMS
                // recipients; other nodes get an access password plus the SMS list.
                if (conversionItem.ShareSettings.NodeIsEncrypted)
                {
                    try
                    {
                        request.EncryptionPassword = CryptoUtils.Decrypt(conversionItem.ShareSettings.EncryptedDownloadPw);
                    }
                    catch (ArgumentNullException)
                    {
                        request.EncryptionPassword = Globals.ThisAddIn.RegistrySettings.GetDLShareSettings().LastDownloadPassword.SettingValue;
                    }
                }
                else
                {
                    request.SmsRecipients = smsNumberList;

                    try
                    {
                        request.AccessPassword = CryptoUtils.Decrypt(conversionItem.ShareSettings.EncryptedDownloadPw);
                    }
                    catch (ArgumentNullException)
                    {
                        request.AccessPassword = Globals.ThisAddIn.RegistrySettings.GetDLShareSettings().LastDownloadPassword.SettingValue;
                    }
                }   
            }

            // Like the upload share, only the access key of the new share is returned.
            return Globals.ThisAddIn.apiCallHandler.CreateDownloadShare("DlShare " + conversionItem.DisplayName, request).AccessKey;

        }

        /// <summary>
        /// Nothing is needed when an upload starts; the dialog was already prepared in
        /// HandleNewUpload.
        /// </summary>
        public void OnStarted(string actionId)
        {
			
		}

		/// <summary>
		/// Reports uploaded bytes to the dialog, and aborts the matching upload thread if
		/// cancellation is pending; HandleNewUpload then turns the abort into a user-abort error.
		/// </summary>
		public void OnRunning(string actionId, long bytesUploaded, long bytesTotal)
        {
			progressDialog.UpdateDetailedProgressUpload(bytesUploaded);

			if (thisWorker.CancellationPending) {
                Thread uploadThread = uploads[actionId];
                if (uploadThread != null && uploadThread.IsAlive) {

                    uploadThread.Abort();

                }
            }
		}

		/// <summary>
		/// Removes the finished upload's entry; any exception from the removal is ignored.
		/// </summary>
		public void OnFinished(string actionId, Node resultNode)
		{
			try { uploads.Remove(actionId); } catch (Exception) { }
		}

		/// <summary>
		/// Same cleanup as OnFinished for a canceled upload.
		/// </summary>
		public void OnCanceled(string actionId)
		{
            try { uploads.Remove(actionId); } catch (Exception) { }
        }

		/// <summary>
		/// Same cleanup for a failed upload; the error itself reaches HandleNewUpload through the
		/// upload call.
		/// </summary>
		public void OnFailed(string actionId, Dracoon.Sdk.Error.DracoonException occuredError)
		{
            try { uploads.Remove(actionId); } catch (Exception) { }
        }
		
		/// <summary>
		/// Receives the result of the asynchronous key generation; success is ignored and only a
		/// DracoonAddInException is logged.
		/// </summary>
		private void GenerateMissingFileKeysCallback(object result)
		{
			if (result is DracoonAddInException dae) {
                Config.LogException(LOG, "Generate missing file keys async failed. ", dae.InnerException);
			}
		}
	}
}
