// Stand-in for the Java-style phone-number API (com.google.i18n.phonenumbers) that the add-in calls.
// A thin layer with just the called members; the work is done by the served libphonenumber-csharp
// package (namespace PhoneNumbers).
using System;

namespace com.google.i18n.phonenumbers
{
    public class Phonenumber
    {
        public class PhoneNumber
        {
            internal PhoneNumber(PhoneNumbers.PhoneNumber number)
            {
                Number = number;
            }

            internal PhoneNumbers.PhoneNumber Number { get; }
        }
    }

    public class PhoneNumberUtil
    {
        public enum PhoneNumberType
        {
            FIXED_LINE, MOBILE, FIXED_LINE_OR_MOBILE, TOLL_FREE, PREMIUM_RATE, SHARED_COST, VOIP, PERSONAL_NUMBER, PAGER, UAN, VOICEMAIL, UNKNOWN
        }

        private static readonly PhoneNumberUtil instance = new PhoneNumberUtil();
        private readonly PhoneNumbers.PhoneNumberUtil util = PhoneNumbers.PhoneNumberUtil.GetInstance();

        public static PhoneNumberUtil getInstance() => instance;

        public Phonenumber.PhoneNumber parse(string numberToParse, string defaultRegion) =>
            new Phonenumber.PhoneNumber(util.Parse(numberToParse, defaultRegion));

        public bool isValidNumber(Phonenumber.PhoneNumber number) => util.IsValidNumber(number.Number);

        public PhoneNumberType getNumberType(Phonenumber.PhoneNumber number) =>
            (PhoneNumberType)Enum.Parse(typeof(PhoneNumberType), util.GetNumberType(number.Number).ToString());
    }
}
