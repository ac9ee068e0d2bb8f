/*
 * Code-behind for the estimates user control; it only loads its XAML.
 */
using System.Windows.Controls;

namespace JewelleryManager.UI.Views.Estimates;

public partial class EstimatesView : UserControl
{
    public EstimatesView()
    {
        InitializeComponent();
    }
}
