/*
 * Shows a password entry field that can switch between a masked box and a plain text box, and
 * checks the typed password against the share or encryption policy as it changes. Either input
 * control's change event stores the text in _currentPw, which is the single value used by
 * validation, copy, generate and the show/hide toggle. When either input gains focus while logged
 * in, a policy balloon opens; ValidatePassword then marks its rows or shows an inline error.
 * Moving focus outside the input and show button closes the balloon. The usage chosen by SetUsage
 * decides which policy, if any, is applied.
 */
using System;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using MELNORIX.Classes;
using MELNORIX.Classes.Communication;
using MELNORIX.Classes.Exceptions;
using MELNORIX.Classes.Utils;
using MELNORIX.Ui.WindowControls;
using MELNORIX.Properties;

namespace MELNORIX.Ui.UserControls
{
    public partial class UserControlPasswordInput
    {
        /// <summary>
        /// Picks the policy a password is checked against; DecryptionPassword skips validation and
        /// password generation entirely.
        /// </summary>
        public enum Usage
        {
            DecryptionPassword = 0,
            SharePassword = 1,
            EncryptedSharePassword = 2
        }

        public static readonly DependencyProperty CopyVisibilityProperty = DependencyProperty.Register("CopyVisibility", typeof(Visibility), typeof(UserControlPasswordInput), new PropertyMetadata(Visibility.Visible));
        public Visibility CopyVisibility
        {
            get { return (Visibility)GetValue(CopyVisibilityProperty); }
            set { SetValue(CopyVisibilityProperty, value); }
        }

        public static readonly DependencyProperty GenerateVisibilityProperty = DependencyProperty.Register("GenerateVisibility", typeof(Visibility), typeof(UserControlPasswordInput), new PropertyMetadata(Visibility.Visible));
        public Visibility GenerateVisibility
        {
            get { return (Visibility)GetValue(GenerateVisibilityProperty); }
            set { SetValue(GenerateVisibilityProperty, value); }
        }

        /// <summary>
        /// Clears the "copied" feedback text two seconds after a copy.
        /// </summary>
        private readonly DispatcherTimer CopyFeedbackTimer;
        private Usage _usage;
        /// <summary>
        /// The latest text from whichever input control raised a change event; null until the first
        /// change or generation.
        /// </summary>
        private string _currentPw;
        /// <summary>
        /// Result of the last ValidatePassword run that reached the validator; read when the
        /// balloon closes to decide whether to leave an inline error.
        /// </summary>
        private bool _currentPwAcceptable;

        /// <summary>
        /// Non-null only while the balloon is open; HidePasswordBalloon nulls it and its content
        /// together, so both are null or both are set.
        /// </summary>
        private Balloon _policyBalloon = null;
        private UserControlPasswordInputToolTip _policyBalloonContent = null;

        public BitmapImage ShowPasswordIcon;
        public BitmapImage HidePasswordIcon;

        /// <summary>
        /// Unhooking the focus handlers for DecryptionPassword means the policy balloon never opens
        /// for that usage.
        /// </summary>
        public void SetUsage(Usage usage)
        {
            // For usages other than DecryptionPassword only the field changes; handlers and column
            // width are left as they are.
            _usage = usage;
            if (usage == Usage.DecryptionPassword)
            {
                TextBox_Password.PreviewGotKeyboardFocus -= TextBox_Password_PreviewGotFocus;
                TextBox_Password.PreviewLostKeyboardFocus -= TextBox_Password_PreviewLostFocus;
                PasswordBox_Password.PreviewGotKeyboardFocus -= PasswordBox_Password_PreviewGotFocus;
                PasswordBox_Password.PreviewLostKeyboardFocus -= PasswordBox_Password_PreviewLostFocus;
                Button_ShowPassword.PreviewLostKeyboardFocus -= Button_ShowPassword_PreviewLostFocus;

                ColumnInput.Width = new GridLength(300);
            }
        }

        public UserControlPasswordInput()
        {
            InitializeComponent();
            DataContext = this;

            CopyFeedbackTimer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(2) };
            CopyFeedbackTimer.Tick += CopyFeedbackTimerEvent;

            LoadIcons();

            // The initial usage follows the stored upload-target setting; a caller can still
            // switch to DecryptionPassword afterwards through SetUsage.
            if (Globals.ThisAddIn.RegistrySettings.GetDLShareSettings().CurrentUploadTargetIsEncrypted.SettingValue)
            {
                SetUsage(Usage.EncryptedSharePassword);
            }
            else
            {
                SetUsage(Usage.SharePassword);
            }
        }

