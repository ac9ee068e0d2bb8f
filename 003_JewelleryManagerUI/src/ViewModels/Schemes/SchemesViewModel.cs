using CommunityToolkit.Mvvm.ComponentModel;

namespace JewelleryManager.UI.ViewModels.Schemes;

public partial class SchemesViewModel : ObservableObject
{
}
