/*
 * Represents one password policy rule for binding: the validation cause it checks, an info text,
 * and whether it is met. Info and IsFulfilled raise change notifications.
 */
namespace MELNORIX.Ui.UiModels
{
    public class PasswordPolicyData : ViewModelBase
    {
        /// <summary>
        /// Only the constructor sets this, and it raises no notification, so bindings see the value
        /// from construction.
        /// </summary>
        public Classes.Exceptions.PasswordValidationException.PasswordValidationCause Type { get; private set; }

        private string _info;

        private bool _fulfilled;

        public bool IsFulfilled
        {
            get
            {
                return this._fulfilled;
            }

            set
            {
                this._fulfilled = value;
                // The string has to match the property name, or bound views won't refresh.
                OnPropertyChanged("IsFulfilled");
            }
        }

        public string Info
        {
            get
            {
                return this._info;
            }

            set
            {
                this._info = value;
                OnPropertyChanged("Info");
            }
        }

        public PasswordPolicyData(bool fulfilledPolicy, Classes.Exceptions.PasswordValidationException.PasswordValidationCause type, string info = "")
        {
            this.Info = info;
            this.IsFulfilled = fulfilledPolicy;
            this.Type = type;
        }
    }
}