        private void LoadIcons()
        {
            // All four colour slots get the same dark grey, so each icon is drawn in a single
            // colour at the pixel width of its Image element.
            var svgColor = Util.GenerateSvgColorDict(Config.COLOR_DARK_GREY, Config.COLOR_DARK_GREY, Config.COLOR_DARK_GREY, Config.COLOR_DARK_GREY);
            Image_PasswordCopy.Source = ImageHandler.GenerateColoredBitmapImageFromSvgBytes(svgColor,Properties.Resources.ico_clipboard_copy, (int)Image_PasswordCopy.Width);
            Image_PasswordGenerate.Source = ImageHandler.GenerateColoredBitmapImageFromSvgBytes(svgColor,Properties.Resources.ico_random_password, (int)Image_PasswordGenerate.Width);
            HidePasswordIcon = ImageHandler.GenerateColoredBitmapImageFromSvgBytes(svgColor,Properties.Resources.ico_hidden_password, (int)Image_ShowPassword.Width);
            ShowPasswordIcon = ImageHandler.GenerateColoredBitmapImageFromSvgBytes(svgColor,Properties.Resources.ico_visible_password, (int)Image_ShowPassword.Width);
            // Starts with the hidden-password icon to match the masked input state.
            Image_ShowPassword.Source = HidePasswordIcon;
        }

        internal void SetEnabled(bool enabled)
        {
            PasswordBox_Password.IsEnabled = enabled;
            TextBox_Password.IsEnabled = enabled;
            Button_PasswordGenerate.IsEnabled = enabled;

            // The copy button stays disabled while there is no password, even when the control as
            // a whole is enabled.
            if (string.IsNullOrWhiteSpace(_currentPw))
            {
                Button_PasswordCopy.IsEnabled = false;
            }
            else
            {
                Button_PasswordCopy.IsEnabled = enabled;
            }
        }

        internal void FocusPasswordInputField()
        {
            // Focuses whichever of the two input controls is currently shown.
            if (PasswordBox_Password.IsVisible)
            {
                PasswordBox_Password.Focus();
            }
            else
            {
                TextBox_Password.Focus();
            }
        }

        internal void SetErrorMessage(string message)
        {
            // A null or whitespace message clears the red border and hides the text, which is how
            // callers reset the error state.
            if (string.IsNullOrWhiteSpace(message))
            {
                Border_InputField.BorderBrush = Brushes.Transparent;
                TextBlock_Password_Error.Visibility = Visibility.Collapsed;
            }
            else
            {
                Border_InputField.BorderBrush = Brushes.Red;
                TextBlock_Password_Error.Text = message;
                TextBlock_Password_Error.Visibility = Visibility.Visible;
            }
        }

        internal void ValidatePassword()
        {
            // Marks every balloon row as fulfilled first, so only the causes reported by this run
            // end up marked unfulfilled.
            ResetPasswordPolicyBalloonContent();

            try
            {
                switch (_usage)
                {
                    case Usage.SharePassword:
                        Globals.ThisAddIn.PasswordValidator.PreCheckSharePasswordValidity(_currentPw);
                        break;
                    case Usage.EncryptedSharePassword:
                        Globals.ThisAddIn.PasswordValidator.PreCheckEncryptionPasswordValidity(_currentPw);
                        break;
                    // DecryptionPassword returns here without touching _currentPwAcceptable.
                    default: return;
                }
                _currentPwAcceptable = true;
            }
            catch (PasswordValidationException ex)
            {
                // Example: a policy with length and numeric rules and a password that fails both
                // gives causes {Length, CharSetNumeric}; after the reset those two rows become
                // false and the others stay true.
                _currentPwAcceptable = false;
                // Keyboard patterns and user-information matches have no balloon row, so the
                // balloon is hidden and a dedicated inline message is shown instead.
                if (ex.Cause.Contains(PasswordValidationException.PasswordValidationCause.KeyboardPatternRejection))
                {
                    if (_policyBalloon != null)
                    {
                        _policyBalloon.Visibility = Visibility.Collapsed;
                    }
                    SetErrorMessage(Strings.AddInError_PasswordRequirements_KeyboardPattern);
                }
                else if (ex.Cause.Contains(PasswordValidationException.PasswordValidationCause.UserInfoRejectionMail) ||
                         ex.Cause.Contains(PasswordValidationException.PasswordValidationCause.UserInfoRejectionName) ||
                         ex.Cause.Contains(PasswordValidationException.PasswordValidationCause.UserInfoRejectionUserName))
                {
                    if (_policyBalloon != null)
                    {
                        _policyBalloon.Visibility = Visibility.Collapsed;
                    }
                    SetErrorMessage(Strings.AddInError_PasswordRequirements_UserInformation);
                }
                else
                {
                    // With the balloon open, per-rule feedback replaces the inline error; with it
                    // closed, a single generic message is shown.
                    if (_policyBalloonContent != null)
                    {
                        SetErrorMessage(null);
                        if (_policyBalloon.Visibility == Visibility.Collapsed)
                        {
                            _policyBalloon.Visibility = Visibility.Visible;
                        }
                        foreach (var cause in ex.Cause)
                        {
                            _policyBalloonContent.UpdatePolicyData(cause, false);
                        }
                    }
                    else
                    {
                        SetErrorMessage(Strings.AddInError_PasswordRequirementsNotFulfilled);
                    }
                }
                // Rethrows so callers can react; ShowPasswordBalloon and PasswordChanged catch and
                // ignore it because the UI has already been updated here.
                throw;
            }
            catch (NullReferenceException ex)
            {
                // A missing validator or policy surfaces as a null reference; the generic message
                // is shown only when not logged in, and the exception is rethrown in every case.
                if (ApiCallHandler.connectionStatus != ApiCallHandler.ConnectionStatus.LoggedIn)
                {
                    SetErrorMessage(Strings.AddInError_PasswordRequirementsNotFulfilled);
                }

                throw ex;
            }
        }

