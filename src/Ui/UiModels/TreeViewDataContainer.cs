/*
 * Carries a cloud node, its sharing usage and its earlier checked state for tree binding.
 */
namespace MELNORIX.Ui.UiModels
{
    public class TreeViewDataContainer
    {
        public SharingSettings.SharingSettingsUsage UseFor { get; set; }
        public SdsApi.Model.Response.ResponseNodesItem CloudItem { get; set; }
        public bool WasPreviouslyChecked { get; set; }
    }
}
