/*
 * Uploads mail attachments to the configured server on a BackgroundWorker thread and builds share
 * requests for them, encrypting file content on the client when the target node is encrypted. The
 * DoWork handler passes each valid attachment to a per-attachment handler, polls for cancellation
 * between attachments and returns the failures as message containers in the worker's Result. An
 * upload opens an upload channel, stores its token in currentUploadToken, streams the file in
 * chunks with a hash check on each one, and then completes the upload with the file key encrypted
 * for the user. The user's public key is fetched once and cached in userAssociatedPublicKey, so
 * PrepareForEncryptedUploadIfRequired must run before CreateEncryptedApiFileKey. For encrypted
 * content, the share-request helpers re-wrap the plain file key under a new key pair that the
 * share password protects.
 */
using MELNORIX.Classes.Exceptions;
using MELNORIX.Classes.UtilClasses;
using MELNORIX.Properties;
using Dracoon.Crypto.Sdk;
using Dracoon.Crypto.Sdk.Model;
using log4net;
using SdsApi;
using SdsApi.Model;
using SdsApi.Model.Request;
using SdsApi.Model.Response;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Threading;
using MELNORIX.Ui;
using System.Windows.Forms;
using MELNORIX.Ui.UiModels;

namespace MELNORIX.Classes
{
    public partial class AttachmentHandlingWorker : BackgroundWorker
    {
        /// <summary>
        /// Set when an upload channel is opened and then used for every chunk, for the delete on
        /// cancel or hash mismatch, and for the completion call; the next attachment's upload
        /// overwrites it.
        /// </summary>
        private ResponsePostNodesFilesUploads currentUploadToken;
        /// <summary>
        /// Recipients for the share password SMS; the share-request builders join them with commas.
        /// </summary>
        public List<string> smsNumberList;
        /// <summary>
        /// Taken from the Outlook item at construction; the DoWork loop works through it in index
        /// order.
        /// </summary>
        public List<MailDataspaceAttachmentProperties> validDataspaceAttachments;
        public OutlookItemContainer currentOutlookItem;
        /// <summary>
        /// Gets per-attachment, per-chunk and link-step progress updates from the worker thread.
        /// </summary>
        public AttachmentHandlingProgressDialog progressDialog;
        /// <summary>
        /// Starts out null and is filled by PrepareForEncryptedUploadIfRequired on the first
        /// encrypted upload, then reused for every later attachment handled by this worker.
        /// </summary>
        public UserPublicKey userAssociatedPublicKey;

        private static readonly ILog LOG = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Turns on cancellation support so that CancelAsync sets CancellationPending, which both
        /// the attachment loop and the chunk loop poll, and hooks the handler that does the work.
        /// </summary>
        public AttachmentHandlingWorker(OutlookItemContainer currentOutlookItem, List<string> smsNumberList, AttachmentHandlingProgressDialog progressDialog)
        {
            this.progressDialog = progressDialog;
            this.currentOutlookItem = currentOutlookItem;
            validDataspaceAttachments = currentOutlookItem.ValidDataspaceAttachments;
            this.smsNumberList = smsNumberList;
            WorkerSupportsCancellation = true;
            DoWork += new DoWorkEventHandler(HandleAttachmentsEvent);
        }

        private void HandleAttachmentsEvent(object sender, DoWorkEventArgs args)
        {
            // Sets the UI culture on the worker thread so that resource strings formatted here,
            // such as the cancel message, follow the add-in's language.
            CultureInfo ci = new CultureInfo(Globals.ThisAddIn.GetLanguageId());
            Thread.CurrentThread.CurrentUICulture = ci;

            List<ShareInfoMessageContainer> shareInfoBoxMembers = new List<ShareInfoMessageContainer>();
            BackgroundWorker workerThread = sender as BackgroundWorker;
            // Attachments are handled one after another, and cancellation is checked only after
            // each attachment's handler returns.
            for (int i = 0; i < validDataspaceAttachments.Count; i++)
            {
                // A null result means the attachment was handled with no error to show.
                OaiException oaiException = HandleCurrentDataspaceAttachment(validDataspaceAttachments[i], workerThread);
                // On cancellation args.Cancel is set and the loop stops, so no further attachments
                // are handled or counted in the progress.
                if (workerThread.CancellationPending)
                {
                    args.Cancel = true;
                    break;
                }
                else if (oaiException != null)
                {
                    ShareInfoMessageContainer curShareInfoContainer = new ShareInfoMessageContainer()
                    {
                        FileName = validDataspaceAttachments[i].DisplayName,
                        Message = oaiException.displayableErrorMessage,
                        MessageIcon = ImageHandler.GenerateColoredBitmapImageFromSvgBytes(Config.SVGCOLOR_ONLY_RED, Resources.ico_login_error, 16)
                    };
                    // The bitmap is created on this worker thread but shown in the UI; freezing
                    // the WPF image lets another thread use it.
                    curShareInfoContainer.MessageIcon.Freeze();
                    shareInfoBoxMembers.Add(curShareInfoContainer);
                }

                // Counts failed attachments as well as successful ones, so after the first
                // attachment the dialog shows 1 whatever the outcome.
                progressDialog.UpdateCompleteHandleProgress(i + 1);
            }
            //Add some delay to make successfull shares visible to user...
            Thread.Sleep(500);
            // Holds only the failures, so an empty list means every attachment went through.
            args.Result = shareInfoBoxMembers;
        }