        private void ResetPasswordPolicyBalloonContent()
        {
            // Nothing to reset while the balloon is closed.
            if (_policyBalloonContent == null)
            {
                return;
            }

            // The share policy's character sets are used by default and replaced by the encryption
            // policy's sets for encrypted shares, matching the rows built in ShowPasswordBalloon.
            var charSets = Globals.ThisAddIn.PasswordValidator.GetSharePolicyCharSetTypes();
            if (_usage == Usage.EncryptedSharePassword)
            {
                charSets = Globals.ThisAddIn.PasswordValidator.GetEncryptionPolicyCharSetTypes();
            }

            _policyBalloonContent.UpdatePolicyData(PasswordValidationException.PasswordValidationCause.Length, true);
            foreach (var charSet in charSets)
            {
                _policyBalloonContent.UpdatePolicyData(ConvertCharSetType(charSet), true);
            }
        }

        /// <summary>
        /// Maps an SDK character-set type to the validation cause used as a balloon row key; any
        /// other value maps to Unknown.
        /// </summary>
        private PasswordValidationException.PasswordValidationCause ConvertCharSetType(Dracoon.Sdk.Model.PasswordCharacterSetType charSetType)
        {
            switch (charSetType)
            {
                case Dracoon.Sdk.Model.PasswordCharacterSetType.Lowercase:
                    return PasswordValidationException.PasswordValidationCause.CharSetLower;
                case Dracoon.Sdk.Model.PasswordCharacterSetType.Uppercase:
                    return PasswordValidationException.PasswordValidationCause.CharSetUpper;
                case Dracoon.Sdk.Model.PasswordCharacterSetType.Numeric:
                    return PasswordValidationException.PasswordValidationCause.CharSetNumeric;
                case Dracoon.Sdk.Model.PasswordCharacterSetType.Special:
                    return PasswordValidationException.PasswordValidationCause.CharSetSpecial;
            }

            return PasswordValidationException.PasswordValidationCause.Unknown;
        }


