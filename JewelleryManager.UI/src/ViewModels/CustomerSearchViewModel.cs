using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using JewelleryManager.Domain.Entities;
using JewelleryManager.Domain.Interfaces;
using System.Collections.ObjectModel;

namespace JewelleryManager.UI.ViewModels;

/// <summary>
/// The customer picked by search, shared by the screens that take one (old metal, maintenance,
/// schemes).
/// </summary>
public abstract partial class CustomerSearchViewModel : ObservableObject
{
    private readonly ICustomerRepository _customerRepository;

    [ObservableProperty] private string _customerName = string.Empty;
    [ObservableProperty] private long? _customerId;
    [ObservableProperty] private string _customerSearch = string.Empty;
    [ObservableProperty] private ObservableCollection<Customer> _customerSuggestions = [];

    /// <summary>Counts the lookups, so that one overtaken by a later one or by a pick shows nothing.</summary>
    private int _searchVersion;

    protected CustomerSearchViewModel(ICustomerRepository customerRepository)
    {
        _customerRepository = customerRepository;
    }

    /// <summary>
    /// Every edit to the search text starts a lookup. Text under two characters clears the
    /// suggestions instead.
    /// </summary>
    partial void OnCustomerSearchChanged(string value) => _ = SearchCustomersAsync();

    private async Task SearchCustomersAsync()
    {
        var version = ++_searchVersion;
        if (string.IsNullOrWhiteSpace(CustomerSearch) || CustomerSearch.Length < 2)
        {
            CustomerSuggestions.Clear();
            return;
        }
        var results = await _customerRepository.SearchAsync(CustomerSearch);
        if (version != _searchVersion) return;
        CustomerSuggestions = new ObservableCollection<Customer>(results);
    }

    [RelayCommand]
    private void SelectCustomer(Customer? customer)
    {
        if (customer is null) return;
        CustomerId = customer.Id;
        CustomerName = customer.Name;
        CustomerSearch = customer.Name;
        // Drops the lookup the line above starts, so the suggestions stay cleared.
        _searchVersion++;
        CustomerSuggestions.Clear();
    }
}
