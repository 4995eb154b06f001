/*
 * Runs one conversion task for an Outlook item on a background thread and exposes its progress,
 * icons and error state as bindable properties. Depending on the task type, it uploads a local
 * file, creates an upload or download share through Globals.ThisAddIn.Api, or does both, and then
 * writes the resulting link into the item's Word body. Callers construct it, call StartWorking
 * with an IProcessTaskCallback, and may cancel through StopWorking or CancelProcessCommand.
 * Overall progress deltas go to that callback, and the run ends with exactly one of OnFinished,
 * OnCanceled or OnFailed. UploadFile rewrites the shared _processProperties (node id, path, name,
 * type), which the later share and link steps then read.
 */
using System;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using MELNORIX.Classes;
using MELNORIX.Classes.Exceptions;
using MELNORIX.Classes.OaiConfiguration;
using MELNORIX.Classes.OutlookHandling;
using MELNORIX.Classes.Utils;
using MELNORIX.Properties;
using Dracoon.Sdk.Error;
using Dracoon.Sdk.Model;
using log4net;
using Document = Microsoft.Office.Interop.Word.Document;
using Hyperlink = Microsoft.Office.Interop.Word.Hyperlink;

namespace MELNORIX.Ui.UiModels.ViewModels
{
    /// <summary>
    /// Implements IFileUploadCallback because it passes itself to Api.UploadFile, so upload
    /// progress comes back through OnRunning and the other callbacks below.
    /// </summary>
    public class ProcessTask : ViewModelBase, IFileUploadCallback
    {
        private static readonly ILog LOG = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Static, so it is shared by every task. It makes the read, report and write sequence in
        /// OnRunning atomic with respect to other progress callbacks.
        /// </summary>
        private static readonly object _currentProgressLock = new object();

        #region Properties

        /// <summary>
        /// Used to make action ids unique: the upload runs as DisplayName + "_pid" + id, and key
        /// generation runs as "GenerateMissingFileKeysProcess_" + id.
        /// </summary>
        public int _processId;

        public string ProcessTitle
        {
            get => _processTitle;
            set
            {
                _processTitle = value;
                OnPropertyChanged(nameof(ProcessTitle));
            }
        }

        public long CurrentProcessActionProgress
        {
            get => _currentProcessActionProgress;
            set
            {
                _currentProcessActionProgress = value;
                OnPropertyChanged(nameof(CurrentProcessActionProgress));
            }
        }

        public long MaximumProcessProgress
        {
            get => _maximumProcessProgress;
            set
            {
                _maximumProcessProgress = value;
                OnPropertyChanged(nameof(MaximumProcessProgress));
            }
        }

        public string OccurredErrorMessage
        {
            get => _occurredErrorMessage;
            set
            {
                _occurredErrorMessage = value;
                OnPropertyChanged(nameof(OccurredErrorMessage));
                // Also raises OccurredErrorMessageVisible, because that property is derived and
                // has no setter of its own. An empty or whitespace-only message keeps the error
                // text collapsed.
                OnPropertyChanged(nameof(OccurredErrorMessageVisible));
            }
        }

        public Visibility OccurredErrorMessageVisible
        {
            get
            {
                if (string.IsNullOrWhiteSpace(_occurredErrorMessage))
                    return Visibility.Collapsed;
                return Visibility.Visible;
            }
        }

        public string HyperlinkErrorMessage
        {
            get => _hyperlink;
            set
            {
                _hyperlink = value;
                OnPropertyChanged(nameof(HyperlinkErrorMessage));
                OnPropertyChanged(nameof(HyperlinkErrorMessageVisible));
                OnPropertyChanged(nameof(HyperlinkErrorMessageId));
            }
        }

        public Visibility HyperlinkErrorMessageVisible
        {
            get
            {
                if (string.IsNullOrWhiteSpace(_hyperlink))
                    return Visibility.Collapsed;
                return Visibility.Visible;
            }
        }

