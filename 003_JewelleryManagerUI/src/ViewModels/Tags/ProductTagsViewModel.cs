using CommunityToolkit.Mvvm.ComponentModel;

namespace JewelleryManager.UI.ViewModels.Tags;

public partial class ProductTagsViewModel : ObservableObject
{
}
