/*
 * Drives a progress window for a batch of conversion items. The constructor sizes the overall
 * progress bar and starts a background thread that wraps each item in a ProcessTask and starts the
 * first ones. Tasks report back through the IProcessTaskCallback methods, which adjust the running
 * count under _processesCollectionLock and call StartNextWaitingTasks to fill the free slots. At
 * most three tasks run at once, and a mail-body-encryption task waits until every other task has
 * reported OnFinished. Finished and cancelled tasks leave the list after a short delay, and once
 * the list is empty the window closes itself.
 */
using MELNORIX.Classes;
using MELNORIX.Classes.OutlookHandling;
using MELNORIX.Classes.Utils;
using MELNORIX.Properties;
using MELNORIX.Ui.UiModels;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;

namespace MELNORIX.Ui.UiModels.ViewModels
{
    public class WindowShareCreationProcessViewModel : ViewModelBase, IProcessTaskCallback
    {
        private readonly object _processesCollectionLock = new object();
        private ObservableCollection<ProcessTask> _processes;
        private long _processesCount;
        private long _processesFinishedCount;
        private long _progressBarMaximum;
        private long _progressBarCurrent;
        /// <summary>
        /// The share of the progress bar given to each task. The constructor raises it to one more
        /// than the largest upload file size, so each task's slice can hold its whole byte count.
        /// </summary>
        private long _progressStepSize = 1;
        private DelegateCommand _cancelCommand;
        private DelegateCommand _closeCommand;
        private Visibility _cancelCommandVisible;
        private Visibility _closeCommandVisible = Visibility.Collapsed;
        private string _progressbarForeground;
        internal static readonly object _outlookContainerInsertionLock = new object();
        internal static readonly object _currentProgressLock = new object();
        private IView _view;
        private Thread _worker;
        /// <summary>
        /// Counts tasks that were started and have not yet reported finished, cancelled or failed;
        /// it is changed only while _processesCollectionLock is held.
        /// </summary>
        private int _runningTasks;
        private readonly int MAXIMUM_TASKS = 3; //Microsoft outlook cant perform more than 3 tasks at the same time. Otherwise mail sending failed.
        public long ProcessesCount
        {
            get { return _processesCount; }
            set
            {
                _processesCount = value;
                OnPropertyChanged("ProcessesCount");
            }
        }
        public long ProcessesFinishedCount
        {
            get { return _processesFinishedCount; }
            set
            {
                _processesFinishedCount = value;
                OnPropertyChanged("ProcessesFinishedCount");
            }
        }

        public long ProgressBarMaximum
        {
            get { return _progressBarMaximum; }
            set
            {
                _progressBarMaximum = value;
                OnPropertyChanged("ProgressBarMaximum");
            }
        }

        public long ProgressBarCurrent
        {
            get { return _progressBarCurrent; }
            set
            {
                _progressBarCurrent = value;
                OnPropertyChanged("ProgressBarCurrent");
            }
        }

        public ObservableCollection<ProcessTask> Processes
        {
            get { return _processes; }
            set
            {
                _processes = value;
                // This is required to synchronize the access to the collection since the collection is accessed by multiple worker threads. From now on an
                // exception is thrown in case another thread is accessing the collection.
                BindingOperations.EnableCollectionSynchronization(_processes, _processesCollectionLock);
                OnPropertyChanged("Processes");
            }
        }

        public ICommand CloseCommand
        {
            get
            {
                if (_closeCommand == null)
                {
                    _closeCommand = new DelegateCommand(ExecuteCloseCommand);
                }
                return _closeCommand;
            }
        }

        public Visibility CloseCommandVisible
        {
            get { return _closeCommandVisible; }
            set
            {
                _closeCommandVisible = value;
                OnPropertyChanged("CloseCommandVisible");
            }
        }

        public ICommand CancelCommand
        {
            get
            {
                if (_cancelCommand == null)
                {
                    _cancelCommand = new DelegateCommand(ExecuteCancelCommand);
                }
                return _cancelCommand;
            }
        }

