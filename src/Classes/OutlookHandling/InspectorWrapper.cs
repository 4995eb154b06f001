using MELNORIX.Ui.Ribbon;
using log4net;
using Microsoft.Office.Interop.Outlook;
using System;

namespace MELNORIX.Classes.OutlookHandling
{
    class InspectorWrapper
    {
        #region Properies - class
        protected readonly ILog LOG;

        public event InspectorWrapperClosedEventHandler ClosedEventHandler;
        #endregion

        #region Propeties
        public Guid Id { get; private set; }
        public Inspector Inspector { get; private set; }
        #endregion

        /// <summary>
        /// Watches the window until it closes.
        /// </summary>
        public InspectorWrapper(Inspector inspector)
        {
            LOG = LogManager.GetLogger(GetType());
            Id = Guid.NewGuid();
            Inspector = inspector;
            ((InspectorEvents_10_Event)Inspector).Close += Inspector_Close;
            ((InspectorEvents_10_Event)Inspector).AttachmentSelectionChange += Inspector_AttachmentSelectionChange;
            Initialize();
        }

        #region Event Handling
        /// <summary>
        /// Unhooks the window, lets the subclass clean up and tells the listener which window
        /// closed. The add-in also calls it for the windows still open at shutdown.
        /// </summary>
        internal void Inspector_Close()
        {
            ((InspectorEvents_10_Event)Inspector).Close -= Inspector_Close;
            ((InspectorEvents_10_Event)Inspector).AttachmentSelectionChange -= Inspector_AttachmentSelectionChange;
            Close();
            ClosedEventHandler?.Invoke(Id);
        }

        private void Inspector_AttachmentSelectionChange()
        {
            // Refreshes only the add-in's attachments ribbon area, because a change in attachment
            // selection affects nothing else shown there.
            Globals.ThisAddIn.RefreshRibbons(DracoonRibbon.RibbonRefreshTypes.TabSetAttachmentsRefresh);
        }
        #endregion

        #region Functions - Public
        /// <summary>
        /// Empty hooks that subclasses override for their own setup and teardown.
        /// </summary>
        protected virtual void Initialize() { }

        protected virtual void Close() { }

        #endregion
    }
}