        public string HyperlinkErrorMessageId
        {
            get => _hyperlinkId;
            set
            {
                _hyperlinkId = value;
                // Raises all three hyperlink notifications, so the link text, its visibility and
                // its id refresh together whichever of the two setters is used.
                OnPropertyChanged(nameof(HyperlinkErrorMessage));
                OnPropertyChanged(nameof(HyperlinkErrorMessageVisible));
                OnPropertyChanged(nameof(HyperlinkErrorMessageId));
            }
        }

        public string ProgressBarForeground
        {
            get => _progressbarForeground;
            set
            {
                _progressbarForeground = value;
                OnPropertyChanged(nameof(ProgressBarForeground));
            }
        }

        public ImageSource ProcessIcon
        {
            get => _processIcon;
            set
            {
                _processIcon = value;
                OnPropertyChanged(nameof(ProcessIcon));
            }
        }

        public ImageSource ActionIcon
        {
            get => _actionIcon;
            set
            {
                _actionIcon = value;
                OnPropertyChanged(nameof(ActionIcon));
            }
        }

        public ICommand CancelProcessCommand
        {
            get
            {
                // Created lazily on first access, and the same instance is returned afterwards.
                if (_cancelProcessCommand == null)
                    _cancelProcessCommand = new DelegateCommand(ExecuteCancelProcessCommand);

                return _cancelProcessCommand;
            }
        }

        public Visibility CancelProcessCommandVisible
        {
            get
            {
                // _cancelProcessCommandAvailable is a plain field, so each place that clears it
                // must raise OnPropertyChanged for CancelProcessCommandVisible itself, or the
                // button stays visible.
                if (_cancelProcessCommandAvailable)
                    return Visibility.Visible;

                return Visibility.Collapsed;
            }
        }

        #endregion Properties

        #region Process Stuff

        /// <summary>
        /// Number of overall-progress units this task contributes; the constructor overwrites the
        /// default. Work reports the remainder after the byte-based upload deltas. For example,
        /// with 1000 units and FileSize 800, OnRunning reports 800 in total, and Work then reports
        /// 1000 - 800 = 200.
        /// </summary>
        private long _overallSingleProgressMax = 1;

        private readonly string _progressForegroundWorking = "#2E7D32";
        private readonly string _progressForegroundFail = "#C62828";

        private string _processTitle;
        private long _currentProcessActionProgress;
        /// <summary>
        /// The default of 2 fits share-only tasks, where the share step and the link step each add
        /// one. UploadFile replaces it with FileSize + 2.
        /// </summary>
        private long _maximumProcessProgress = 2;

        /// <summary>
        /// Empty initial values keep both error areas collapsed until a failure sets them.
        /// </summary>
        private string _occurredErrorMessage = "";
        private string _hyperlink = "";
        private string _hyperlinkId = "";

        private string _progressbarForeground;

        private DelegateCommand _cancelProcessCommand;
        private ImageSource _processIcon;
        private ImageSource _actionIcon;

        private readonly DracoonConversionItemProperties _processProperties;
        private Thread _worker;
        private IProcessTaskCallback _callback;
        private readonly OutlookItemContainer _outlookItem;

        /// <summary>
        /// Holds the display name from before UploadFile may rename it. The plain-text fallback in
        /// InsertLinkIntoMail uses it to rebuild and find the placeholder text.
        /// </summary>
        private string _cachedFileName;

        private bool _cancelProcessCommandAvailable = true;

        #endregion Process Stuff

        #region Constructor + Initializers

