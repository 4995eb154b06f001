/*
 * Describes one entry in the share list: an info icon, a label, hover text, and the node or mail
 * attachment the entry stands for.
 */
using MELNORIX.Classes.Utils;
using Microsoft.Office.Interop.Outlook;
using System.Windows.Media;

namespace MELNORIX.Ui.UiModels
{
    public class ShareInfoContainer
    {
        public ShareInfoContainer(string displayName, string displayHover, ImageSource infoIcon, bool isActionEnabled = true)
        {
            this.InfoIcon = infoIcon;
            this.DisplayName = displayName;
            this.DisplayHover = displayHover;
            // When the action is disabled, ActionIcon stays null, so no red 14-pixel remove icon
            // is shown.
            if(isActionEnabled)
                this.ActionIcon = ImageHandler.GenerateColoredBitmapImageFromSvgBytes(Util.GenerateSvgColorDict(Classes.Config.COLOR_RED), Properties.Resources.ico_remove, 14);
        }

        public ImageSource InfoIcon { get; set; }
        public ImageSource ActionIcon { get; set; }
        public string DisplayName { get; set; }
        public string DisplayHover { get; set; }
        public DracoonNode NodeInformation { get; set; }
        public Attachment AttachmentAssociation { get; set; }
    }
}
