/*
 * Holds a node's ten permission flags as plain booleans. FromDracoonSdkPermissions fills them, and
 * the node tree converter reads them to choose icons.
 */
namespace MELNORIX.Ui.UiModels
{
    public class DracoonPermissions
    {
        public bool Manage { get; set; }
        public bool Read { get; set; }
        public bool Create { get; set; }
        public bool Change { get; set; }
        public bool Delete { get; set; }
        public bool ManageDownloadShare { get; set; }
        public bool ManageUploadShare { get; set; }
        public bool ReadRecycleBin { get; set; }
        public bool RestoreRecycleBin { get; set; }
        public bool DeleteRecycleBin { get; set; }
    }
}