            /// <summary>
            /// Only prepares display state here; no work starts until StartWorking.
            /// </summary>
            public ProcessTask(int processId, DracoonConversionItemProperties processProperties,
            OutlookItemContainer outlookItem, long overallSingleProgressMax)
        {
            _overallSingleProgressMax = overallSingleProgressMax;

            ProgressBarForeground = _progressForegroundWorking;

            ImageSource tmpIcon = ImageHandler.ConvertBitmapToBitmapImage(
                ImageHandler.GetIconForFile(processProperties.DisplayName,
                    ImageHandler.ShellIconSize.SmallIcon));

            // A frozen ImageSource is read-only and can be used from threads other than the one
            // that created it. This matters because these properties can be read while the worker
            // thread raises change notifications.
            tmpIcon.Freeze();
            ProcessIcon = tmpIcon;
            ImageSource actionImage =
                ImageHandler.GenerateColoredBitmapImageFromSvgBytes(
                    Util.GenerateSvgColorDict(Config.COLOR_DARK_GREY), Resources.ico_remove, 12);
            actionImage.Freeze();
            ActionIcon = actionImage;

            _processProperties = processProperties;
            _outlookItem = outlookItem;
            _processId = processId;
            ProcessTitle = processProperties.DisplayName;
        }

        #endregion Constructor + Initializers

        #region Process Methods

        /// <summary>
        /// True only for MailBodyCrypto. InsertLinkIntoMail uses this to add a new link instead of
        /// reusing an existing one.
        /// </summary>
        public bool IsMailBodyEncryptionTask()
        {
            switch (_processProperties.Type)
            {
                case DracoonConversionItemProperties.ConversionType.MailBodyCrypto:
                    return true;
            }

            return false;
        }

        public void StopWorking()
        {
            // Aborts only while _stillCancelable is true. InsertLinkIntoMail clears that flag
            // before it edits the mail, so once link insertion starts, a cancel leaves the thread
            // running. An abort surfaces in Work as a ThreadAbortException.
            if (_worker != null && _worker.IsAlive && _stillCancelable)
                _worker.Abort();
        }

        /// <summary>
        /// Stays true until Work starts on its thread, so IsWaiting tells a task that is still
        /// queued apart from one that is running.
        /// </summary>
        private bool _isWaiting = true;
        private bool _stillCancelable = true;

        public bool IsWaiting()
        {
            return _isWaiting;
        }

        // Start the internal working thread
        public void StartWorking(IProcessTaskCallback callback)
        {
            // Must be assigned before the thread starts, because every path in Work reports
            // through _callback.
            _callback = callback;
            // A background thread does not keep the process alive on shutdown.
            _worker = new Thread(Work) {IsBackground = true};
            _worker.Start();
        }

        private void FinalizeWork()
        {
            // Fills the bar completely whatever steps ran, and hides cancel before reporting
            // completion.
            CurrentProcessActionProgress = MaximumProcessProgress;
            _cancelProcessCommandAvailable = false;
            OnPropertyChanged(nameof(CancelProcessCommandVisible));
            _callback.OnFinished(this);
        }

