/*
 * Tracks a mail inspector window; the base class handles event hooking and cleanup.
 */
using Microsoft.Office.Interop.Outlook;

namespace MELNORIX.Classes.OutlookHandling
{
    class MailItemWrapper : InspectorWrapper
    {
        public MailItem Item { get; private set; }

        public MailItemWrapper(Inspector inspector) : base(inspector) { }
    }
}
