/*
 * Links a recipient's email and mobile number to its Outlook address entry.
 */
using Microsoft.Office.Interop.Outlook;

namespace MELNORIX.Ui.UiModels
{
    public class SmsRecipient
    {
        public string Email { get; set; }

        public string MobileNumber { get; set; }

        public AddressEntry AssociatedAddressEntry { get; set; }
    }
}
