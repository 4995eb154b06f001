/*
 * Tooltip control that shows a description text and a grid of password policy rows. The
 * constructor binds an observable collection to the grid, InitPolicyData appends one row per
 * cause, and UpdatePolicyData sets the fulfilled flag on the row for a given cause.
 */
using MELNORIX.Classes.Exceptions;
using MELNORIX.Ui.UiModels;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace MELNORIX.Ui.UserControls
{
    /// <summary>
    /// Interaction logic for UserControlPasswordInputToolTip.xaml
    /// </summary>
    public partial class UserControlPasswordInputToolTip : UserControl
    {
        private ObservableCollection<PasswordPolicyData> _passwordPolicies;

        public UserControlPasswordInputToolTip(string description)
        {
            InitializeComponent();
            // The collection must exist before it becomes the grid's item source, so later
            // additions appear in the grid without rebinding.
            _passwordPolicies = new ObservableCollection<PasswordPolicyData>();
            this.DataGrid_Rows.ItemsSource = _passwordPolicies;

            UpdateDescription(description);
        }

        /// <summary>
        /// update description
        /// </summary>
        public void UpdateDescription(string description)
        {
            this.TextBlock_Description.Text = description;
        }

        /// <summary>
        /// init policy data
        /// </summary>
        public void InitPolicyData(PasswordValidationException.PasswordValidationCause cause, string infoText)
        {
            PasswordPolicyData data = new PasswordPolicyData(true, cause, infoText);
            _passwordPolicies.Add(data);
        }

        /// <summary>
        /// update policy data
        /// </summary>
        public void UpdatePolicyData(PasswordValidationException.PasswordValidationCause cause, bool fulfilled)
        {
            try
            {
                 // Single throws when no row or more than one row has this cause, and the empty
                 // catch turns both cases into a no-op. Updating a cause that was never
                 // initialized, or one initialized twice, therefore changes nothing.
                 _passwordPolicies.Single(o => o.Type == cause).IsFulfilled = fulfilled;
            }
            catch { }
        }

    }
}
