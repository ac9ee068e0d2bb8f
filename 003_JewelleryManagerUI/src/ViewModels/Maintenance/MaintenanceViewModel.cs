using CommunityToolkit.Mvvm.ComponentModel;

namespace JewelleryManager.UI.ViewModels.Maintenance;

public partial class MaintenanceViewModel : ObservableObject
{
}
