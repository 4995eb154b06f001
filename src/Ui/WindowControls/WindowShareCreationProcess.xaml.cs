/*
 * Hosts the share creation view model and hands itself over as IView, so the view model can close
 * the window through Close(bool). A hyperlink with the target "settingsPassword" opens the default
 * password settings.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Navigation;
using MELNORIX.Classes;
using MELNORIX.Classes.OutlookHandling;
using MELNORIX.Classes.Utils;
using MELNORIX.Ui.UiModels.ViewModels;

namespace MELNORIX.Ui.WindowControls
{
    /// <summary>
    /// Interaction logic for WindowShareCreationProcess.xaml
    /// </summary>
    public partial class WindowShareCreationProcess : Window, IView
    {
        public WindowShareCreationProcess(List<DracoonConversionItemProperties> conversions, OutlookItemContainer outlookItem)
        {
            InitializeComponent();
            this.DataContext = new WindowShareCreationProcessViewModel(conversions, outlookItem, this);
        }

        public void Close(bool result)
        {
            // Queued on the dispatcher so the view model may call it from any thread. The
            // DialogResult assignment runs later, with Close as the fallback when the window was
            // not shown as a dialog.
            this.Dispatcher.BeginInvoke(new Action(() => {
                try
                {
                    DialogResult = result;
                }
                catch (Exception)
                {
                    Close();
                }
            }));
        }

        public void Hyperlink_Navigate(object sender, RequestNavigateEventArgs e)
        {
            if (e.Uri.ToString() == "settingsPassword")
            {
                Util.ShowOwnerModalDialog(new WindowSettings(WindowSettings.WindowUsageTypes.DefaultPassword, false, false));
            }
        }
    }
}
