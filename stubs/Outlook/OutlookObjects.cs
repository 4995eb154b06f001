// Stand-in Outlook objects for the host example and the tests: plain in-memory classes for the
// objects Outlook hands to the add-in (application, explorer, inspector, mail item with attachments
// and recipients, property accessor). They keep what is set on them; they do not rebuild Outlook.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;

namespace Microsoft.Office.Interop.Outlook.StandIn
{
    public class OutlookApplication : Application, NameSpace
    {
        public OutlookApplication()
        {
            Explorer = new OutlookExplorer();
            ActiveWindowObject = Explorer;
        }

        public OutlookExplorer Explorer { get; }
        public OutlookInspectors OpenInspectors { get; } = new OutlookInspectors();
        /// <summary>The window that has the focus: the explorer or an inspector.</summary>
        public object ActiveWindowObject { get; set; }
        public OlExchangeConnectionMode ExchangeConnectionMode { get; set; } = OlExchangeConnectionMode.olOnline;

        public object ActiveWindow() => ActiveWindowObject;
        public Explorer ActiveExplorer() => Explorer;
        public Inspectors Inspectors => OpenInspectors;
        public NameSpace Session => this;
        public event ApplicationEvents_11_ItemSendEventHandler ItemSend;

        public object CreateItem(OlItemType ItemType)
        {
            switch (ItemType)
            {
                case OlItemType.olMailItem: return new OutlookMailItem();
                // Any other item type throws a COMException here, while Outlook's CreateItem also
                // makes appointments, contacts and its other item types.
                default: throw new COMException("This stand-in makes mail items only, not " + ItemType + ".");
            }
        }

        /// <summary>Sends an item as Outlook does: the add-in may cancel. Returns whether it went out.</summary>
        public bool Send(object item)
        {
            bool cancel = false;
            ItemSend?.Invoke(item, ref cancel);
            if (!cancel && item is OutlookMailItem mail) mail.Sent = true;
            return !cancel;
        }
    }

    public class OutlookExplorer : Explorer
    {
        public List<object> SelectedItems { get; } = new List<object>();
        public OutlookAttachmentSelection SelectedAttachments { get; set; } = new OutlookAttachmentSelection(null);
        public Selection Selection => new OutlookSelection(SelectedItems);
        public AttachmentSelection AttachmentSelection => SelectedAttachments;
        /// <summary>Outlook's late-bound inline response members; null while no reply is written in the explorer.</summary>
        public object ActiveInlineResponse => null;
        public object ActiveInlineResponseWordEditor => null;
        public event ExplorerEvents_10_SelectionChangeEventHandler SelectionChange;
        public event ExplorerEvents_10_AttachmentSelectionChangeEventHandler AttachmentSelectionChange;

        public void Select(params object[] items)
        {
            SelectedItems.Clear();
            SelectedItems.AddRange(items);
            SelectionChange?.Invoke();
        }

        public void SelectAttachments(OutlookAttachmentSelection attachments)
        {
            SelectedAttachments = attachments;
            AttachmentSelectionChange?.Invoke();
        }
    }

    public class OutlookSelection : Selection
    {
        private readonly List<object> items;

        public OutlookSelection(List<object> items)
        {
            this.items = items;
        }

        public int Count => items.Count;
        public object this[object Index] => items[Convert.ToInt32(Index) - 1];
        public IEnumerator GetEnumerator() => items.GetEnumerator();
    }

    public class OutlookInspectors : Inspectors
    {
        private readonly List<Inspector> inspectors = new List<Inspector>();

        public int Count => inspectors.Count;
        public event InspectorsEvents_NewInspectorEventHandler NewInspector;
        public IEnumerator GetEnumerator() => inspectors.GetEnumerator();

        public OutlookInspector Open(object item)
        {
            var inspector = new OutlookInspector(item);
            inspectors.Add(inspector);
            inspector.Close += () => inspectors.Remove(inspector);
            NewInspector?.Invoke(inspector);
            return inspector;
        }
    }

    public class OutlookInspector : Inspector
    {
        public OutlookInspector(object item)
        {
            CurrentItem = item;
            SelectedAttachments = new OutlookAttachmentSelection(item);
        }

        public object CurrentItem { get; }
        public object WordEditor => null;
        public OutlookAttachmentSelection SelectedAttachments { get; set; }
        public AttachmentSelection AttachmentSelection => SelectedAttachments;
        public event InspectorEvents_10_AttachmentSelectionChangeEventHandler AttachmentSelectionChange;
        public event InspectorEvents_10_CloseEventHandler Close;

        public void SelectAttachments(params Attachment[] attachments)
        {
            SelectedAttachments = new OutlookAttachmentSelection(CurrentItem, attachments);
            AttachmentSelectionChange?.Invoke();
        }

