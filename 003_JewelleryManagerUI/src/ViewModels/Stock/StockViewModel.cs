using CommunityToolkit.Mvvm.ComponentModel;

namespace JewelleryManager.UI.ViewModels.Stock;

public partial class StockViewModel : ObservableObject
{
}
