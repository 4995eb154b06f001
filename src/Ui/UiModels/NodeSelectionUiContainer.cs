/*
 * Pairs a selected DracoonNode with the usage the selection tree was opened for, and records
 * whether a share password can be offered.
 */
using MELNORIX.Classes;
using MELNORIX.Ui.WindowControls;

namespace MELNORIX.Ui.UiModels
{
    public class NodeSelectionUiContainer
    {

        public NodeSelectionUiContainer()
        {
            // False only when EnforcePassword is off and users may not change it. The settings are
            // read once, here, so later changes don't reach an existing instance.
            if (!Globals.ThisAddIn.RegistrySettings.GetGeneralOptions().EnforcePassword.SettingValue
                    && !Globals.ThisAddIn.RegistrySettings.GetGeneralOptions().EnforcePassword.IsChangeAllowed)
                this.SharePasswordUsable = false;
            else
                this.SharePasswordUsable = true;
        }

        public WindowNodeSelectionTree.UsageType Usage { get; set; }

        public DracoonNode Node { get; set; }

        public bool SharePasswordUsable { get; set; }

        public bool WasPreviouslyChecked { get; set; }
    }
}
