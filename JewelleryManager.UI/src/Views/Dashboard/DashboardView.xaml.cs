using System.Windows.Controls;

namespace JewelleryManager.UI.Views.Dashboard;

/// <summary>
/// Dashboard View code-behind.
/// </summary>
public partial class DashboardView : UserControl
{
    /// <summary>
    /// Initializes a new instance of the <see cref="DashboardView"/> class.
    /// </summary>
    public DashboardView()
    {
        // Dashboard screen; nothing beyond loading its XAML.
        InitializeComponent();
    }
}