        // This method is the actual background thread
        public void Work()
        {
            try
            {
                // Applies the add-in language to this thread, so localized Strings used in error
                // messages and inserted mail text match it.
                Thread.CurrentThread.CurrentUICulture = new CultureInfo(Globals.ThisAddIn.GetLanguageId());
                _isWaiting = false;

                _cachedFileName = _processProperties.DisplayName;

                switch (_processProperties.Type)
                {
                    // ULOnly returns early. This skips the RemoveItemProperty call at the end of
                    // the try block and inserts no link.
                    case DracoonConversionItemProperties.ConversionType.ULOnly:

                        UploadFile();
                        // Adds the units not covered by the byte deltas from OnRunning, so this
                        // task's overall total comes to _overallSingleProgressMax.
                        _callback.OnOverallProgress(this, _overallSingleProgressMax - _processProperties.FileSize);
                        FinalizeWork();
                        return;
                    case DracoonConversionItemProperties.ConversionType.ULShare:

                        ProcessTypeULShare();
                        _callback.OnOverallProgress(this, _overallSingleProgressMax);
                        break;

                    case DracoonConversionItemProperties.ConversionType.DLShare:

                        ProcessTypeDLShare();
                        _callback.OnOverallProgress(this, _overallSingleProgressMax);
                        break;

                    case DracoonConversionItemProperties.ConversionType.DLShareWithUpload:

                        UploadFile();
                        // Re-adds _processProperties after UploadFile changed its node id, path,
                        // name and type (now DLShare), before the share is created from them.
                        _outlookItem.RemoveItemProperty(_processProperties);
                        _outlookItem.AddItemProperty(_processProperties);
                        ProcessTypeDLShare();
                        _callback.OnOverallProgress(this, _overallSingleProgressMax - _processProperties.FileSize);
                        break;

                    case DracoonConversionItemProperties.ConversionType.MailBodyCrypto:
                        // The exported PDF becomes the file to upload. Its size and name are read
                        // back so UploadFile's progress maximum and upload name match the exported
                        // file.
                        _processProperties.LocalFilePath = _outlookItem.ExportAsPDF();

                        FileInfo fileInfo = new FileInfo(_processProperties.LocalFilePath);
                        _processProperties.FileSize = fileInfo.Length;
                        _processProperties.DisplayName = new FileInfo(_processProperties.LocalFilePath).Name;

                        Document document = _outlookItem.associatedWordDocument;
                        // Clears the whole Word body, so the original message text remains only in
                        // the PDF. InsertLinkIntoMail then writes into the empty body.
                        document.Range().Delete();

                        // Remove attachments before doing an upload, one per call and the last first,
                        // as each removal renumbers the ones after it
                        var attachments = _outlookItem.SelectAllItemAttachments();
                        // Indexes run from Count down to 1 because the collection is accessed with
                        // 1-based indexes. An empty collection skips the loop.
                        for (int index = attachments.Count; index >= 1; index--)
                        {
                            _outlookItem.RemoveAttachmentsFromOutlookItem(attachments[index]);
                        }
                        UploadFile();

                        _outlookItem.RemoveItemProperty(_processProperties);
                        _outlookItem.AddItemProperty(_processProperties);
                        // Passing true switches the API context around the share request, as
                        // described in ProcessTypeDLShare.
                        ProcessTypeDLShare(true);
                        _callback.OnOverallProgress(this, _overallSingleProgressMax - _processProperties.FileSize);

                        break;
                }

                // Runs for every share type once the link is in the mail. ULOnly never gets here.
                _outlookItem.RemoveItemProperty(_processProperties);
                FinalizeWork();
            }
            catch (ThreadAbortException)
            {
                _cancelProcessCommandAvailable = false;
                // Reports the remaining units, computed as _overallSingleProgressMax minus the
                // action progress reached so far.
                _callback.OnOverallProgress(this, _overallSingleProgressMax - CurrentProcessActionProgress);
                OnPropertyChanged(nameof(CancelProcessCommandVisible));
                _callback.OnCanceled(this);
            }
            catch (DracoonAddInException e)
            {
                ProgressBarForeground = _progressForegroundFail;
                OccurredErrorMessage = e.LocalizedErrorMessage;
                // A password-validation failure gets a more specific message.
                // GetSpecificPasswordErrorMessage may also set the settings hyperlink.
                if (e.Cause == AddInExceptionCauses.PasswordValidation)
                    OccurredErrorMessage = GetSpecificPasswordErrorMessage();
                _cancelProcessCommandAvailable = false;
                OnPropertyChanged(nameof(CancelProcessCommandVisible));
                _callback.OnFailed(this, e);
            }
            catch (Exception e)
            {
                // Other exceptions set no error text, so only the bar color shows the failure; the
                // exception itself goes to OnFailed.
                ProgressBarForeground = _progressForegroundFail;
                _cancelProcessCommandAvailable = false;
                OnPropertyChanged(nameof(CancelProcessCommandVisible));
                _callback.OnFailed(this, e);
            }
        }

        #region process methods

