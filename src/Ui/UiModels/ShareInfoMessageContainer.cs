using System.Windows.Media;

namespace MELNORIX.Ui.UiModels
{
    /// <summary>
    /// Encapsulates following information for messages, that are displayed on the share messages canvas of the sharing control:
    ///     - Displayed message text
    ///     - Associated file
    ///     - Message's icon
    /// </summary>
    public class ShareInfoMessageContainer
    {
        public ImageSource MessageIcon { get; set; }
        public string FileName { get; set; }
        public string Message { get; set; }

        /// <summary>
        /// Text fields start empty rather than null so bindings and string checks need no null
        /// guard; the icon stays null until set.
        /// </summary>
        public ShareInfoMessageContainer()
        {
            this.Message = "";
            this.FileName = "";
            this.MessageIcon = null;
        }

    }
}
