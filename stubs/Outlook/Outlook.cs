// Stand-in for the Outlook object model (Microsoft.Office.Interop.Outlook), the add-in's host.
// Not a rebuild of Outlook: the interfaces hold only the members the add-in calls, the enums the
// values it names. In-memory objects for the host example and the tests are in OutlookObjects.cs.
// UserProperty, UserProperties and OlUserPropertyType are declared by the add-in itself
// (src/Microsoft/Office/Interop/Outlook/OutlookAccessExtentions.cs).
using System.Collections;

namespace Microsoft.Office.Interop.Outlook
{
    public enum OlItemType { olMailItem = 0, olAppointmentItem = 1, olContactItem = 2 }
    public enum OlBodyFormat { olFormatUnspecified = 0, olFormatPlain = 1, olFormatHTML = 2, olFormatRichText = 3 }
    public enum OlMeetingStatus { olNonMeeting = 0, olMeeting = 1, olMeetingReceived = 3, olMeetingCanceled = 5 }
    public enum OlAttachmentType { olByValue = 1, olByReference = 4, olEmbeddeditem = 5, olOLE = 6 }
    /// <summary>
    /// Outlook also defines olOffline (100) and olDisconnected (300), which this stub leaves out.
    /// </summary>
    public enum OlExchangeConnectionMode { olNoExchange = 0, olCachedOffline = 200, olCachedDisconnected = 400, olCachedConnectedHeaders = 500, olCachedConnectedDrizzle = 600, olCachedConnectedFull = 700, olOnline = 800 }

    public delegate void ApplicationEvents_11_ItemSendEventHandler(object Item, ref bool Cancel);
    public delegate void InspectorsEvents_NewInspectorEventHandler(Inspector Inspector);
    public delegate void ExplorerEvents_10_SelectionChangeEventHandler();
    public delegate void ExplorerEvents_10_AttachmentSelectionChangeEventHandler();
    public delegate void InspectorEvents_10_AttachmentSelectionChangeEventHandler();
    public delegate void InspectorEvents_10_CloseEventHandler();

    public interface Application
    {
        object ActiveWindow();
        Explorer ActiveExplorer();
        object CreateItem(OlItemType ItemType);
        Inspectors Inspectors { get; }
        NameSpace Session { get; }
        event ApplicationEvents_11_ItemSendEventHandler ItemSend;
    }

    public interface NameSpace
    {
        OlExchangeConnectionMode ExchangeConnectionMode { get; }
    }

    public interface Inspectors : IEnumerable
    {
        int Count { get; }
        event InspectorsEvents_NewInspectorEventHandler NewInspector;
    }

    public interface Explorer
    {
        Selection Selection { get; }
        AttachmentSelection AttachmentSelection { get; }
        event ExplorerEvents_10_SelectionChangeEventHandler SelectionChange;
        event ExplorerEvents_10_AttachmentSelectionChangeEventHandler AttachmentSelectionChange;
    }

    public interface _Inspector
    {
        object CurrentItem { get; }
        object WordEditor { get; }
        AttachmentSelection AttachmentSelection { get; }
    }

    public interface InspectorEvents_10_Event
    {
        event InspectorEvents_10_AttachmentSelectionChangeEventHandler AttachmentSelectionChange;
        event InspectorEvents_10_CloseEventHandler Close;
    }

    public interface Inspector : _Inspector, InspectorEvents_10_Event { }

    public interface Selection : IEnumerable
    {
        int Count { get; }
        object this[object Index] { get; }
    }

    public interface AttachmentSelection : IEnumerable
    {
        int Count { get; }
        Attachment this[object Index] { get; }
        object Parent { get; }
    }

    public interface Attachments : IEnumerable
    {
        int Count { get; }
        Attachment this[object Index] { get; }
        void Remove(int Index);
    }

    public interface Attachment
    {
        string DisplayName { get; }
        string FileName { get; }
        OlAttachmentType Type { get; }
        int Size { get; }
        int Index { get; }
        PropertyAccessor PropertyAccessor { get; }
        void SaveAsFile(string Path);
    }

    public interface PropertyAccessor
    {
        dynamic GetProperty(string SchemaName);
        void SetProperty(string SchemaName, object Value);
        void DeleteProperty(string SchemaName);
    }

    public interface Recipients : IEnumerable
    {
        int Count { get; }
    }

    public interface Recipient
    {
        int Type { get; }
        string Address { get; }
        AddressEntry AddressEntry { get; }
        PropertyAccessor PropertyAccessor { get; }
    }

    public interface AddressEntry
    {
        string Address { get; }
        ExchangeUser GetExchangeUser();
        ContactItem GetContact();
    }

    public interface ExchangeUser
    {
        string MobileTelephoneNumber { get; set; }
        string BusinessTelephoneNumber { get; set; }
        void Update(object MakePermanent, object Refresh);
    }

    public interface ContactItem
    {
        string Email1Address { get; set; }
        string MobileTelephoneNumber { get; set; }
        string BusinessTelephoneNumber { get; set; }
        string Business2TelephoneNumber { get; set; }
        string HomeTelephoneNumber { get; set; }
        void Save();
    }

    public interface Account
    {
        string SmtpAddress { get; }
    }

    public interface MailItem
    {
        string Subject { get; set; }
        OlBodyFormat BodyFormat { get; set; }
        bool Sent { get; }
        Account SendUsingAccount { get; }
        Attachments Attachments { get; }
        Recipients Recipients { get; }
        PropertyAccessor PropertyAccessor { get; }
        void Save();
    }

    public interface AppointmentItem
    {
        OlMeetingStatus MeetingStatus { get; set; }
        object RTFBody { get; set; }
        Attachments Attachments { get; }
        Recipients Recipients { get; }
        PropertyAccessor PropertyAccessor { get; }
        void Save();
    }

    public interface MeetingItem
    {
        object RTFBody { get; set; }
        Attachments Attachments { get; }
        Recipients Recipients { get; }
        PropertyAccessor PropertyAccessor { get; }
        AppointmentItem GetAssociatedAppointment(bool AddToCalendar);
        void Save();
    }
}