        private void PasswordBox_Password_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            // Swallows clicks while the login state is not valid, so the field cannot be focused
            // or edited.
            if (!Util.CheckValidLoginState())
            {
                e.Handled = true;
            }
        }

        private void TextBox_Password_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            if (!Util.CheckValidLoginState())
            {
                e.Handled = true;
            }
        }

        /// <summary>
        /// Closes the balloon and drops both references so the next focus builds a fresh one; if
        /// the last check failed, an inline error takes the balloon's place.
        /// </summary>
        private void HidePasswordBalloon()
        {
            if (_policyBalloon != null)
            {
                _policyBalloon.Close();
                _policyBalloon = null;
                _policyBalloonContent = null;
                if (!_currentPwAcceptable)
                {
                    SetErrorMessage(Strings.AddInError_PasswordRequirementsNotFulfilled);
                }
            }
        }

        private void ShowPasswordBalloon()
        {
            // Opens only when logged in and when no balloon is open, so repeated focus events
            // between the two inputs do not stack balloons.
            if (ApiCallHandler.connectionStatus == ApiCallHandler.ConnectionStatus.LoggedIn && _policyBalloon == null)
            {
                _policyBalloonContent = new UserControlPasswordInputToolTip(Strings.PasswordPolicyInfo_Description);
                // Anchors the balloon to the input grid, offset 10 horizontally and placed 3 units
                // above the grid's bottom edge.
                _policyBalloon = new Balloon(Grid_InputField, _policyBalloonContent, 10, (int)Grid_InputField.ActualHeight-3);
                _policyBalloon.Show();

                var charSets = Globals.ThisAddIn.PasswordValidator.GetSharePolicyCharSetTypes();
                var minimumLength = Globals.ThisAddIn.PasswordValidator.GetMinimumShareLength();
                if (_usage == Usage.EncryptedSharePassword)
                {
                    charSets = Globals.ThisAddIn.PasswordValidator.GetEncryptionPolicyCharSetTypes();
                    minimumLength = Globals.ThisAddIn.PasswordValidator.GetMinimumEncryptionLength();
                }

                // Balloon rows are keyed by validation cause: one for minimum length and one for
                // each required character set.
                _policyBalloonContent.InitPolicyData(PasswordValidationException.PasswordValidationCause.Length,
                    string.Format(Strings.PasswordPolicyInfo_MinimumLength,
                        minimumLength));

                foreach (var charSet in charSets)
                {
                    _policyBalloonContent.InitPolicyData(ConvertCharSetType(charSet),
                        Strings.ResourceManager.GetString($"PasswordPolicyInfo_CharSet{charSet.ToString()}"));
                }

                // Clears any inline error left by HidePasswordBalloon before the balloon rows take
                // over.
                SetErrorMessage(null);
                try
                {
                    // Marks the new rows against the current password; a failure is already shown
                    // by ValidatePassword, so it is ignored here.
                    ValidatePassword();
                }
                catch
                { }
            }
        }

        private void PasswordBox_PasswordOnPreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Blocks typed characters while the login state is not valid.
            if (!Util.CheckValidLoginState())
            {
                e.Handled = true;
            }
        }

        private void TextBox_PasswordOnPreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            if (!Util.CheckValidLoginState())
            {
                e.Handled = true;
            }
        }

        private void PasswordBox_Password_PreviewGotFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            // Marking the event handled keeps focus out of the field while not logged in;
            // otherwise the policy balloon opens.
            if (!Util.CheckValidLoginState())
            {
                e.Handled = true;
            }
            else
            {
                ShowPasswordBalloon();
            }
        }

        private void PasswordBox_Password_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            // Focus moving to a window does not close the balloon.
            if (e.NewFocus is Window)
            {
                return;
            }

            // Switching to the plain text box or the show button keeps the balloon open, so
            // toggling visibility does not close it; a focus target that is not a Control leaves
            // it open too.
            var control = e.NewFocus as Control;
            if (control != null)
            {
                if (control.Name != TextBox_Password.Name && control.Name != Button_ShowPassword.Name)
                {
                    HidePasswordBalloon();
                }
            }
        }

        private void TextBox_Password_PreviewGotFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            if (!Util.CheckValidLoginState())
            {
                e.Handled = true;
            }
            else
            {
                ShowPasswordBalloon();
            }
        }

        private void TextBox_Password_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            // Same rules as the masked box's handler, with the masked box as the sibling that
            // keeps the balloon open.
            if (e.NewFocus is Window)
            {
                return;
            }

            var control = e.NewFocus as Control;
            if (control != null)
            {
                if (control.Name != PasswordBox_Password.Name && control.Name != Button_ShowPassword.Name)
                {
                    HidePasswordBalloon();
                }
            }
        }

        private void Button_ShowPassword_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            // Unlike the input handlers there is no window check; only focus moving to one of the
            // two inputs keeps the balloon open.
            var control = e.NewFocus as Control;
            if (control != null)
            {
                if (control.Name != PasswordBox_Password.Name && control.Name != TextBox_Password.Name)
                {
                    HidePasswordBalloon();
                }
            }
        }

        private void CopyFeedbackTimerEvent(object o, EventArgs a)
        {
            TextBlock_ButtonAction_Feedback.Text = "";
            // Stopping the timer makes the feedback clear once per copy.
            CopyFeedbackTimer.Stop();
        }

        internal void UpdatePassword(string newPw)
        {
            // A null or empty value leaves the current password unchanged.
            if (!string.IsNullOrEmpty(newPw))
            {
                PasswordBox_Password.Password = newPw;
                // Invokes the PasswordBox's non-public Select through reflection with start =
                // length and length 0, which puts the caret after the last character without
                // selecting anything.
                PasswordBox_Password.GetType().GetMethod("Select", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).Invoke(this.PasswordBox_Password, new object[] { this.PasswordBox_Password.Password.Length, 0 });
            }
        }

        internal string GetPassword()
        {
            // Returns an empty string rather than null when nothing has been entered yet.
            if (_currentPw != null)
            {
                return _currentPw;
            }

            return "";
        }

        private void Button_PasswordGenerate_Clicked(object sender, EventArgs e)
        {
            if (Util.CheckValidLoginState())
            {
                // Each login replaces the validator (null before the first one), so the generator uses the current one.
                var generator = new RandomPasswordGenerator(Globals.ThisAddIn.PasswordValidator);
                // DecryptionPassword returns without generating, because there is no policy to
                // satisfy.
                switch (_usage)
                {
                    case Usage.SharePassword:
                        _currentPw = generator.GenerateRandomSharePassword();
                        break;
                    case Usage.EncryptedSharePassword:
                        _currentPw = generator.GenerateRandomEncryptionPassword();
                        break;
                    default: return;
                }

                // Both inputs are written because they are kept in sync by hand, and the generated
                // password must appear in whichever one is shown.
                TextBox_Password.Text = _currentPw;
                PasswordBox_Password.Password = _currentPw;
                // Generated passwords come from the validator's policy, so any earlier error is
                // cleared without running validation again.
                SetErrorMessage(null);
            }
        }

        private void Button_PasswordCopy_Clicked(object sender, EventArgs e)
        {
            if (string.IsNullOrWhiteSpace(_currentPw))
            {
                return;
            }

            // Clears the clipboard before setting the text, then shows the feedback text until the
            // timer fires.
            Clipboard.Clear();
            Clipboard.SetText(_currentPw);

            TextBlock_ButtonAction_Feedback.Text = Strings.UI_TextBlock_ButtonAction_Feedback_CopyDone;
            CopyFeedbackTimer.Start();
        }

        private void PasswordChanged(object sender, RoutedEventArgs e)
        {
            // Handles change events from both input controls; the sender's type decides whether
            // Password or Text is read.
            var passwordBox = sender as PasswordBox;
            if (passwordBox != null)
            {
                _currentPw = passwordBox.Password;
            }
            else
            {
                var textBox = sender as TextBox;
                if (textBox != null)
                {
                    _currentPw = textBox.Text;
                }
            }

            // Enables copy as soon as there is any text, including whitespace only, although
            // SetEnabled and the copy handler treat whitespace only as empty.
            if (string.IsNullOrEmpty(_currentPw))
            {
                Button_PasswordCopy.IsEnabled = false;
            }
            else
            {
                Button_PasswordCopy.IsEnabled = true;
            }

            // Only share and encrypted-share passwords are checked; a failure is ignored here
            // because ValidatePassword has already updated the UI.
            if (_usage != Usage.DecryptionPassword)
            {
                try
                {
                    ValidatePassword();
                }
                catch
                { }
            }
        }

        private void Button_ShowPassword_Clicked(object sender, EventArgs e)
        {
            // The two controls do not share a binding, so the current value is copied into the
            // control being shown before it becomes visible.
            if (PasswordBox_Password.IsVisible)
            {
                PasswordBox_Password.Visibility = Visibility.Collapsed;
                TextBox_Password.Text = _currentPw;
                TextBox_Password.Visibility = Visibility.Visible;
                TextBox_Password.Focus();
                // Places the caret at the end of the revealed text.
                TextBox_Password.SelectionStart = TextBox_Password.Text.Length;
                Image_ShowPassword.Source = ShowPasswordIcon;
            }
            else
            {
                TextBox_Password.Visibility = Visibility.Collapsed;
                PasswordBox_Password.Password = _currentPw;
                PasswordBox_Password.Visibility = Visibility.Visible;
                PasswordBox_Password.Focus();
                // Same reflection call as in UpdatePassword, moving the caret to the end of the
                // masked text.
                PasswordBox_Password.GetType().GetMethod("Select", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).Invoke(this.PasswordBox_Password, new object[] { this.PasswordBox_Password.Password.Length, 0 });
                Image_ShowPassword.Source = HidePasswordIcon;
            }
        }
    }
}
