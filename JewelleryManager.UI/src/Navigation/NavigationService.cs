/*
 * Keeps the current view model and replaces it on request. The generic overload resolves the type
 * from the service provider, and each navigation stores the instance before raising
 * CurrentViewModelChanged.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using System;

namespace JewelleryManager.UI.Navigation;

public class NavigationService : INavigationService
{
    private readonly IServiceProvider _serviceProvider;
    private ObservableObject? _currentViewModel;

    /// <summary>
    /// Holds null until the first NavigateTo call.
    /// </summary>
    public ObservableObject CurrentViewModel => _currentViewModel!;

    public event Action? CurrentViewModelChanged;

    public NavigationService(IServiceProvider serviceProvider)
    {
        _serviceProvider = serviceProvider;
    }

    public void NavigateTo<TViewModel>() where TViewModel : ObservableObject
    {
        var viewModel = (TViewModel)_serviceProvider.GetService(typeof(TViewModel))!;
        NavigateTo(viewModel);
    }

    public void NavigateTo(ObservableObject viewModel)
    {
        // Stored before the event is raised, so handlers that read CurrentViewModel see the new
        // instance.
        _currentViewModel = viewModel;
        CurrentViewModelChanged?.Invoke();
    }
}