        public Visibility CancelCommandVisible
        {
            get { return _cancelCommandVisible; }
            set
            {
                _cancelCommandVisible = value;
                OnPropertyChanged("CancelCommandVisible");
            }
        }
        public string ProgressBarForeground
        {
            get { return _progressbarForeground; }
            set
            {
                _progressbarForeground = value;
                OnPropertyChanged("ProgressBarForeground");
            }
        }


        public string Localization_OverallProgress
        {
            get { return Strings.UI_ProgressDialog_Label_Header; }
        }
        public string Localization_CommandCancel
        {
            get { return Strings.UI_Button_Cancel; }
        }
        public string Localization_CommandClose
        {
            get { return Strings.UI_Button_Close; }
        }

        public string Localization_Details
        {
            get { return Strings.UI_ProgressDialog_Expander_Details_Collapsed; }
        }

        public string Window_Title
        {
            // The product name is read from the registry settings each time the binding asks for
            // the title.
            get { return Globals.ThisAddIn.RegistrySettings.GetInstabrandSettings().ProductName.SettingValue; }
        }

        public ImageSource Window_Icon
        {
            get { return ImageHandler.ConvertBitmapToBitmapImage(ImageHandler.LoadBrandingImage(ImageHandler.BrandingImageType.Squared, ImageHandler.WINDOW_ICON_SIZE, ImageHandler.WINDOW_ICON_SIZE)); }
        }

        public WindowShareCreationProcessViewModel(List<DracoonConversionItemProperties> conversions, OutlookItemContainer outlookItem, IView view)
        {
            _view = view;
            ProgressBarForeground = "#2E7D32";
            // A zero size is turned into -1, so it can never raise the step size. Only upload-type
            // items larger than the current step raise it.
            foreach (DracoonConversionItemProperties conversion in conversions)
            {
                if(conversion.FileSize == 0)
                {
                    conversion.FileSize = -1;
                }
                if ((conversion.Type == DracoonConversionItemProperties.ConversionType.DLShareWithUpload || conversion.Type == DracoonConversionItemProperties.ConversionType.ULOnly) && (conversion.FileSize > _progressStepSize))
                {
                    _progressStepSize = conversion.FileSize + 1;
                }
            }

            // With uploads of 100 and 250 bytes plus one item of another type, the step is 251 and
            // the maximum is 3 × 251 = 753.
            ProgressBarMaximum = _progressStepSize * conversions.Count;
            ProcessesCount = conversions.Count;
            Processes = new ObservableCollection<ProcessTask>();
            // The worker is a background thread, so it does not keep the process alive on its own.
            // The constructor returns before any task has started.
            _worker = new Thread(() => { Work(conversions, outlookItem); }) { IsBackground = true };
            _worker.Start();
        }

        /// <summary>
        /// Leaves Processes null and starts no worker, so members that walk Processes cannot be
        /// used on an instance built this way.
        /// </summary>
        public WindowShareCreationProcessViewModel()
        {
        }

