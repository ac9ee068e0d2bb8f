using CommunityToolkit.Mvvm.ComponentModel;

namespace JewelleryManager.UI.ViewModels.MetalRates;

public partial class MetalRatesViewModel : ObservableObject
{
}
