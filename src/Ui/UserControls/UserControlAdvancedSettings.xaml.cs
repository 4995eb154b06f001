/*
 * Advanced settings page. On construction it draws four section icons and fills its controls from
 * registry settings: log level choices, the last branding check time, system information, imprint
 * and privacy links, and license text. Save writes the chosen log level back, applies it to the
 * running log4net root logger, and then persists the general options. The copy button shows a
 * feedback text that a two-second dispatcher timer hides again. The update-now button refreshes
 * branding and then the timestamp label.
 */
using MELNORIX.Classes;
using MELNORIX.Classes.OaiConfiguration;
using MELNORIX.Classes.Utils;
using MELNORIX.Ui.WindowControls;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Navigation;
using MELNORIX.Ui.UiUtils;
using log4net;

namespace MELNORIX.Ui.UserControls
{
    /// <summary>
    /// Interaction logic for UserControlAdvancedSettings.xaml
    /// </summary>
    public partial class UserControlAdvancedSettings : UserControl
    {
        /// <summary>
        /// Created once in LoadContents and started by the copy button. The tick handler stops it,
        /// so each click hides the feedback only once.
        /// </summary>
        private System.Windows.Threading.DispatcherTimer timer;
        private static readonly ILog LOG =
          LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        public UserControlAdvancedSettings()
        {
            InitializeComponent();
            LoadIcons();
            LoadContents();
        }

        private void LoadIcons()
        {
            // One colour dictionary with four identical dark grey entries is shared by all four
            // icons. Each icon is rendered at its Image control's width, and the cast truncates
            // any fraction.
            Dictionary<string, System.Drawing.Color> colorDict = Classes.Utils.Util.GenerateSvgColorDict(new System.Drawing.Color[] {
                Config.COLOR_DARK_GREY, Config.COLOR_DARK_GREY, Config.COLOR_DARK_GREY, Config.COLOR_DARK_GREY });

            Image_Logging_Section.Source = ImageHandler.GenerateColoredBitmapImageFromSvgBytes(colorDict,
                Properties.Resources.ico_section_logging, (int)Image_Logging_Section.Width);
            Image_SystemInfo_Section.Source = ImageHandler.GenerateColoredBitmapImageFromSvgBytes(colorDict,
                Properties.Resources.ico_section_systeminfo, (int)Image_SystemInfo_Section.Width);
            Image_Instabrand_Section.Source = ImageHandler.GenerateColoredBitmapImageFromSvgBytes(colorDict,
                Properties.Resources.ico_section_instabrand, (int)Image_Instabrand_Section.Width);
            Image_Legal_Section.Source = ImageHandler.GenerateColoredBitmapImageFromSvgBytes(colorDict,
                Properties.Resources.ico_section_privacyanddpi, (int)Image_Legal_Section.Width);
        }

        private void LoadContents()
        {
            this.timer = new System.Windows.Threading.DispatcherTimer();
            // TimeSpan(days, hours, minutes, seconds): 0 days, 0 hours, 0 minutes and 2 seconds,
            // which is how long the copy feedback stays visible.
            this.timer.Interval = new TimeSpan(0, 0, 0, 2);
            this.timer.Tick += HideButtonActionTextBlockTimerEvent;

            // Only two levels are offered: the default label maps to Info and the advanced label
            // maps to Debug.
            ComboBox_LogLevel.Items.Add(new KeyValuePair<string, LogLevelTypes>(Properties.Strings.UI_Settings_Advanced_ComboBox_LogLevel_Default, LogLevelTypes.Info));
            ComboBox_LogLevel.Items.Add(new KeyValuePair<string, LogLevelTypes>(Properties.Strings.UI_Settings_Advanced_ComboBox_LogLevel_Advanced, LogLevelTypes.Debug));
            
            ComboBox_LogLevel.SelectedValue = Globals.ThisAddIn.RegistrySettings.GetGeneralOptions().LogLevel.SettingValue;

            // When the setting may not be changed, the box stays locked on the stored value, so
            // Save finds no difference and leaves the level alone.
            ComboBox_LogLevel.IsEnabled = Globals.ThisAddIn.RegistrySettings.GetGeneralOptions().LogLevel.IsChangeAllowed;

            DateTime lastUpdatedAt = Globals.ThisAddIn.RegistrySettings.GetInstabrandSettings().LastCheckedForUpdates.SettingValue;
            // DateTime.MinValue marks that branding was never checked, so the label shows the
            // "never" text instead of a date.
            if (lastUpdatedAt == DateTime.MinValue)
            {
                Label_Instabrand_LastUpdated_Value.Content = Properties.Strings.UI_Settings_Advanced_Label_Instabrand_LastUpdated_Never;
            }
            else
            {
                Label_Instabrand_LastUpdated_Value.Content = lastUpdatedAt.ToString(System.Threading.Thread.CurrentThread.CurrentCulture.DateTimeFormat.ShortDatePattern) +
                    " " + lastUpdatedAt.ToString(System.Threading.Thread.CurrentThread.CurrentCulture.DateTimeFormat.ShortTimePattern); // filter date due to localized value
            }

            TextBlock_SystemInfo.Text = Config.ReadSystemInformations(false);

            // The Uri constructor throws on a null, relative or malformed string, which aborts
            // construction of the whole control. The same applies to the privacy URL below.
            Uri imprintUri = new Uri(Globals.ThisAddIn.RegistrySettings.GetInstabrandSettings().ImprintUrl.SettingValue);
            HyperLink_Imprint.NavigateUri = imprintUri;
            HyperLink_Imprint.ToolTip = Globals.ThisAddIn.RegistrySettings.GetInstabrandSettings().ImprintUrl.SettingValue;

            Uri privacyUri = new Uri(Globals.ThisAddIn.RegistrySettings.GetInstabrandSettings().PrivacyUrl.SettingValue);
            HyperLink_PrivacyPolicy.NavigateUri = privacyUri;
            HyperLink_PrivacyPolicy.ToolTip = Globals.ThisAddIn.RegistrySettings.GetInstabrandSettings().PrivacyUrl.SettingValue;

            UiUtil.SetFormattedUiText(TextBlock_Licensing, Properties.Resources.LicenseInformations);
        }

