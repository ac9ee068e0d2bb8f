/*
 * Code-behind for the sales view, which only loads its XAML layout.
 */
using System.Windows.Controls;

namespace JewelleryManager.UI.Views.Sales;

public partial class SalesView : UserControl
{
    public SalesView() => InitializeComponent();
}
