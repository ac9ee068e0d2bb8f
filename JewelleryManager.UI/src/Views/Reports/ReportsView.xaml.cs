/*
 * Code-behind for the reports view, which only loads its XAML layout.
 */
using System.Windows.Controls;

namespace JewelleryManager.UI.Views.Reports;

public partial class ReportsView : UserControl
{
    public ReportsView() => InitializeComponent();
}