        public void CloseWindow() => Close?.Invoke();
    }

    public class OutlookAttachmentSelection : AttachmentSelection
    {
        private readonly List<Attachment> attachments;

        public OutlookAttachmentSelection(object parent, params Attachment[] attachments)
        {
            Parent = parent;
            this.attachments = new List<Attachment>(attachments);
        }

        public int Count => attachments.Count;
        public Attachment this[object Index] => attachments[Convert.ToInt32(Index) - 1];
        public object Parent { get; }
        public IEnumerator GetEnumerator() => attachments.GetEnumerator();
    }

    public class OutlookPropertyAccessor : PropertyAccessor
    {
        private readonly Dictionary<string, object> properties = new Dictionary<string, object>();

        public dynamic GetProperty(string SchemaName)
        {
            if (!properties.TryGetValue(SchemaName, out object value))
            {
                throw new COMException("The property \"" + SchemaName + "\" is unknown or cannot be found.");
            }
            return value;
        }

        public void SetProperty(string SchemaName, object Value) => properties[SchemaName] = Value;
        public void DeleteProperty(string SchemaName) => properties.Remove(SchemaName);
    }

    public class OutlookAttachments : Attachments
    {
        private readonly List<OutlookAttachment> attachments = new List<OutlookAttachment>();

        public int Count => attachments.Count;
        public Attachment this[object Index] => attachments[Convert.ToInt32(Index) - 1];
        public IEnumerator GetEnumerator() => attachments.GetEnumerator();

        /// <summary>Attaches a copy of the file, as Outlook does.</summary>
        public OutlookAttachment Add(string path)
        {
            var attachment = new OutlookAttachment(this, Path.GetFileName(path), File.ReadAllBytes(path));
            attachments.Add(attachment);
            return attachment;
        }

        /// <summary>The one-based index of the attachments after it moves down by one.</summary>
        public void Remove(int Index) => attachments.RemoveAt(Index - 1);

        internal int IndexOf(OutlookAttachment attachment) => attachments.IndexOf(attachment) + 1;
    }

    public class OutlookAttachment : Attachment
    {
        private readonly OutlookAttachments parent;
        private readonly byte[] content;

        internal OutlookAttachment(OutlookAttachments parent, string fileName, byte[] content)
        {
            this.parent = parent;
            this.content = content;
            FileName = fileName;
        }

        public string DisplayName => FileName;
        public string FileName { get; }
        public OlAttachmentType Type { get; set; } = OlAttachmentType.olByValue;
        public int Size => content.Length;
        public int Index => parent.IndexOf(this);
        public PropertyAccessor PropertyAccessor { get; } = new OutlookPropertyAccessor();
        public void SaveAsFile(string Path) => File.WriteAllBytes(Path, content);
    }

    public class OutlookRecipients : Recipients
    {
        private readonly List<Recipient> recipients = new List<Recipient>();

        public int Count => recipients.Count;
        public IEnumerator GetEnumerator() => recipients.GetEnumerator();

        public OutlookRecipient Add(string address)
        {
            var recipient = new OutlookRecipient(address);
            recipients.Add(recipient);
            return recipient;
        }
    }

    public class OutlookRecipient : Recipient, AddressEntry
    {
        public OutlookRecipient(string address)
        {
            Address = address;
        }

        /// <summary>1 is To, 2 is Cc.</summary>
        public int Type { get; set; } = 1;
        public string Address { get; }
        public AddressEntry AddressEntry => this;
        public PropertyAccessor PropertyAccessor { get; } = new OutlookPropertyAccessor();
        /// <summary>
        /// Both always give null here; Outlook gives an ExchangeUser only for an Exchange entry and
        /// a ContactItem only for an entry from the contacts, and null otherwise, so only the null
        /// case is reached.
        /// </summary>
        public ExchangeUser GetExchangeUser() => null;
        public ContactItem GetContact() => null;
    }

    public class OutlookMailItem : MailItem, Account
    {
        private readonly OutlookAttachments attachments = new OutlookAttachments();
        private readonly OutlookRecipients recipients = new OutlookRecipients();

        public string Subject { get; set; }
        public OlBodyFormat BodyFormat { get; set; } = OlBodyFormat.olFormatHTML;
        public bool Sent { get; set; }
        public string SmtpAddress { get; set; } = "";
        public Account SendUsingAccount => this;
        public OutlookAttachments AttachedFiles => attachments;
        public Attachments Attachments => attachments;
        public OutlookRecipients To => recipients;
        public Recipients Recipients => recipients;
        public PropertyAccessor PropertyAccessor { get; } = new OutlookPropertyAccessor();
        public int SaveCount { get; private set; }
        public void Save() => SaveCount++;
    }
}