        /// <summary>
        /// Returns the newly generated plain file key when the target node is encrypted and null
        /// otherwise, and rewrites the attachment properties to point at the uploaded node. It
        /// throws when the temp file is missing, on cancellation and on a chunk hash mismatch.
        /// </summary>
        private PlainFileKey HandleNewUploadChunkedByteArray(MailDataspaceAttachmentProperties currentAttachmentProperty, BackgroundWorker thisWorker)
        {
            if (!FileHandler.TemporaryFileExists(currentAttachmentProperty.FilePath))
            {
                throw new MissingLocalTempFileException(currentAttachmentProperty.FilePath);
            }

            ResponseNodesItem targetNode = Utils.CheckDataspaceTargetNode(currentAttachmentProperty);
            // Must come before the upload completes, because CreateEncryptedApiFileKey encrypts
            // with the public key cached here.
            PrepareForEncryptedUploadIfRequired(targetNode);
            PlainFileKey newFileKey = targetNode.IsEncrypted ? Crypto.GenerateFileKey() : null;
            // A single cipher covers the whole file, so its state carries from chunk to chunk and
            // it is finalized only on the last chunk.
            FileEncryptionCipher encryptionCipher = targetNode.IsEncrypted ? Crypto.CreateFileEncryptionCipher(newFileKey) : null;

            using (FileStream fileStreamFromTemp = FileHandler.GetTemporaryFileStream(currentAttachmentProperty.FilePath))
            {
                progressDialog.InitNewDetailedProgressUpload(currentAttachmentProperty.DisplayName, fileStreamFromTemp.Length);

                // Each read takes at most this many bytes; a 12,000,000-byte file is read as
                // 5242880, 5242880 and 1514240 bytes.
                byte[] buffer = new byte[5242880];
                int count = 0;
                long bytesCount = 0;

                // An upload expiration is sent only when DeleteAfterExpiration is set; otherwise
                // the field stays null.
                RequestPostNodesFilesUploads requestUpload = new RequestPostNodesFilesUploads(Globals.ThisAddIn.RegistrySettings.GetServerSettings().TargetServer.SettingValue,
                                                                     currentAttachmentProperty.SharingProperties.NodeId, currentAttachmentProperty.DisplayName,
                                                                 currentAttachmentProperty.SharingProperties.Classification)
                { Size = fileStreamFromTemp.Length, UploadExpiration = currentAttachmentProperty.SharingProperties.DeleteAfterExpiration ? new Expiration(true) { ExpireAt = currentAttachmentProperty.SharingProperties.ExpirationDate } : null };
                // Opens the upload channel; its token identifies this upload in all later chunk,
                // delete and completion calls.
                currentUploadToken = ApiCallManager.PostNodesFilesUploads(requestUpload, ThisAddIn.CreateOauthRequest(), BrandingConfig.branding_id, Assembly.GetExecutingAssembly().GetName().Version.ToString(), null);

                // For a zero-length file the body never runs and the upload is completed without
                // any chunk.
                while ((count = fileStreamFromTemp.Read(buffer, 0, buffer.Length)) > 0)
                {
                    // On cancellation in the middle of a file, the open upload is deleted on the
                    // server before the localized cancel exception is thrown.
                    if (thisWorker.CancellationPending)
                    {
                        ApiCallManager.DeleteNodesFilesUploadsUploadId(new RequestDeleteNodesFilesUploadsUploadId(Globals.ThisAddIn.RegistrySettings.GetServerSettings().TargetServer.SettingValue,
                                                                                                                            currentUploadToken.UploadId),
                                                                        ThisAddIn.CreateOauthRequest(), BrandingConfig.branding_id, Assembly.GetExecutingAssembly().GetName().Version.ToString());
                        throw new AttachmentHandlingCanceled(string.Format(Strings.info_canceled_by_user, currentAttachmentProperty.DisplayName));
                    }

                    byte[] dataToSend = new byte[count];

                    if (targetNode.IsEncrypted)
                    {
                        // Compares plaintext bytes read against the file length. In the
                        // 12,000,000-byte example the third read gives 10485760 + 1514240 =
                        // 12000000, so it is the last block. A file of exactly 10485760 bytes hits
                        // this on the second read, and the following read returns 0.
                        bool isLastBlock = bytesCount + count == fileStreamFromTemp.Length;
                        // The encrypted block may differ in length from count, because the final
                        // block carries the cipher's remaining output.
                        byte[] encryptedBlock = EncryptBlock(encryptionCipher, newFileKey, buffer, count, isLastBlock);
                        dataToSend = new byte[encryptedBlock.Length];
                        Array.Copy(encryptedBlock, dataToSend, encryptedBlock.Length);
                    }
                    else
                    {
                        // Copies only the count bytes from this read; the rest of the buffer may
                        // still hold data from an earlier read.
                        Array.Copy(buffer, dataToSend, count);
                    }

                    // The server returns a hash for the chunk it received, and the code checks it
                    // against the bytes sent. On a mismatch the upload is deleted and
                    // WrongHashException is thrown, so a corrupted chunk is never completed.
                    if (!OAICrypto.CompareFileHashes(ApiCallManager.PostNodesFilesUploadsUploadId(
                                                        new RequestPostNodesFilesUploadsUploadsId(Globals.ThisAddIn.RegistrySettings.GetServerSettings().TargetServer.SettingValue, currentUploadToken.UploadId, dataToSend, bytesCount,
                                                                                                    fileStreamFromTemp.Length, currentAttachmentProperty.DisplayName),
                                                    ThisAddIn.CreateOauthRequest(), BrandingConfig.branding_id,
                                                    Assembly.GetExecutingAssembly().GetName().Version.ToString(), null).Hash, dataToSend))
                    {
                        ApiCallManager.DeleteNodesFilesUploadsUploadId(new RequestDeleteNodesFilesUploadsUploadId(Globals.ThisAddIn.RegistrySettings.GetServerSettings().TargetServer.SettingValue,
                                                                                                                    currentUploadToken.UploadId),
                                                                ThisAddIn.CreateOauthRequest(), BrandingConfig.branding_id, Assembly.GetExecutingAssembly().GetName().Version.ToString());
                        throw new WrongHashException(currentAttachmentProperty.DisplayName);
                    }

                    // bytesCount counts plaintext bytes, which keeps it comparable to the file
                    // length in the last-block check above.
                    bytesCount += count;
                    progressDialog.UpdateDetailedProgressUpload(bytesCount);
                }
            }

            // Completes the upload. For an encrypted node this sends the file key, by now carrying
            // its tag from the final block, encrypted with the user's public key; for an
            // unencrypted node it sends null.
            ResponseNodesItem uploadTokenCompletion = ApiCallManager.PutNodesFilesUploadsUploadId(new RequestPutNodesFilesUploadsUploadId(Globals.ThisAddIn.RegistrySettings.GetServerSettings().TargetServer.SettingValue,
                                                                                                currentUploadToken.UploadId)
            { EncryptedFileKey = CreateEncryptedApiFileKey(newFileKey) },
                                ThisAddIn.CreateOauthRequest(), BrandingConfig.branding_id, Assembly.GetExecutingAssembly().GetName().Version.ToString(), null);
            // The temp file is deleted only after completion succeeds; if an exception is thrown
            // earlier, it stays on disk.
            FileHandler.DeleteTemporaryFile(currentAttachmentProperty.FilePath);

            // Uses the id and name the server returned, which may differ from the local display
            // name, and marks the attachment as an existing node for the linking steps that
            // follow.
            currentAttachmentProperty.SharingProperties.NodeId = uploadTokenCompletion.Id;
            currentAttachmentProperty.DisplayName = uploadTokenCompletion.Name;
            currentAttachmentProperty.PropertyType = MailDataspaceAttachmentProperties.Type.ExistingNode;

            //We need the fileKey's for the encryption of the link... 
            return newFileKey;
        }

