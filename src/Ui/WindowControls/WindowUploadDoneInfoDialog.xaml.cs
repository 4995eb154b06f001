/*
 * Shows a short upload-done message with a green success icon and closes itself two seconds after
 * it is built. The constructor captures the creating thread's dispatcher and starts a one-shot
 * thread-pool timer. The timer's callback marshals back through that dispatcher to close the
 * window, modal or not.
 */
using MELNORIX.Classes;
using MELNORIX.Classes.Utils;
using MELNORIX.Properties;
using System;
using System.Windows;
using Task = System.Threading.Tasks.Task;

namespace MELNORIX.Ui.WindowControls
{
    /// <summary>
    /// Interaktionslogik für WindowUploadDoneInfoDialog.xaml
    /// </summary>
    public partial class WindowUploadDoneInfoDialog : Window
    {
        /// <summary>
        /// Kept in a field so the timer stays referenced, and therefore alive, until its callback
        /// disposes it.
        /// </summary>
        private System.Threading.Timer timerEvent;
        private System.Windows.Threading.Dispatcher dis;
        public WindowUploadDoneInfoDialog(string infoText)
        {
            InitializeComponent();
            LoadContents(infoText);
            LoadBrandableContent();
            StartAutoCloseTimer();
        }

        private void LoadContents(string infoText)
        {
            TextBlock_Info.Text = infoText;
            // The same green fills every slot of the colour dictionary used to tint the success
            // SVG.
            var colDict = Util.GenerateSvgColorDict(new[] { Config.COLOR_GREEN, Config.COLOR_GREEN, Config.COLOR_GREEN, Config.COLOR_GREEN });
            Image_InfoIcon.Source = ImageHandler.ConvertBitmapToBitmapImage(ImageHandler.GenerateColoredBitmapFromSvgBytes(
                colDict, MELNORIX.Properties.Resources.ico_success_rounded, (int)Image_InfoIcon.Width));
        }

        internal void LoadBrandableContent()
        {
            Title = $"{Globals.ThisAddIn.RegistrySettings.GetInstabrandSettings().ProductName.SettingValue}";
            Icon = ImageHandler.ConvertBitmapToBitmapImage(ImageHandler.LoadBrandingImage(
                    ImageHandler.BrandingImageType.Squared,
                    ImageHandler.WINDOW_ICON_SIZE,
                    ImageHandler.WINDOW_ICON_SIZE));
        }

        internal void StartAutoCloseTimer()
        {
            dis = System.Windows.Threading.Dispatcher.CurrentDispatcher;
            // A due time of 2000 ms with a period of 0 fires the callback once, on a thread-pool
            // thread.
            timerEvent = new System.Threading.Timer(TimedEvent,new System.Threading.AutoResetEvent(false), 2000, 0);
        }

        private void TimedEvent(Object stateInfo)
        {
            // The timer callback does not run on the UI thread, so disposing the timer and closing
            // the window go through the dispatcher captured in StartAutoCloseTimer.
            dis.Invoke(() => {
                try
                {
                    this.timerEvent.Dispose();
                    // As in the other dialogs, this closes a modal window and throws for a window
                    // opened with Show, which the catch then closes directly.
                    DialogResult = false;
                }
                catch (Exception)
                {
                 //Dialog has not been shown modal
                    Close();
                }
            });
        }
    }
}