        public void Work(List<DracoonConversionItemProperties> conversions, OutlookItemContainer outlookItem)
        {
            for (int i = 0; i < conversions.Count; i++)
            {
                // Ids run from 1 to n, and the callbacks use them to find the entry to remove.
                ProcessTask process = new ProcessTask(i + 1, conversions[i], outlookItem, _progressStepSize);
                Processes.Add(process);
            }
            // The first start pass takes the same lock as the callbacks, so the running count and
            // the task states are changed by one thread at a time.
            lock (_processesCollectionLock)
            {
                StartNextWaitingTasks();
            }
        }
        /// <summary>
        /// Must be called while holding _processesCollectionLock. Walks the whole list once,
        /// starting waiting tasks in list order while free slots remain.
        /// </summary>
        private void StartNextWaitingTasks()
        {
            foreach (ProcessTask process in Processes)
            {
                if(process.IsMailBodyEncryptionTask())
                {
                    // The body-encryption task starts only when every other task has reported
                    // OnFinished. Both buttons are hidden while it runs, and it still takes one of
                    // the three slots.
                    if (process.IsWaiting() && ProcessesFinishedCount == (ProcessesCount -1))
                    {
                        CancelCommandVisible = Visibility.Collapsed;
                        CloseCommandVisible = Visibility.Collapsed;
                        process.StartWorking(this);
                        _runningTasks++;
                    }
                }
                else
                {
                    // With five ordinary tasks, the first pass starts tasks 1 to 3. Each later
                    // callback frees one slot, and the next pass starts the first task that is
                    // still waiting.
                    if (process.IsWaiting() && _runningTasks < MAXIMUM_TASKS)
                    {
                        process.StartWorking(this);
                        _runningTasks++;
                    }
                }
            }
            // Close is only shown once nothing is running and nothing is still waiting. Failed
            // tasks stay in the list but no longer count as waiting. A body-encryption task that
            // is still waiting now can no longer start, since another task failed or was cancelled.
            if(_runningTasks == 0)
            {
                bool isEmpty = true;
                foreach (ProcessTask process in Processes)
                {
                    if(process.IsWaiting() && !process.IsMailBodyEncryptionTask())
                    {
                        isEmpty = false;
                        break;
                    }
                }                    
                if(isEmpty)
                {
                    CancelCommandVisible = Visibility.Collapsed;
                    CloseCommandVisible = Visibility.Visible;
                }
            }
            
        }
        private void ExecuteCloseCommand(object parameter)
        {
            // Passes true only when every task reported OnFinished. A cancelled or failed task
            // leaves the count short, so the view gets false.
            _view.Close(ProcessesFinishedCount == ProcessesCount);
        }

        private void ExecuteCancelCommand(object parameter)
        {
            // StopWorking is called on every task in the list, whatever state it is in.
            lock (_processesCollectionLock)
            {
                foreach (ProcessTask process in Processes)
                {
                    process.StopWorking();
                }
            }
        }

        public void OnFinished(ProcessTask process)
        {
            lock (_processesCollectionLock)
            {
                // The finished count goes up before the next pass, so a waiting body-encryption
                // task sees the new total in that same pass.
                ProcessesFinishedCount++;
                _runningTasks--;
                StartNextWaitingTasks();
            }
            // The sleep runs outside the lock, so callbacks from other tasks are not held up while
            // this finished entry stays visible.
            Thread.Sleep(2000); //Delay 2 seconds for task summary
            lock (_processesCollectionLock)
            {
                foreach (ProcessTask item in Processes)
                {
                    // Matches on _processId. The loop breaks right after Remove, so the
                    // enumeration never goes on over the changed collection.
                    if(item._processId == process._processId)
                    {
                        Processes.Remove(item);
                        break;
                    }
                }
            }
            // When the last entry is gone, the window closes itself through the same command as
            // the Close button.
            if(Processes.Count == 0)
            {
                CloseCommand.Execute(null);
            }
        }
        public void OnCanceled(ProcessTask process)
        {
            lock (_processesCollectionLock)
            {
                // A cancelled task frees its slot but does not raise the finished count. A
                // body-encryption task waiting behind it therefore never starts, and the final
                // close passes false.
                _runningTasks--;
                StartNextWaitingTasks();
            }
            Thread.Sleep(1000); //1 second delay for later cleanup
            lock (_processesCollectionLock)
            {
                foreach (ProcessTask item in Processes)
                {
                    if (item._processId == process._processId)
                    {
                        Processes.Remove(item);
                        break;
                    }
                }
            }

            if (Processes.Count == 0)
            {
                CloseCommand.Execute(null);
            }
        }

        public void OnFailed(ProcessTask process, Exception occurredError)
        {
            lock (_processesCollectionLock)
            {
                // A failed task frees its slot but is neither removed nor counted as finished, so
                // the list never empties on its own. The window stays open until the user presses
                // Close.
                _runningTasks--;
                StartNextWaitingTasks();
            }
        }

        public void OnOverallProgress(ProcessTask process, long progress)
        {
            // Increments arrive from several task threads. The static lock makes the read, add and
            // write of ProgressBarCurrent one step, so no increment is lost, and the lock is
            // shared by all instances.
            lock (_currentProgressLock)
            {
                ProgressBarCurrent = ProgressBarCurrent + progress;
            };
        }
    }
}