        /// <summary>
        /// Fetches the user's account key pair only for an encrypted target and only when no public
        /// key is cached yet, so the server is asked at most once per worker.
        /// </summary>
        private void PrepareForEncryptedUploadIfRequired(ResponseNodesItem targetNode)
        {
            if (targetNode.IsEncrypted && userAssociatedPublicKey == null)
            {
                ResponseGetUserAccountKeyPair requestAccountKeyPair = ApiCallManager.GetUserAccountKeyPair(new RequestGetUserAccountKeyPair(Globals.ThisAddIn.RegistrySettings.GetServerSettings().TargetServer.SettingValue), ThisAddIn.CreateOauthRequest(), BrandingConfig.branding_id, Assembly.GetExecutingAssembly().GetName().Version.ToString());
                userAssociatedPublicKey = new UserPublicKey() { PublicKey = requestAccountKeyPair.PublicKey.PublicKey, Version = requestAccountKeyPair.PublicKey.Version };
            }
        }

        /// <summary>
        /// Returns null for unencrypted uploads. Otherwise it encrypts the plain key with the
        /// cached public key of the user, so the matching private key can decrypt it later, and
        /// maps the result onto the API's FileKey model.
        /// </summary>
        private FileKey CreateEncryptedApiFileKey(PlainFileKey plainKey)
        {
            if (plainKey == null)
            {
                return null;
            }

            EncryptedFileKey encryptedFileKey = Crypto.EncryptFileKey(plainKey, userAssociatedPublicKey);

            return new FileKey() { Iv = encryptedFileKey.Iv, Key = encryptedFileKey.Key, Tag = encryptedFileKey.Tag, Version = encryptedFileKey.Version };
        }

