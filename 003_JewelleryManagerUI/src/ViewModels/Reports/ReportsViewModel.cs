using CommunityToolkit.Mvvm.ComponentModel;

namespace JewelleryManager.UI.ViewModels.Reports;

public partial class ReportsViewModel : ObservableObject
{
}