        internal void Save()
        {
            // Save expects an item to be selected, because unboxing a null SelectedValue throws.
            if (Globals.ThisAddIn.RegistrySettings.GetGeneralOptions().LogLevel.SettingValue != 
                (LogLevelTypes)ComboBox_LogLevel.SelectedValue)
            {
                // Storing the value alone does not affect logging already running, so the root
                // level and the configuration-changed event follow.
                Globals.ThisAddIn.RegistrySettings.GetGeneralOptions().LogLevel.SettingValue = (LogLevelTypes)ComboBox_LogLevel.SelectedValue;
                // change logging hierarchy to actually apply new value
                ((log4net.Repository.Hierarchy.Hierarchy)log4net.LogManager.GetRepository()).Root.Level =
                    Config.GetLoggingLevel();
                ((log4net.Repository.Hierarchy.Hierarchy)log4net.LogManager.GetRepository()).RaiseConfigurationChanged(EventArgs.Empty);
            }

            // General options are saved whether or not the level changed.
            Globals.ThisAddIn.RegistrySettings.GetGeneralOptions().Save();
        }

        /// <summary>
        /// used with Button_CopySystemInfo_Click()
        /// </summary>
        private void HideButtonActionTextBlockTimerEvent(object o, EventArgs args)
        {
            // Runs once, two seconds after Button_CopySystemInfo_Click starts the timer. Stopping
            // the timer here prevents further ticks.
            TextBlock_ButtonAction_Feedback.Visibility = System.Windows.Visibility.Hidden;
            timer.Stop();
        }

        private void Button_CopySystemInfo_Click(object sender, EventArgs e)
        {
            System.Windows.Clipboard.SetText(TextBlock_SystemInfo.Text);
            TextBlock_ButtonAction_Feedback.Text = Properties.Strings.UI_TextBlock_ButtonAction_Feedback_CopyDone;
            TextBlock_ButtonAction_Feedback.Visibility = System.Windows.Visibility.Visible;

            timer.Start();
        }

        private void Button_OpenLogFileLocation_Click(object sender, EventArgs e)
        {
            // Process.Start hands the log file path to the shell, which opens it with the
            // associated program.
            System.Diagnostics.Process.Start(Config.GetLoggingFilePath());
        }

        private void Button_Instabrand_UpdateNow_Click(object sender, EventArgs e)
        {
            try
            {
                // When this returns true, the hosting window reloads its branded content. The cast
                // assumes this control sits inside a WindowSettings window.
                bool updateAvailable = Globals.ThisAddIn.instabrandHandler.UpdateLocalBranding(false);

                if (updateAvailable)
                {
                    ((WindowSettings)Window.GetWindow(this)).LoadBrandableContent();
                }

                // update label
                DateTime lastUpdatedAt = Globals.ThisAddIn.RegistrySettings.GetInstabrandSettings().LastCheckedForUpdates.SettingValue;
                // Rereads the stored check time after the update attempt and formats it with the
                // current culture's short date and time patterns.
                Label_Instabrand_LastUpdated_Value.Content = lastUpdatedAt.ToString(System.Threading.Thread.CurrentThread.CurrentCulture.DateTimeFormat.ShortDatePattern) +
                    " " + lastUpdatedAt.ToString(System.Threading.Thread.CurrentThread.CurrentCulture.DateTimeFormat.ShortTimePattern); // filter date due to localized value
            }
            catch (Exception ex)
            {
                // Failures are only logged, so the user sees no message and the label keeps its
                // previous text.
                Classes.Config.LogException(LOG, "Cannot update the instabrand contents.", ex);
            }
        }

        private void RequestNavigate_Hyperlink(object sender, RequestNavigateEventArgs e)
        {
            // Opens the link's absolute URI through the shell. Marking the event handled stops WPF
            // from navigating on its own.
            System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(e.Uri.AbsoluteUri));
            e.Handled = true;
        }

    }
}