        /// <summary>
        /// Copies the first count bytes into a fresh buffer and passes them through the cipher. On
        /// the final block it also finalizes the cipher, writes the resulting tag into fileKey in
        /// Base64, and appends the final output to the block. fileKey is changed in place, so the
        /// tag is present when the key is encrypted at upload completion.
        /// </summary>
        private byte[] EncryptBlock(FileEncryptionCipher encryptionCipher, PlainFileKey fileKey, byte[] unencryptedBlock, int count, bool isFinalBlock)
        {
            byte[] localBuffer = new byte[count];
            System.Array.Copy(unencryptedBlock, localBuffer, count);
            PlainDataContainer plainData = new PlainDataContainer(localBuffer);

            EncryptedDataContainer encryptedData = encryptionCipher.ProcessBytes(plainData);
            if (isFinalBlock)
            {
                // finalize encryption
                EncryptedDataContainer dataFinal = encryptionCipher.DoFinal();
                // put finalized data in fileKey ...
                fileKey.Tag = Convert.ToBase64String(dataFinal.Tag);

                // build final block from both containers
                byte[] finalBlock = new byte[encryptedData.Content.Length + dataFinal.Content.Length];
                Array.Copy(encryptedData.Content, finalBlock, encryptedData.Content.Length);
                // The final block is the processed bytes followed by the DoFinal output.
                Array.Copy(dataFinal.Content, 0, finalBlock, encryptedData.Content.Length, dataFinal.Content.Length);

                return finalBlock;
            }
            else
            {
                return encryptedData.Content;
            }
        }

