using System.Windows.Controls;

namespace JewelleryManager.UI.Views.Masters;

/// <summary>
/// Interaction logic for JewelleryTypesView.xaml
/// </summary>
public partial class JewelleryTypesView : UserControl
{
    /// <summary>
    /// Item types screen; only loads its XAML.
    /// </summary>
    public JewelleryTypesView()
    {
        InitializeComponent();
    }
}