        /// <summary>
        /// Creates an upload share on the node in ShareSettings and inserts its link into the mail.
        /// Options that are switched off are sent as null.
        /// </summary>
        private void ProcessTypeULShare()
        {
            LOG.Debug("Init upload share [ULShareName: " + _processProperties.DisplayName + " | TargetNode: " +
                      _processProperties.ShareSettings.NodePath + "].");
            // One of the two non-byte progress steps; InsertLinkIntoMail adds the other.
            CurrentProcessActionProgress++;

            CreateUploadShareRequest req = new CreateUploadShareRequest(
                _processProperties.ShareSettings.NodeId,
                _processProperties.DisplayName)
            {
                NotifyCreator = _processProperties.ShareSettings.InformCreatorViaMail,
                Expiration = _processProperties.ShareSettings.Expires
                    ? _processProperties.ShareSettings.ExpirationDate
                    : null,
                MaxAllowedUploads = _processProperties.ShareSettings.LimitDownload
                    ? _processProperties.ShareSettings.LimitDownladToCount
                    : (int?) null,
                ShowUploadedFiles = _processProperties.ShareSettings.ShowUploadedFiles,
                MaxAllowedTotalSizeOverAllUploadedFiles = _processProperties.ShareSettings.LimitUploadedFilesSizeEnabled
                    ? _processProperties.ShareSettings.LimitUploadedFilesSize
                    : (long?) null
            };

            // SMS recipients are set only when a password is used. If decryption throws
            // ArgumentNullException, the last password stored in the general options is used
            // instead.
            if (_processProperties.ShareSettings.UseDownloadPassword)
            {
                req.SmsRecipients = _processProperties.SMSNumbers;
                try
                {
                    req.AccessPassword =
                        DPAPIUtils.Decrypt(_processProperties.ShareSettings.EncryptedDownloadPw);
                }
                catch (ArgumentNullException)
                {
                    req.AccessPassword = Globals.ThisAddIn.RegistrySettings.GetGeneralOptions().LastPassword
                        .SettingValue;
                }
            }

            // The share name is DisplayName; the third argument is passed as null.
            string accessKey =
                Globals.ThisAddIn.Api.CreateUploadShare(_processProperties.DisplayName, req, null).AccessKey;
            InsertLinkIntoMail(accessKey);
        }

        /// <summary>
        /// Creates a download share for the node in ShareSettings; after an upload, that is the
        /// node UploadFile just created.
        /// </summary>
        private void ProcessTypeDLShare(bool isMailEncryptionFile = false)
        {
            LOG.Debug("Init download share for [DLShareItem: " + _processProperties.DisplayName + " | Target: " +
                      _processProperties.ShareSettings.NodePath + "]");
            CurrentProcessActionProgress++;

            CreateDownloadShareRequest req = new CreateDownloadShareRequest(
                _processProperties.ShareSettings.NodeId)
            {
                NotifyCreator = _processProperties.ShareSettings.InformCreatorViaMail,
                Expiration = _processProperties.ShareSettings.Expires
                    ? _processProperties.ShareSettings.ExpirationDate
                    : null,
                MaxAllowedDownloads = _processProperties.ShareSettings.LimitDownload
                    ? _processProperties.ShareSettings.LimitDownladToCount
                    : (int?) null,
                Notes = _processProperties.ShareSettings.ShareNotes
            };

            if (_processProperties.ShareSettings.UseDownloadPassword)
            {
                // For an encrypted node, the stored password becomes the encryption password and
                // no SMS recipients are set. For other nodes, it becomes the access password and
                // is sent with SMS recipients.
                if (_processProperties.ShareSettings.NodeIsEncrypted)
                {
                    req.EncryptionPassword =
                        DPAPIUtils.Decrypt(_processProperties.ShareSettings.EncryptedDownloadPw);
                }
                else
                {
                    req.SmsRecipients = _processProperties.SMSNumbers;
                    req.AccessPassword =
                        DPAPIUtils.Decrypt(_processProperties.ShareSettings.EncryptedDownloadPw);
                }
            }

            // For the mail-body PDF the API client is switched to the "enc" context for the share
            // request and then switched back. The reset also runs if CreateDownloadShare throws.
            if (isMailEncryptionFile)
                Globals.ThisAddIn.Api.ReInitDracoonApiClient("enc");

            string accessKey;
            try
            {
                accessKey =
                    Globals.ThisAddIn.Api.CreateDownloadShare(_processProperties.DisplayName, req, null)
                        .AccessKey;
            }
            finally
            {
                if (isMailEncryptionFile)
                    Globals.ThisAddIn.Api.ReInitDracoonApiClient("");
            }

            // Runs only after the API context has been reset in the finally block.
            InsertLinkIntoMail(accessKey);
        }