        /// <summary>
        /// Picks the plain file key in one of three ways: the key from a fresh upload, a key
        /// decrypted from the server for an existing encrypted node, or none for unencrypted
        /// content, in which case it returns early. With a key it makes a new key pair protected by
        /// the share password, encrypts the file key for that pair and stores both on the request.
        /// It then clears the plain password and the SMS settings.
        /// </summary>
        private void CheckEncryptionInfoForSharingRequest(RequestPostSharesDownloads requestForUnencryptedSharing, PlainFileKey fileKey, MailDataspaceAttachmentProperties mailProps)
        {
            progressDialog.UpdateDetailedProgressLink(AttachmentHandlingProgressDialog.DetailProgressLinkCreationStep.CheckEncryptionInformation);
            PlainFileKey finalFileKey = null;

            if (fileKey != null)
            {
                finalFileKey = fileKey;
            }
            else if (mailProps.SharingProperties.IsEncryptedNode)
            {
                // For an existing node the user's copy of the file key is fetched from the server
                // in encrypted form.
                FileKey targetNodeFileKey = ApiCallManager.GetNodesFilesFileIdUserFileKey(new RequestGetNodesFilesFileIdUserFileKey(Globals.ThisAddIn.RegistrySettings.GetServerSettings().TargetServer.SettingValue, mailProps.SharingProperties.NodeId.ToString()), ThisAddIn.CreateOauthRequest(), BrandingConfig.branding_id, Assembly.GetExecutingAssembly().GetName().Version.ToString());

                ResponseGetUserAccountKeyPair requestAccountKeyPair = ApiCallManager.GetUserAccountKeyPair(new RequestGetUserAccountKeyPair(Globals.ThisAddIn.RegistrySettings.GetServerSettings().TargetServer.SettingValue), ThisAddIn.CreateOauthRequest(), BrandingConfig.branding_id, Assembly.GetExecutingAssembly().GetName().Version.ToString());

                // Written by the dialog thread through the lambda below and read only after Join,
                // when that thread has finished.
                string privateKeyPw = "";

                bool savePassword = false;

                if (string.IsNullOrWhiteSpace(Globals.ThisAddIn.RegistrySettings.GetUserRegistrySettings().EncryptionPassword.SettingValue))
                {
                    // The password dialog runs on its own STA thread, as WinForms dialogs require,
                    // and Join blocks the worker until the dialog closes.
                    Thread thread = new Thread(() => {
                        PasswordInput secondDialog = new PasswordInput();
                        if (Utils.ShowOwnerModalDialog(secondDialog))
                        {
                            savePassword = secondDialog.return_SavePkPassword;
                            privateKeyPw = secondDialog.return_Password;
                        }
                    });
                    thread.SetApartmentState(ApartmentState.STA);
                    thread.IsBackground = true;
                    thread.Start();
                    thread.Join();

                    // A cancelled dialog or an empty entry leaves the password empty, which stops
                    // the share with a PasswordException.
                    if (privateKeyPw.Length == 0)
                    {
                        throw new PasswordException("Private key password was required and not provided!");
                    }
                }
                else
                {
                    privateKeyPw = Globals.ThisAddIn.RegistrySettings.GetUserRegistrySettings().EncryptionPassword.SettingValue;
                }
                UserKeyPair userKeyPair = new UserKeyPair()
                {
                    UserPrivateKey = new UserPrivateKey() { PrivateKey = requestAccountKeyPair.PrivateKey.PrivateKey, Version = requestAccountKeyPair.PrivateKey.Version },
                    UserPublicKey = new UserPublicKey() { PublicKey = requestAccountKeyPair.PublicKey.PublicKey, Version = requestAccountKeyPair.PublicKey.Version }
                };
                // Checks the password against the private key before using it, so a wrong password
                // fails here and is never saved.
                if (!Crypto.CheckUserKeyPair(userKeyPair, privateKeyPw))
                {
                    throw new PasswordException("Could not decrypt the private key!");
                }

                // The password is stored in the user registry settings only when the user asked
                // for it and the check above passed.
                if (savePassword)
                {
                    Globals.ThisAddIn.RegistrySettings.GetUserRegistrySettings().EncryptionPassword.SettingValue = privateKeyPw;
                    Globals.ThisAddIn.RegistrySettings.GetUserRegistrySettings().Save();
                }

                // Rebuilds the encrypted key from the API model and decrypts it with the user's
                // private key and password to get the plain file key.
                finalFileKey = Crypto.DecryptFileKey(
                    new EncryptedFileKey()
                    {
                        Iv = targetNodeFileKey.Iv,
                        Key = targetNodeFileKey.Key,
                        Tag = targetNodeFileKey.Tag,
                        Version = targetNodeFileKey.Version
                    },
                    userKeyPair.UserPrivateKey, privateKeyPw);
            }
            else
            {
                LOG.Info("Share is not encrypted... No further encryption info required.");
                return;
            }

            // The new key pair is protected by the share's download password, so a share recipient
            // needs that password to unlock the file key.
            UserKeyPair newUserKeyPair = Crypto.GenerateUserKeyPair(requestForUnencryptedSharing.Password);
            EncryptedFileKey encryptedFileKey = Crypto.EncryptFileKey(finalFileKey, newUserKeyPair.UserPublicKey);
            requestForUnencryptedSharing.FileKey = new FileKey()
            {
                Iv = encryptedFileKey.Iv,
                Key = encryptedFileKey.Key,
                Tag = encryptedFileKey.Tag,
                Version = encryptedFileKey.Version
            };
            requestForUnencryptedSharing.KeyPair = new SdsApi.Model.KeyPair()
            {
                PrivateKey = new PrivateKeyContainer() { PrivateKey = newUserKeyPair.UserPrivateKey.PrivateKey, Version = newUserKeyPair.UserPrivateKey.Version },
                PublicKey = new PublicKeyContainer() { PublicKey = newUserKeyPair.UserPublicKey.PublicKey, Version = newUserKeyPair.UserPublicKey.Version }
            };
            // The password now protects only the key pair; the plain password and the SMS delivery
            // are removed from the request.
            requestForUnencryptedSharing.Password = null;
            requestForUnencryptedSharing.SendSMS = false;
            requestForUnencryptedSharing.SMSRecipients = null;
        }

