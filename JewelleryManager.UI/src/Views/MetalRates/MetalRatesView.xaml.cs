using System.Windows.Controls;

namespace JewelleryManager.UI.Views.MetalRates;

/// <summary>
/// Metal Rates View code-behind.
/// </summary>
public partial class MetalRatesView : UserControl
{
    /// <summary>
    /// Metal rates screen; only loads its XAML.
    /// </summary>
    public MetalRatesView()
    {
        InitializeComponent();
    }
}
