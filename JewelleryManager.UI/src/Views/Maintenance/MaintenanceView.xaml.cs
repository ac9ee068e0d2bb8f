using System.Windows.Controls;
using JewelleryManager.UI.ViewModels.Maintenance;

namespace JewelleryManager.UI.Views.Maintenance;

/// <summary>
/// Maintenance & Backups View code-behind.
/// </summary>
public partial class MaintenanceView : UserControl
{
    /// <summary>
    /// Maintenance and backups screen; only loads its XAML.
    /// </summary>
    public MaintenanceView()
    {
        InitializeComponent();
    }
}
