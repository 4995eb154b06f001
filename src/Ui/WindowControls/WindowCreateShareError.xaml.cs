using System;
using System.Collections.Generic;

using MELNORIX.Classes.Utils;
using MELNORIX.Ui.UiModels;
using MELNORIX.Properties;

namespace MELNORIX.Ui.WindowControls
{
  /// <summary>
  /// Window for showing the create share error.
  /// </summary>
  public partial class WindowCreateShareError
  {

    /// <summary>
    /// Constructor
    /// </summary>
    /// <param name="messages"></param>
    public WindowCreateShareError(List<ShareInfoMessageContainer> messages)
    {
      InitializeComponent();
      // Must run after InitializeComponent, which creates DataGrid_Entries.
      LoadContents(messages);
    }


    /// <summary>
    /// Load contents into elements.
    /// </summary>
    /// <param name="messages"></param>
    private void LoadContents(List<ShareInfoMessageContainer> messages)
    {
      Title = $"{Globals.ThisAddIn.RegistrySettings.GetInstabrandSettings().ProductName.SettingValue} - {Strings.UI_Error_CreateShare_Title}";
      Icon = ImageHandler.ConvertBitmapToBitmapImage(ImageHandler.LoadBrandingImage(ImageHandler.BrandingImageType.Squared, ImageHandler.WINDOW_ICON_SIZE, ImageHandler.WINDOW_ICON_SIZE));

      // A List raises no change notifications, so later additions are not shown.
      DataGrid_Entries.ItemsSource = messages;
    }


    /// <summary>
    /// Close window.
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void Button_OK_Clicked(object sender, EventArgs e)
    {
      try
      {
        // Setting DialogResult closes a window opened with ShowDialog but throws if it was opened
        // with Show, so the catch closes it directly.
        DialogResult = true;
      }
      catch (Exception)
      {
        Close();
      }
    }

  }
}
