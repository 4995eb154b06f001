/*
 * Tracks an appointment inspector window; the base constructor hooks its close and
 * attachment-selection events.
 */
namespace MELNORIX.Classes.OutlookHandling
{
    class AppointmentItemWrapper : InspectorWrapper
    {
        public Microsoft.Office.Interop.Outlook.AppointmentItem Item { get; private set; }

        public AppointmentItemWrapper(Microsoft.Office.Interop.Outlook.Inspector inspector) : base(inspector)
        {
        }
    }
}