        /// <summary>
        /// Uploads LocalFilePath into the target node and rewrites _processProperties to describe
        /// the new node. On success, it deletes the temporary file.
        /// </summary>
        private void UploadFile()
        {
            LOG.Debug("Init uploading [DisplayName: " +
                      _processProperties.DisplayName + " | Target: " + _processProperties.ShareSettings.NodePath +
                      " | LocalFilePath: " + _processProperties.LocalFilePath + "].");
            CurrentProcessActionProgress = 0;
            // Allows one unit per byte plus the share step and the link step. When FileSize is -1,
            // the extra unit brings the total to 2, the same as for a share-only task.
            MaximumProcessProgress = _processProperties.FileSize + 2;
            if (_processProperties.FileSize == -1)
                MaximumProcessProgress += 1;

            if (!FileHandler.TemporaryFileExists(_processProperties.LocalFilePath))
            {
                // Cause Unknown sends this to Work's DracoonAddInException handler, which shows
                // the localized message with the path.
                throw new DracoonAddInException(
                    "Temporary file doesn't exists anymore. [Path: " + _processProperties.LocalFilePath + "].",
                    string.Format(Strings.AddInError_TemporaryFileMissing, _processProperties.LocalFilePath),
                    AddInExceptionCauses.Unknown);
            }

            // AutoRename lets the server choose a new name on a collision. That is why the name
            // and path are read back from the returned node below.
            FileUploadRequest uploadRequest = new FileUploadRequest(
                _processProperties.ShareSettings.NodeId,
                _processProperties.DisplayName,
                Util.FromInteger(_processProperties.ShareSettings.Classification),
                ResolutionStrategy.AutoRename,
                null,
                _processProperties.ShareSettings.DeleteAfterExpiration
                    ? _processProperties.ShareSettings.ExpirationDate
                    : null);

            Node fileNode = null;
            using (Stream stream = File.OpenRead(_processProperties.LocalFilePath))
            {
                // Passing this as the callback makes OnRunning report byte progress. The stream is
                // closed when the call returns or throws.
                fileNode = Globals.ThisAddIn.Api.UploadFile(_processProperties.DisplayName + "_pid" + _processId,
                    uploadRequest, stream, _processProperties.FileSize, this);
            }

            LOG.Debug("Uploading successful [DisplayName: " + _processProperties.DisplayName + " | NewNodePath: " +
                      fileNode.ParentPath + fileNode.Name + "]");

            // For an encrypted node, missing file keys are generated asynchronously. The callback
            // only logs failures and does not hold up this task.
            if (fileNode.IsEncrypted.Value)
            {
                Globals.ThisAddIn.Api.GenerateMissingFileKeys(
                    "GenerateMissingFileKeysProcess_" + _processId,
                    fileNode.Id, GenerateMissingFileKeysCallback);
            }

            // Later steps (the share request, the link text and the stored item property) read
            // these updated values instead of the pre-upload ones.
            _processProperties.ShareSettings.NodeId = fileNode.Id;
            _processProperties.ShareSettings.NodePath = fileNode.ParentPath + fileNode.Name;
            _processProperties.ShareSettings.NodeIsEncrypted = fileNode.IsEncrypted.Value;
            _processProperties.DisplayName = fileNode.Name;

            // From here on the task is treated as a share of an existing node.
            if (_processProperties.Type == DracoonConversionItemProperties.ConversionType.DLShareWithUpload)
                _processProperties.Type = DracoonConversionItemProperties.ConversionType.DLShare;

            // Reached only after a successful upload; if an earlier step throws, the temporary
            // file stays.
            FileHandler.DeleteTemporaryFile(_processProperties.LocalFilePath);
        }

