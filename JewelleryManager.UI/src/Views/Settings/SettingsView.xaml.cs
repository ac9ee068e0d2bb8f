/*
 * Code-behind for the settings view, which only loads its XAML layout.
 */
using System.Windows.Controls;

namespace JewelleryManager.UI.Views.Settings;

public partial class SettingsView : UserControl
{
    public SettingsView() => InitializeComponent();
}