        //fileKey: Is only null for existing and unencrypted nodes
        private void HandleMissingFileKeys(PlainFileKey plainKey, MailDataspaceAttachmentProperties currentAttachmentProperty)
        {
            // The progress step is reported before the null check, so it shows even for
            // unencrypted content.
            progressDialog.UpdateDetailedProgressLink(AttachmentHandlingProgressDialog.DetailProgressLinkCreationStep.CheckEncryptionInformation);
            if (plainKey == null)
            {
                return;
            }

            LOG.Info("Checking missing file keys for " + currentAttachmentProperty.DisplayName);
            // Asks the server for users who can reach this file but have no key for it; the
            // request asks for at most 10 users.
            ResponseGetNodesMissingFileKeys responseMissing = ApiCallManager.GetNodesMissingFileKeys(new RequestGetNodesMissingFileKeys(Globals.ThisAddIn.RegistrySettings.GetServerSettings().TargetServer.SettingValue, limit: 10, offset: -1, fileId: currentAttachmentProperty.SharingProperties.NodeId, groupId: -1), ThisAddIn.CreateOauthRequest(), BrandingConfig.branding_id, Assembly.GetExecutingAssembly().GetName().Version.ToString());
            // The array is sized to the number of users returned, and i fills it in the same
            // order.
            RequestPostNodesFilesKeysItem[] keysToPost = new RequestPostNodesFilesKeysItem[responseMissing.Users.Length];
            int i = 0;
            foreach (ResponseGetNodesMissingFileKeysUser user in responseMissing.Users)
            {
                UserPublicKey userPublicKey = new UserPublicKey()
                {
                    PublicKey = user.UserPublicKey.PublicKey,
                    Version = user.UserPublicKey.Version
                };
                // Each user gets the same plain file key, encrypted with that user's own public
                // key.
                EncryptedFileKey encryptedFileKey = Crypto.EncryptFileKey(plainKey, userPublicKey);
                keysToPost[i] = new RequestPostNodesFilesKeysItem()
                {
                    FileId = currentAttachmentProperty.SharingProperties.NodeId,
                    FileKey = new FileKey()
                    {
                        Iv = encryptedFileKey.Iv,
                        Key = encryptedFileKey.Key,
                        Tag = encryptedFileKey.Tag,
                        Version = encryptedFileKey.Version
                    },
                    UserId = user.UserId
                };
                i++;
            }

            // When no users are missing a key, nothing is posted.
            if (keysToPost.Length == 0)
            {
                return;
            }
            else
            {
                ApiCallManager.PostNodesFilesKeys(new RequestPostNodesFilesKeys(Globals.ThisAddIn.RegistrySettings.GetServerSettings().TargetServer.SettingValue, keysToPost), ThisAddIn.CreateOauthRequest(), BrandingConfig.branding_id, Assembly.GetExecutingAssembly().GetName().Version.ToString());
            }
        }