        /// <summary>
        /// Writes the share link into the mail body for the given access key. Word formatting is
        /// used where it is available, and plain text otherwise.
        /// </summary>
        private void InsertLinkIntoMail(string accessKey)
        {
            CurrentProcessActionProgress++;

            // Cleared before any mail edit, so StopWorking can no longer abort the thread partway
            // through a change to the body.
            _stillCancelable = false;

            // The lock is static on WindowShareCreationProcessViewModel, so only one task at a
            // time edits an Outlook item's Word document.
            lock (WindowShareCreationProcessViewModel._outlookContainerInsertionLock)
            {
                if (_outlookItem.CanUseFormattedSharedLinks())
                {
                    Hyperlink link = null;

                    if (IsMailBodyEncryptionTask())
                    {

                        // Adds a new hyperlink at the current Word selection, with "encryption" as
                        // its display text. Its address and text are replaced a few lines below.
                        link = _outlookItem.associatedWordDocument.Application.ActiveDocument.Hyperlinks.Add(
                            _outlookItem.associatedWordDocument.Application.Selection.Range, "www.placeholder.example",
                            Missing.Value,
                            Missing.Value, "encryption", Missing.Value);
                        link.Range.Select();

                        InstabrandSettings settings = Globals.ThisAddIn.RegistrySettings.GetInstabrandSettings();
                        // Puts the localized info text, with the product name, in front of the
                        // selected link.
                        _outlookItem.associatedWordDocument.Application.Selection.Range.InsertBefore(
                            string.Format(Strings.Text__MailInsertion_MailBodyCrypto_Info,
                                settings.ProductName.SettingValue) + "\r\n\r\n");
                    }
                    else
                    {
                        // For other task types, the link was already placed in the body and is
                        // found by the task's identifier.
                        link = _outlookItem.GetLinkByIdentifier(_processProperties.Identifier);
                    }

                    // Saved so the original color can be put back after the address and text are
                    // replaced.
                    dynamic tmpColor = link.Range.Font.Color;

                    // The address always uses the Full style, while the visible text follows the
                    // user's InsertLinkStyle option.
                    link.Address = Util.GenerateHyperlinkDisplayName(_processProperties, accessKey,
                        InsertLinkStyleTypes.Full);

                    link.TextToDisplay = Util.GenerateHyperlinkDisplayName(_processProperties, accessKey,
                        Globals.ThisAddIn.RegistrySettings.GetGeneralOptions().InsertLinkStyle.SettingValue);

                    link.Range.Select();

                    // The extra text is added only when the share expires.
                    if (_processProperties.ShareSettings.Expires)
                        _outlookItem.associatedWordDocument.Application.Selection.Range.InsertAfter(
                            Util.GenerateHyperlinkPostText(_processProperties));

                    link.Range.Select();
                    link.Range.Font.Color = tmpColor;
                }
                else
                {
                    LOG.Warn("Current mail is not possible to format...");
                    // The fallback text is the Full-style link followed by the post text, whether
                    // or not the share expires.
                    string linkInsertText = Util.GenerateHyperlinkDisplayName(_processProperties, accessKey,
                                                InsertLinkStyleTypes.Full) +
                                            Util.GenerateHyperlinkPostText(_processProperties);
                    if (IsMailBodyEncryptionTask())
                    {
                        InstabrandSettings settings = Globals.ThisAddIn.RegistrySettings.GetInstabrandSettings();
                        _outlookItem.associatedWordDocument.Content.InsertAfter(
                            string.Format(Strings.Text__MailInsertion_MailBodyCrypto_Info,
                                settings.ProductName.SettingValue) + "\r\n\r\n" + linkInsertText);
                    }
                    else
                    {
                        // Runs a case-sensitive search for the placeholder built from
                        // _cachedFileName and passes linkInsertText as the replacement text.
                        _outlookItem.associatedWordDocument.Content.Find.Execute(
                            Util.GenerateHyperlinkDisplayName(_processProperties, _cachedFileName,
                                InsertLinkStyleTypes.Full),
                            true, Type.Missing, Type.Missing, Type.Missing, Type.Missing,
                            Type.Missing,
                            Type.Missing, Type.Missing, linkInsertText, true, Type.Missing, Type.Missing,
                            Type.Missing, Type.Missing);
                    }
                }

                // Runs inside the lock after both insertion paths.
                _outlookItem.TryToSetMeetingRTFBodyFromAppointmentRTFBody();
            }
        }

