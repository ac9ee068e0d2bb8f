/*
 * Contract for replacing the current view model and signalling each change through a parameterless
 * event.
 */
using CommunityToolkit.Mvvm.ComponentModel;

namespace JewelleryManager.UI.Navigation;

public interface INavigationService
{
    ObservableObject CurrentViewModel { get; }
    event Action? CurrentViewModelChanged;

    void NavigateTo<TViewModel>() where TViewModel : ObservableObject;
    void NavigateTo(ObservableObject viewModel);
}
