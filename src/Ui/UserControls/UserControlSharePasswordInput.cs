/*
 * Lets the user choose whether a share gets a password and enter it through an embedded password
 * input control. Prepare sets the radio buttons and input state from the general options at
 * construction. Protection_Changed keeps the input enabled only while the use-password button is
 * checked. Callers then use Validate, UsePassword and GetPassword to read the choice.
 */
using System.Windows;
using System.Windows.Controls;

namespace MELNORIX.Ui.UserControls
{
    /// <summary>
    /// Interaktionslogik für UserControlSharePasswordInput.xaml
    /// </summary>
    public partial class UserControlSharePasswordInput : UserControl
    {
        public UserControlSharePasswordInput()
        {
            InitializeComponent();
            this.Prepare();
        }

        private void Prepare()
        {
            // If the user may change enforcement, their standard-password preference sets the
            // default and the last used password is prefilled. Otherwise the enforced setting
            // decides and nothing is prefilled.
            if (Globals.ThisAddIn.RegistrySettings.GetGeneralOptions().EnforcePassword.IsChangeAllowed)
            {
                if (Globals.ThisAddIn.RegistrySettings.GetGeneralOptions().UseStandardPassword.SettingValue)
                {
                    this.RadioButton_UsePassword.IsChecked = true;
                    this.RadioButton_NoPassword.IsChecked = false;

                    this.Control_PasswordInput.SetEnabled(true);
                    this.Control_PasswordInput.UpdatePassword(Globals.ThisAddIn.RegistrySettings.GetGeneralOptions().LastPassword.SettingValue);
                }
                else
                {
                    this.RadioButton_UsePassword.IsChecked = false;
                    this.RadioButton_NoPassword.IsChecked = true;

                    this.Control_PasswordInput.SetEnabled(false);
                }
            }
            else
            {
                if (Globals.ThisAddIn.RegistrySettings.GetGeneralOptions().EnforcePassword.SettingValue)
                {
                    this.RadioButton_UsePassword.IsChecked = true;
                    this.RadioButton_NoPassword.IsChecked = false;

                    this.Control_PasswordInput.SetEnabled(true);
                }
                else
                {
                    this.RadioButton_UsePassword.IsChecked = false;
                    this.RadioButton_NoPassword.IsChecked = true;

                    this.Control_PasswordInput.SetEnabled(false);
                }
            }
        }

        public void Validate()
        {
            // IsChecked is a nullable bool and .Value reads it directly. Validation runs only when
            // a password is wanted, so the no-password choice skips it.
            if (this.RadioButton_UsePassword.IsChecked.Value)
            {
                this.Control_PasswordInput.ValidatePassword();
            }
        }

        public bool UsePassword()
        {
            return this.RadioButton_UsePassword.IsChecked.Value;
        }

        public string GetPassword()
        {
            // Returns the input text whatever the radio choice is, so callers should check
            // UsePassword first.
            return this.Control_PasswordInput.GetPassword();
        }

        private void Protection_Changed(object sender, System.EventArgs e)
        {
            // Every change first clears the error and disables the input. Only a checked
            // use-password button re-enables it and focuses the field, so events from the
            // no-password button leave the input disabled.
            this.Control_PasswordInput.SetErrorMessage(null);
            this.Control_PasswordInput.SetEnabled(false);

            if (sender == this.RadioButton_UsePassword)
            {
                if (this.RadioButton_UsePassword.IsChecked.Value)
                {
                    this.Control_PasswordInput.SetEnabled(true);
                    this.Control_PasswordInput.FocusPasswordInputField();
                }
            }
        }
    }
}
