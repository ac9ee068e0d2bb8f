/*
 * Code-behind for the schemes view, which only loads its XAML layout.
 */
using System.Windows.Controls;

namespace JewelleryManager.UI.Views.Schemes;

public partial class SchemesView : UserControl
{
    public SchemesView() => InitializeComponent();
}