        /// <summary>
        /// Builds an upload-share request for the node from the share settings, with the given
        /// account name. Password, expiration and upload limit are set only when their flags are
        /// on; NotifyCreator is always copied.
        /// </summary>
        private RequestPostSharesUploads CreateRequestPostSharesUploads(string accountName, List<string> smsNumberList, SdsSpecificShareProperties shareSettings)
        {
            RequestPostSharesUploads requestForUploadShare = new RequestPostSharesUploads(Globals.ThisAddIn.RegistrySettings.GetServerSettings().TargetServer.SettingValue,
                                                                                                         shareSettings.NodeId, accountName);

            // SMS goes out only when there are numbers and a download password is used. For
            // numbers a, b and c the loop builds "a,b,c", with no comma after the last.
            if (smsNumberList.Count > 0 && shareSettings.UseDownloadPassword)
            {
                requestForUploadShare.SendSMS = true;
                string smsNumbers = "";
                for (int i = 0; i < smsNumberList.Count; i++)
                {
                    if (i == smsNumberList.Count - 1)
                    {
                        smsNumbers += smsNumberList[i];
                    }
                    else
                    {
                        smsNumbers += smsNumberList[i] + ",";
                    }
                }
                requestForUploadShare.SMSRecipients = smsNumbers;
            }

            if (shareSettings.UseDownloadPassword)
            {
                // The stored password is decrypted first; when that gives null or empty, the last
                // download password from the share settings is used.
                requestForUploadShare.Password = OAICrypto.Decrypt(shareSettings.EncryptedDownloadPw);
                if (string.IsNullOrEmpty(requestForUploadShare.Password)) //Check for last download password...
                {
                    requestForUploadShare.Password = Globals.ThisAddIn.RegistrySettings.GetShareSettings().LastDownloadPassword.SettingValue;
                }
            }

            if (shareSettings.Expires)
            {
                requestForUploadShare.UploadAccountExpiration = new Expiration(true) { ExpireAt = shareSettings.ExpirationDate };
            }

            if (shareSettings.LimitDownload)
            {
                // The upload limit is taken from the same count setting used for download limits.
                requestForUploadShare.MaxUploads = shareSettings.LimitDownladToCount;
            }

            requestForUploadShare.NotifyCreator = shareSettings.InformCreatorViaMail;

            return requestForUploadShare;
        }

        /// <summary>
        /// Builds a download-share request with the same password, SMS, expiration and limit rules
        /// as the upload-share builder. CheckEncryptionInfoForSharingRequest takes a request of
        /// this type and, for encrypted content, clears the password and SMS fields set here.
        /// </summary>
        private RequestPostSharesDownloads CreateRequestPostSharesDownloadsForUnencryptedShare(List<string> smsNumberList, SdsSpecificShareProperties shareSettings)
        {
            RequestPostSharesDownloads requestForUnencryptedSharing = new RequestPostSharesDownloads(Globals.ThisAddIn.RegistrySettings.GetServerSettings().TargetServer.SettingValue, shareSettings.NodeId);

            if (smsNumberList.Count > 0 && shareSettings.UseDownloadPassword)
            {
                requestForUnencryptedSharing.SendSMS = true;
                string smsNumbers = "";
                for (int i = 0; i < smsNumberList.Count; i++)
                {
                    if (i == smsNumberList.Count - 1)
                    {
                        smsNumbers += smsNumberList[i];
                    }
                    else
                    {
                        smsNumbers += smsNumberList[i] + ",";
                    }
                }
                requestForUnencryptedSharing.SMSRecipients = smsNumbers;
            }

            if (shareSettings.UseDownloadPassword)
            {
                // Same fallback as above: an empty decrypted password is replaced by the last
                // download password from the share settings.
                requestForUnencryptedSharing.Password = OAICrypto.Decrypt(shareSettings.EncryptedDownloadPw);
                if (string.IsNullOrEmpty(requestForUnencryptedSharing.Password)) //Check for last download password...
                {
                    requestForUnencryptedSharing.Password = Globals.ThisAddIn.RegistrySettings.GetShareSettings().LastDownloadPassword.SettingValue;
                }
            }

            if (shareSettings.Expires)
            {
                // ShareLinkExpiration is set only when Expires is on; otherwise the request
                // carries no expiration.
                requestForUnencryptedSharing.ShareLinkExpiration = new Expiration(true) { ExpireAt = shareSettings.ExpirationDate };
            }

            if (shareSettings.LimitDownload)
            {
                requestForUnencryptedSharing.MaxDownloads = shareSettings.LimitDownladToCount;
            }

            requestForUnencryptedSharing.NotifyCreator = shareSettings.InformCreatorViaMail;

            return requestForUnencryptedSharing;
        }

    }
}
