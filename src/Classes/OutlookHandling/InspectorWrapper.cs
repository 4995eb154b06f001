using MELNORIX.Ui.Ribbon;
using log4net;
using Microsoft.Office.Interop.Outlook;
using System;

namespace MELNORIX.Classes.OutlookHandling
{
    /// <summary>
    /// Passes the closed wrapper itself, so one listener can tell which of several windows closed.
    /// </summary>
    delegate void InspectorWrapperClosedEventHandler(InspectorWrapper inspectorWrapper);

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

        #region Event Handling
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