        #endregion process methods

        #endregion Process Methods

        #region Command Delegates

        private void ExecuteCancelProcessCommand(object parameter)
        {
            // If link insertion has already started, StopWorking does nothing, but the cancel
            // button is still hidden.
            StopWorking();
            _cancelProcessCommandAvailable = false;
            OnPropertyChanged(nameof(CancelProcessCommandVisible));
        }

        #endregion Command Delegates

        #region Password Error Analyser

        /// <summary>
        /// Checks the password again to pick a message. If the pre-check passes, the failure is
        /// reported as the dictionary-word rule. If it throws, the message says the requirements
        /// are not met and a hyperlink with id "settingsPassword" is shown.
        /// </summary>
        private string GetSpecificPasswordErrorMessage()
        {
            try
            {
                Globals.ThisAddIn.ResetPasswordPolicies();
                Globals.ThisAddIn.PasswordValidator.PreCheckSharePasswordValidity(
                    _processProperties.ShareSettings.EncryptedDownloadPw != null
                        ? DPAPIUtils.Decrypt(_processProperties.ShareSettings.EncryptedDownloadPw)
                        : Globals.ThisAddIn.RegistrySettings.GetGeneralOptions().LastPassword.SettingValue);

                return Strings.AddInError_PasswordRequirements_DictionaryWord;
            }
            catch (PasswordValidationException)
            {
                HyperlinkErrorMessage = Strings.AddInError_PasswordRequirements_Hyperlink;
                HyperlinkErrorMessageId = "settingsPassword";
                return Strings.AddInError_PasswordRequirementsNotFulfilled_ProcessError;
            }
        }

        #endregion Password Error Analyser

        #region Upload callbacks

        /// <summary>
        /// Cancellation and failure of the upload are left to Work, which catches the resulting
        /// exceptions.
        /// </summary>
        public void OnCanceled(string actionId)
        {
        }

        public void OnFailed(string actionId, DracoonException occurredError)
        {
        }

        /// <summary>
        /// Hides cancel once the upload itself has finished.
        /// </summary>
        public void OnFinished(string actionId, Node resultNode)
        {
            _cancelProcessCommandAvailable = false;
            OnPropertyChanged(nameof(CancelProcessCommandVisible));
        }

        /// <summary>
        /// Reports only the bytes added since the last call, then stores the new total. For
        /// example, after 300 bytes a call with 500 reports 200 and sets the progress to 500.
        /// </summary>
        public void OnRunning(string actionId, long bytesUploaded, long bytesTotal)
        {
            lock (_currentProgressLock)
            {
                _callback.OnOverallProgress(this, bytesUploaded - CurrentProcessActionProgress);
                CurrentProcessActionProgress = bytesUploaded;
            }
        }

        public void OnStarted(string actionId)
        {
        }

        #endregion Upload callbacks

        #region Method callbacks

        /// <summary>
        /// Result of the asynchronous key generation. Only a DracoonAddInException is acted on, by
        /// logging its inner exception; any other result is ignored.
        /// </summary>
        private void GenerateMissingFileKeysCallback(object result)
        {
            // we just want to catch the failed action here...
            DracoonAddInException e = result as DracoonAddInException;
            if (e != null)
            {
                Config.LogException(LOG, "Generate missing file keys async failed. ", e.InnerException);
            }
        }

        #endregion Method callbacks
    }
}
